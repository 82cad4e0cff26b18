// Stand-in for the game (RoR2): the body's model parts (locator, character model, child locator, aim animator) and death behaviour (plain C#).
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    // Where a body's model is (under its model base).
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    // Shows the model's renderers with their default materials, hidden while invisibilityCount > 0.
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public int invisibilityCount;

        /// <summary>
        /// Each frame this only shows or hides the renderers and puts back their default material
        /// and shadow mode; the game's CharacterModel also draws item displays and temporary
        /// overlays, which this stub never does.
        /// </summary>
        void LateUpdate()
        {
            bool visible = invisibilityCount <= 0;
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (!info.renderer)
                {
                    continue;
                }
                info.renderer.enabled = visible;
                info.renderer.shadowCastingMode = info.defaultShadowCastingMode;
                if (info.defaultMaterial)
                {
                    info.renderer.sharedMaterial = info.defaultMaterial;
                }
            }
        }
    }

    // Named transforms of a model.
    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

        public int FindChildIndex(string childName)
        {
            for (int i = 0; i < transformPairs.Length; i++)
            {
                if (transformPairs[i].name == childName)
                {
                    return i;
                }
            }
            return -1;
        }

        public Transform FindChild(int childIndex)
        {
            return childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
        }

        public Transform FindChild(string childName)
        {
            return FindChild(FindChildIndex(childName));
        }

    }

    // Feeds the aim's pitch and yaw, relative to the facing, to the model's animator as 0..1 cycles.
    public class AimAnimator : MonoBehaviour
    {
        /// <summary>
        /// The ranges are fixed here and both cycles are set at once each frame; the game's
        /// AimAnimator takes the ranges as per-model fields and smooths the values over time.
        /// </summary>
        const float pitchRangeMin = -70f, pitchRangeMax = 70f, yawRangeMin = -90f, yawRangeMax = 90f;
        public bool enableAimWeight;
        InputBankTest inputBank;
        CharacterDirection directionComponent;

        void Update()
        {
            if (!inputBank)
            {
                inputBank = GetComponentInParent<InputBankTest>();
            }
            if (!directionComponent)
            {
                directionComponent = GetComponentInParent<CharacterDirection>();
            }
            Animator animator = GetComponent<Animator>();
            if (!inputBank || !animator)
            {
                return;
            }
            Vector3 aim = inputBank.aimDirection;
            Vector3 facing = directionComponent ? directionComponent.forward : transform.forward;
            float pitch = -Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg;
            float yaw = Mathf.DeltaAngle(Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg, Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg);
            animator.SetFloat("aimPitchCycle", Mathf.InverseLerp(pitchRangeMin, pitchRangeMax, pitch));
            animator.SetFloat("aimYawCycle", Mathf.InverseLerp(yawRangeMin, yawRangeMax, yaw));
        }
    }

    // On the body's death: the death state goes into the death machine, the others go idle.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        public void OnDeath()
        {
            EntityStateMachine machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine)
            {
                EntityState death = deathState.Instantiate() ?? new GenericCharacterDeath();
                machine.SetNextState(death);
            }
            foreach (EntityStateMachine idle in idleStateMachine)
            {
                if (idle)
                {
                    idle.SetNextState(new Idle());
                }
            }
        }
    }
}
