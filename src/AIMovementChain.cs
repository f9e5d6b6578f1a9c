using System;
using System.Collections.Generic;

[Serializable]
public class AIMovementChain
{
    public List<AIMovement> movements = new List<AIMovement>();
}
