// Stand-in for the game's CharacterBody: stats from base and level, buffs and timed buffs, flags, positions, links to master and parts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            IgnoreFallDamage = 1
        }

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);

        public string baseNameToken;
        public string subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool isChampion;
        public BodyIndex bodyIndex = BodyIndex.None;
        public SerializableEntityStateType preferredInitialStateType;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;

        public float baseMaxHealth = 100f;
        public float baseRegen = 1f;
        public float baseMoveSpeed = 7f;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float levelMaxHealth;
        public float levelRegen;
        public float levelDamage;

        /// <summary>
        /// Set freely here and never derived; the game computes a body's level from its team's
        /// experience and does not expose a public setter.
        /// </summary>
        public float level { get; set; } = 1f;
        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float armor { get; set; }

        private GameObject _masterObject;
        private CharacterMaster _master;
        private bool _isSprinting;
        private float aimTimer;
        private int[] buffs = new int[0];
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private int eliteBuffCount;

        private TeamComponent _teamComponent;
        private HealthComponent _healthComponent;
        private CharacterMotor _characterMotor;
        private InputBankTest _inputBank;
        private SkillLocator _skillLocator;
        private ModelLocator _modelLocator;
        private CharacterDirection _characterDirection;

        public TeamComponent teamComponent => _teamComponent ? _teamComponent : (_teamComponent = GetComponent<TeamComponent>());
        public HealthComponent healthComponent => _healthComponent ? _healthComponent : (_healthComponent = GetComponent<HealthComponent>());
        public CharacterMotor characterMotor => _characterMotor ? _characterMotor : (_characterMotor = GetComponent<CharacterMotor>());
        public InputBankTest inputBank => _inputBank ? _inputBank : (_inputBank = GetComponent<InputBankTest>());
        public SkillLocator skillLocator => _skillLocator ? _skillLocator : (_skillLocator = GetComponent<SkillLocator>());
        public ModelLocator modelLocator => _modelLocator ? _modelLocator : (_modelLocator = GetComponent<ModelLocator>());
        public CharacterDirection characterDirection => _characterDirection ? _characterDirection : (_characterDirection = GetComponent<CharacterDirection>());

        public GameObject masterObject
        {
            get { return _masterObject; }
            set
            {
                _masterObject = value;
                _master = value ? value.GetComponent<CharacterMaster>() : null;
                RecalculateStats();
            }
        }

        public CharacterMaster master => _master;
        public Inventory inventory => _master ? _master.inventory : null;
        public bool isPlayerControlled => _master && _master.GetComponent<PlayerCharacterMasterController>();
        /// <summary>
        /// True only on the server in this stub; the game also grants effective authority to the
        /// client that owns the body's network object.
        /// </summary>
        public bool hasEffectiveAuthority => UnityEngine.Networking.NetworkServer.active;
        public bool isBoss => _master && _master.isBoss;
        public bool isElite => eliteBuffCount > 0;
        public bool shouldAim => aimTimer > 0f;

        public bool isSprinting
        {
            get { return _isSprinting; }
            set
            {
                if (_isSprinting == value) return;
                _isSprinting = value;
                RecalculateStats();
            }
        }

        public Vector3 corePosition => transform.position;
        public Vector3 aimOrigin => corePosition;

        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                if (!capsule) return transform.position;
                return transform.position + capsule.center - Vector3.up * (capsule.height * 0.5f);
            }
        }

        public float radius
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                if (capsule) return capsule.radius;
                SphereCollider sphere = GetComponent<SphereCollider>();
                return sphere ? sphere.radius : 0f;
            }
        }

        public HurtBox mainHurtBox
        {
            get
            {
                Transform model = modelLocator ? modelLocator.modelTransform : null;
                HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
                if (!group) group = GetComponentInChildren<HurtBoxGroup>();
                return group ? group.mainHurtBox : null;
            }
        }

        private void Awake()
        {
            RecalculateStats();
            if (healthComponent) healthComponent.health = maxHealth;
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        private void FixedUpdate()
        {
            if (aimTimer > 0f) aimTimer -= Time.fixedDeltaTime;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= Time.fixedDeltaTime;
                if (timed.timer > 0f)
                {
                    timedBuffs[i] = timed;
                    continue;
                }
                timedBuffs.RemoveAt(i);
                RemoveBuff(timed.buffIndex);
            }
        }

        public void SetAimTimer(float duration)
        {
            aimTimer = Mathf.Max(aimTimer, duration);
        }

        public string GetDisplayName()
        {
            return Language.GetString(baseNameToken);
        }

        /// <summary>The player's name for a player's body, else the body's display name.</summary>
        public string GetUserName()
        {
            PlayerCharacterMasterController player = _master ? _master.GetComponent<PlayerCharacterMasterController>() : null;
            return player && player.networkUser ? player.networkUser.userName : GetDisplayName();
        }

        public bool RollCrit()
        {
            return Util.CheckRoll(crit, _master);
        }

        /// <summary>Runs through the On.RoR2.CharacterBody.RecalculateStats hook chain.</summary>
        public void RecalculateStats()
        {
            On.RoR2.CharacterBody.CallRecalculateStats(this, self => self.RecalculateStatsOrig());
            if (healthComponent) healthComponent.OnStatsChanged();
        }

        /// <summary>
        /// Only base, level and sprint values count here; the game's RecalculateStats also folds in
        /// inventory items and active buffs, so item and buff stacks never change these stats in
        /// this stub.
        /// </summary>
        private void RecalculateStatsOrig()
        {
            float levels = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            regen = baseRegen + levelRegen * levels;
            moveSpeed = baseMoveSpeed * (_isSprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * levels;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            armor = baseArmor;
        }

        public bool HasBuff(BuffIndex buffIndex)
        {
            return GetBuffCount(buffIndex) > 0;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return buffDef && HasBuff(buffDef.buffIndex);
        }

        public int GetBuffCount(BuffIndex buffIndex)
        {
            return buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            return buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        }

        public void AddBuff(BuffIndex buffIndex)
        {
            if (buffIndex < 0) return;
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            int count = GetBuffCount(buffIndex);
            if (def && !def.canStack && count > 0) return;
            SetBuffCount(buffIndex, count + 1);
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef) AddBuff(buffDef.buffIndex);
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            int count = GetBuffCount(buffIndex);
            if (count > 0) SetBuffCount(buffIndex, count - 1);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef) RemoveBuff(buffDef.buffIndex);
        }

        public void SetBuffCount(BuffIndex buffIndex, int newCount)
        {
            if (buffIndex < 0) return;
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (def && !def.canStack && newCount > 1) newCount = 1;
            newCount = Mathf.Max(0, newCount);
            if (buffs.Length <= (int)buffIndex) Array.Resize(ref buffs, Mathf.Max((int)buffIndex + 1, BuffCatalog.buffCount));
            int oldCount = buffs[(int)buffIndex];
            if (oldCount == newCount) return;
            buffs[(int)buffIndex] = newCount;
            if (oldCount == 0) On.RoR2.CharacterBody.CallOnBuffFirstStackGained(this, def, (self, b) => self.OnBuffFirstStackGained(b));
            else if (newCount == 0) OnBuffFinalStackLost(def);
            // Stats are recomputed at once on every count change; the game instead marks stats
            // dirty and recalculates on its next fixed update.
            RecalculateStats();
        }

        private void OnBuffFirstStackGained(BuffDef buffDef)
        {
            if (buffDef && buffDef.isElite) eliteBuffCount++;
        }

        private void OnBuffFinalStackLost(BuffDef buffDef)
        {
            if (buffDef && buffDef.isElite) eliteBuffCount--;
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
            {
                // A single stack: its timer is raised to the new duration.
                for (int i = 0; i < timedBuffs.Count; i++)
                {
                    if (timedBuffs[i].buffIndex != buffDef.buffIndex) continue;
                    TimedBuff timed = timedBuffs[i];
                    timed.timer = Mathf.Max(timed.timer, duration);
                    timedBuffs[i] = timed;
                    if (!HasBuff(buffDef)) AddBuff(buffDef);
                    return;
                }
                if (HasBuff(buffDef)) return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            AddBuff(buffDef);
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (!buffDef) return;
            BuffIndex buffIndex = buffDef.buffIndex;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (timedBuffs[i].buffIndex != buffIndex) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(buffIndex);
            }
        }
    }
}
