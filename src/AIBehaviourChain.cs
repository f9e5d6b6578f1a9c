using System;
using System.Collections.Generic;

[Serializable]
public class AIBehaviourChain
{
    public List<AICondition> conditions = new List<AICondition>();
    public AIMovementChain movementChain = new AIMovementChain();
    public bool randomizeMovementChain;
}
