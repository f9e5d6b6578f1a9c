/*
 * Builds the player as a capsule with a PlayerObject, matches it with the context and stores it as
 * ExampleContext.ThePlayer.
 */
using PELDADOR.Networking2;
using UnityEngine;

namespace PELDADOR.Networking2.Example {
    public class CreatePlayer : Creator<PlayerObject> {
        /// <summary>
        /// The cast throws if Context is not an ExampleContext.
        /// </summary>
        public ExampleContext ExampleContext { get { return (ExampleContext)Context; } }
        protected override PlayerObject CreateBody() {
            GameObject instance = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            PlayerObject newObject = instance.AddComponent<PlayerObject>();

            Context.MatchNetworkBehaviours(instance);

            // Once this is set, ExampleContext's camera follows the player and server input moves
            // it.
            ExampleContext.ThePlayer = newObject;
            
            return newObject;
        }
    }
}
