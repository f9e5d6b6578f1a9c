/*
 * Builds the projectile as a capsule carrying a Projectile component. The component's list is
 * created through the context, and the object is matched with the context before it is scaled up.
 */
using PELDADOR.Networking2;
using UnityEngine;

namespace PELDADOR.Networking2.Example {
    public class CreateProjectile : Creator<Projectile> {
        protected override Projectile CreateBody() {
            GameObject instance = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            var projectile = instance.AddComponent<Projectile>();
            projectile.intlist = Context.New<NList<NFInt, int>>();

            Context.MatchNetworkBehaviours(instance);

            // The default capsule's localScale of (1,1,1) becomes (3,3,3).
            instance.transform.localScale *= 3f;

            return projectile;
        }
    }
}
