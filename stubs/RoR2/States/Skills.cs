// Stand-in for the game (RoR2, RoR2.Skills): skill definitions, families, skill slots with stock and recharge, the skill locator and loadouts (plain C#).
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        // Per-slot data a definition keeps while assigned to a GenericSkill.
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public int skillIndex = -1;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return null;
        }

        public virtual bool IsReady(GenericSkill skillSlot)
        {
            return skillSlot.stock >= requiredStock;
        }

        // Ready, and the machine it runs on would take it now.
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            return activationState.Instantiate();
        }

        /// <summary>
        /// Stock is taken and sprinting stopped only when the machine accepts the state. The game's
        /// SkillDef sets the interrupt state without checking the result, and it also reports the
        /// activation to the body through OnSkillActivated, which this stub never calls.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityState state = InstantiateNextState(skillSlot);
            if (state == null || !skillSlot.stateMachine.SetInterruptState(state, interruptPriority))
            {
                return;
            }
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body)
            {
                body.isSprinting = false;
            }
            skillSlot.stock -= stockToConsume;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
        }
    }

    // Hands its step to the activation state, advances it after each use and restarts it at 0
    // once the skill sat usable for longer than the grace.
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data)
            {
                setter.SetStep(data.step);
            }
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step = stepCount > 0 ? (data.step + 1) % stepCount : 0;
                data.stepResetTimer = 0f;
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data))
            {
                return;
            }
            if (skillSlot.CanExecute())
            {
                data.stepResetTimer += deltaTime;
                if (data.stepResetTimer > stepGraceDuration)
                {
                    data.step = 0;
                }
            }
            else
            {
                data.stepResetTimer = 0f;
            }
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public int catalogIndex = -1;

        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    // One skill slot of a body: its family, the skill in use (an override wins over the base),
    // stock and recharge.
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Replacement,
            Contextual,
            Network
        }

        class SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        float rechargeStopwatch;

        SkillDef baseSkillDef;
        SkillDef installed;
        readonly List<SkillOverride> overrides = new List<SkillOverride>();
        int stockCount;

        public SkillFamily skillFamily => _skillFamily;
        SkillDef baseSkill => baseSkillDef ? baseSkillDef : _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }

        public SkillDef skillDef
        {
            get
            {
                SkillOverride top = null;
                foreach (SkillOverride entry in overrides)
                {
                    if (top == null || entry.priority >= top.priority)
                    {
                        top = entry;
                    }
                }
                return top != null ? top.skillDef : baseSkill;
            }
        }

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public EntityStateMachine stateMachine
        {
            get
            {
                SkillDef def = skillDef;
                return def ? EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName) : null;
            }
        }

        public int stock
        {
            get
            {
                Refresh();
                return stockCount;
            }
            set { stockCount = Mathf.Max(0, Mathf.Min(value, maxStock)); }
        }

        /// <summary>
        /// The stock cap is the definition's base value alone; the game's GenericSkill adds extra
        /// stock granted by the body, such as from items.
        /// </summary>
        public int maxStock
        {
            get
            {
                SkillDef def = skillDef;
                return def ? def.baseMaxStock : 0;
            }
        }

        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;

        /// <summary>
        /// The base interval is used unscaled; the game's GenericSkill applies its cooldown scale
        /// and flat reduction, so items that shorten cooldowns have no effect in this stub.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;

        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);

        void Awake()
        {
            overrides.Clear();
            installed = null;
            skillInstanceData = null;
            Refresh();
        }

        void FixedUpdate()
        {
            Refresh();
            if (installed)
            {
                installed.OnFixedUpdate(this, Time.fixedDeltaTime);
            }
        }

        // Installs the skill in use when it changed: its instance data, and a full stock if it asks.
        void Refresh()
        {
            SkillDef current = skillDef;
            if (current == installed)
            {
                return;
            }
            installed = current;
            skillInstanceData = current ? current.OnAssigned(this) : null;
            stockCount = maxStock;
            rechargeStopwatch = 0f;
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkillDef = newSkillDef;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride entry in overrides)
            {
                if (entry.source == source && entry.skillDef == skillDef && entry.priority == priority)
                {
                    return;
                }
            }
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(entry => entry.source == source && entry.skillDef == skillDef && entry.priority == priority);
            Refresh();
        }

        public bool IsReady()
        {
            Refresh();
            return installed && installed.IsReady(this);
        }

        public bool CanExecute()
        {
            Refresh();
            return installed && installed.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            installed.OnExecute(this);
            return true;
        }

        // Recharge advances while stock is missing.
        public void RunRecharge(float dt)
        {
            Refresh();
            if (!installed || stockCount >= maxStock)
            {
                return;
            }
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            while (stockCount < maxStock && rechargeStopwatch >= interval)
            {
                stockCount = Mathf.Min(maxStock, stockCount + Mathf.Max(1, installed.rechargeStock));
                rechargeStopwatch = interval > 0f ? rechargeStopwatch - interval : 0f;
            }
            if (stockCount >= maxStock)
            {
                rechargeStopwatch = 0f;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }

    // The player's choices per body: skin and skill variant per skill slot (by GenericSkill order).
    public class Loadout
    {
        public class BodyLoadoutManager
        {
            class BodyChoice
            {
                public uint skin;
                public readonly Dictionary<int, uint> skills = new Dictionary<int, uint>();
            }

            readonly Dictionary<BodyIndex, BodyChoice> bodies = new Dictionary<BodyIndex, BodyChoice>();

            BodyChoice For(BodyIndex bodyIndex)
            {
                if (!bodies.TryGetValue(bodyIndex, out BodyChoice choice))
                {
                    bodies[bodyIndex] = choice = new BodyChoice();
                }
                return choice;
            }

            public uint GetSkinIndex(BodyIndex bodyIndex)
            {
                return bodies.TryGetValue(bodyIndex, out BodyChoice choice) ? choice.skin : 0u;
            }

            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex)
            {
                For(bodyIndex).skin = skinIndex;
            }

            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot)
            {
                return bodies.TryGetValue(bodyIndex, out BodyChoice choice) && choice.skills.TryGetValue(skillSlot, out uint variant) ? variant : 0u;
            }

            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant)
            {
                For(bodyIndex).skills[skillSlot] = skillVariant;
            }

            public void Copy(BodyLoadoutManager dest)
            {
                dest.bodies.Clear();
                foreach (var pair in bodies)
                {
                    BodyChoice copy = dest.For(pair.Key);
                    copy.skin = pair.Value.skin;
                    foreach (var skill in pair.Value.skills)
                    {
                        copy.skills[skill.Key] = skill.Value;
                    }
                }
            }
        }

        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public void Copy(Loadout dest)
        {
            bodyLoadoutManager.Copy(dest.bodyLoadoutManager);
        }
    }
}
