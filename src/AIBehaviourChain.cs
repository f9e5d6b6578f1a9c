using System;
using System.Collections.Generic;

[Serializable]
public class AIBehaviourChain
{
    public List<AICondition> conditions;
    public AIMovementChain movementChain;
    public bool randomizeMovementChain;
}
