using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An AI's behaviour: the first chain whose conditions all hold is the one the AI follows.
/// </summary>
[CreateAssetMenu(fileName = "defaultAIBehaviour")]
public class AIBehaviour : ScriptableObject
{
    public List<AIBehaviourChain> behaviourChains = new List<AIBehaviourChain>();
}
