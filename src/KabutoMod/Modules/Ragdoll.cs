using RoR2;
using UnityEngine;

namespace KabutoMod.Modules
{
    public static class Ragdoll
    {
        // The model's ragdoll bones (its RagdollController's) made to fall as a ragdoll: on the
        // ragdoll layer, with solid colliders. A model without a ragdoll is left as it is.
        public static void Setup(GameObject model)
        {
            RagdollController ragdoll = model ? model.GetComponent<RagdollController>() : null;
            if (!ragdoll || ragdoll.bones == null) return;
            foreach (Transform bone in ragdoll.bones)
            {
                if (!bone) continue;
                bone.gameObject.layer = LayerIndex.ragdoll.intVal;
                Collider collider = bone.GetComponent<Collider>();
                if (collider) collider.isTrigger = false;
            }
        }
    }
}
