// Stand-in for the game's hit boxes and layers: HurtBox, HurtBoxGroup, LayerIndex.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;

        /// <summary>
        /// Layer numbers are fixed here, while the game's LayerIndex looks each one up by its layer
        /// name.
        /// </summary>
        public static readonly LayerIndex body = new LayerIndex { intVal = 8 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 15 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 17 };

        // The game's layer collision rules: projectiles pass through bodies' movement capsules, ragdolls and each other,
        // so they meet only the world and hurtboxes.
        static LayerIndex()
        {
            Physics.IgnoreLayerCollision(projectile.intVal, body.intVal, true);
            Physics.IgnoreLayerCollision(projectile.intVal, ragdoll.intVal, true);
            Physics.IgnoreLayerCollision(projectile.intVal, projectile.intVal, true);
        }

        public LayerMask mask
        {
            get
            {
                LayerMask layerMask = default(LayerMask);
                layerMask.value = intVal >= 0 ? 1 << intVal : 0;
                return layerMask;
            }
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye;
        public HurtBoxGroup hurtBoxGroup;

        public Collider collider => GetComponent<Collider>();

        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent
            ? healthComponent.body.teamComponent.teamIndex
            : TeamIndex.None;

        private void Awake()
        {
            if (!healthComponent) healthComponent = GetComponentInParent<HealthComponent>();
            if (!hurtBoxGroup) hurtBoxGroup = GetComponentInParent<HurtBoxGroup>();
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }
}
