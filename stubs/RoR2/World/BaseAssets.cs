// Stand-in for the game (RoR2): the base game's own assets (the Commando body, three monsters and their masters, the knife projectile, the sniper tracer, the crosshair, buffs and items) built as plain objects and registered by address.
using System;
using System.Collections;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Bandit2
        {
            public const string Bandit2ShivProjectile_prefab = "RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab";
        }
    }
}

namespace RoR2
{
    /// <summary>The base content: built once at boot, registered with Addressables and handed to the catalogs as the first content pack.</summary>
    internal class BaseAssets : IContentPackProvider
    {
        /// <summary>A melee hit in front of the body after a short wind-up: the base characters' plain skill.</summary>
        public class Strike : BaseSkillState
        {
            public virtual float baseDuration => 1f;
            public virtual float range => 3f;
            public virtual float damageCoefficient => 1.5f;
            float duration;
            bool fired;

            public override void OnEnter()
            {
                base.OnEnter();
                duration = baseDuration / Mathf.Max(0.1f, attackSpeedStat);
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                if (!fired && fixedAge >= duration * 0.4f)
                {
                    fired = true;
                    Ray aim = GetAimRay();
                    new BlastAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        position = characterBody.corePosition + aim.direction * range * 0.6f,
                        radius = range,
                        falloffModel = BlastAttack.FalloffModel.None,
                        baseDamage = damageCoefficient * damageStat,
                        crit = RollCrit(),
                        procCoefficient = 1f
                    }.Fire();
                }
                if (fixedAge >= duration) outer.SetNextStateToMain();
            }

            public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
        }

        /// <summary>The boss's wide, heavy slam.</summary>
        public class Slam : Strike
        {
            public override float baseDuration => 1.2f;
            public override float range => 8f;
            public override float damageCoefficient => 3f;
        }

        public string identifier => "RoR2.BaseContent";

        readonly ContentPack pack = new ContentPack();

        public static GameObject normalMaster, eliteMaster, bossMaster, playerMaster, genericAiMaster;

        // Built at once, so the addresses resolve before the plugins start.
        public BaseAssets()
        {
            Build();
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        static GameObject Asset(string name, params Type[] components)
        {
            var go = new GameObject(name);
            Engine.MarkAsset(go);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        static GameObject Child(GameObject parent, string name, int layer = 0)
        {
            var go = new GameObject(name);
            go.layer = layer;
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        void Build()
        {
            RoR2Content.Buffs.HiddenInvincibility = Buff("bdHiddenInvincibility", Color.white, false, null);
            RoR2Content.Elites.Fire = ScriptableObject.CreateInstance<EliteDef>();
            RoR2Content.Elites.Fire.name = "edFire";
            RoR2Content.Elites.Fire.color = new Color(0.8f, 0.25f, 0.1f);
            RoR2Content.Buffs.AffixRed = Buff("bdAffixRed", RoR2Content.Elites.Fire.color, false, RoR2Content.Elites.Fire);

            RoR2Content.Items.ExtraLife = Item("ExtraLife", ItemTier.Tier3, false, ItemTag.CannotCopy);
            RoR2Content.Items.ExtraLifeConsumed = Item("ExtraLifeConsumed", ItemTier.NoTier, true, ItemTag.CannotCopy);
            RoR2Content.Items.BeetleGland = Item("BeetleGland", ItemTier.Boss, false);
            RoR2Content.Items.RoboBallBuddy = Item("RoboBallBuddy", ItemTier.Boss, false);
            DLC1Content.Items.ExtraLifeVoid = Item("ExtraLifeVoid", ItemTier.VoidTier3, false, ItemTag.CannotCopy);
            DLC1Content.Items.ExtraLifeVoidConsumed = Item("ExtraLifeVoidConsumed", ItemTier.NoTier, true, ItemTag.CannotCopy);
            foreach (string name in new[] { "TeleportOnLowHealth", "TeleportOnLowHealthConsumed", "HexHaunting", "SummonedEcho", "DroneWeapons", "MinorConstructOnKill", "VoidMegaCrabItem" })
                Item(name, ItemTier.NoTier, false);

            GameObject commando = Body("CommandoBody", "COMMANDO_BODY_NAME", 110f, 12f, 7f, false, typeof(Strike), "RoR2/Base/Commando/CommandoBody.prefab");
            commando.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            Language.english.SetStringByToken("COMMANDO_BODY_NAME", "Commando");

            playerMaster = Asset("CommandoMaster", typeof(CharacterMaster), typeof(Inventory), typeof(MinionOwnership), typeof(PlayerCharacterMasterController));
            playerMaster.GetComponent<CharacterMaster>().teamIndex = TeamIndex.Player;
            playerMaster.GetComponent<CharacterMaster>().destroyOnBodyDeath = false;
            Register("RoR2/Base/Commando/CommandoMaster.prefab", playerMaster, pack.masterPrefabs);
            genericAiMaster = Master("CommandoMonsterMaster", commando, 4f, "RoR2/Base/Commando/CommandoMonsterMaster.prefab");

            GameObject lemurian = Body("LemurianBody", "LEMURIAN_BODY_NAME", 80f, 11f, 6f, false, typeof(Strike), "RoR2/Base/Lemurian/LemurianBody.prefab");
            normalMaster = eliteMaster = Master("LemurianMaster", lemurian, 4f, "RoR2/Base/Lemurian/LemurianMaster.prefab");
            GameObject queen = Body("BeetleQueen2Body", "BEETLEQUEEN_BODY_NAME", 2100f, 25f, 6f, true, typeof(Slam), "RoR2/Base/Beetle/BeetleQueen2Body.prefab");
            bossMaster = Master("BeetleQueenMaster", queen, 9f, "RoR2/Base/Beetle/BeetleQueenMaster.prefab");
            bossMaster.GetComponent<CharacterMaster>().isBoss = true;
            Language.english.SetStringByToken("LEMURIAN_BODY_NAME", "Lemurian");
            Language.english.SetStringByToken("BEETLEQUEEN_BODY_NAME", "Beetle Queen");

            BuildShiv();
            BuildTracer();
            GameObject crosshair = new GameObject("StandardCrosshair", typeof(RectTransform));
            Engine.MarkAsset(crosshair);
            crosshair.AddComponent<Image>();
            Addressables.Register("RoR2/Base/UI/StandardCrosshair.prefab", crosshair);
        }

        void Register(string key, GameObject asset, ContentManagement.NamedAssetCollection<GameObject> into)
        {
            Addressables.Register(key, asset);
            into.Add(asset);
        }

        BuffDef Buff(string name, Color color, bool canStack, EliteDef elite)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.buffColor = color;
            buff.canStack = canStack;
            buff.eliteDef = elite;
            pack.buffDefs.Add(buff);
            return buff;
        }

        ItemDef Item(string name, ItemTier tier, bool hidden, params ItemTag[] tags)
        {
            ItemDef item = ScriptableObject.CreateInstance<ItemDef>();
            item.name = name;
            item.tier = tier;
            item.hidden = hidden;
            item.tags = tags;
            item.nameToken = "ITEM_" + name.ToUpperInvariant() + "_NAME";
            pack.itemDefs.Add(item);
            return item;
        }

        /// <summary>A body: capsule, motor, direction, input bank, team, health, stats, a model with its parts and hurtbox, four skills, Body and Weapon machines.</summary>
        GameObject Body(string name, string token, float health, float damage, float speed, bool champion, Type skillState, string key)
        {
            GameObject body = Asset(name);
            body.layer = LayerIndex.body.intVal;
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = champion ? 2f : 0.5f;
            capsule.height = champion ? 5f : 1.8f;
            Rigidbody rigidbody = body.AddComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>();
            HealthComponent healthComponent = body.AddComponent<HealthComponent>();
            CharacterBody stats = body.AddComponent<CharacterBody>();
            stats.baseNameToken = token;
            stats.baseMaxHealth = health;
            stats.levelMaxHealth = health * 0.3f;
            stats.baseRegen = champion ? 0f : 1f;
            stats.baseDamage = damage;
            stats.levelDamage = damage * 0.2f;
            stats.baseMoveSpeed = speed;
            stats.baseAttackSpeed = 1f;
            stats.baseCrit = 1f;
            stats.baseJumpCount = 1;
            stats.baseJumpPower = 15f;
            stats.baseAcceleration = 80f;
            stats.isChampion = champion;
            stats.preferredInitialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));

            GameObject modelBase = Child(body, "ModelBase");
            GameObject model = Child(modelBase, "mdl" + name.Replace("Body", ""));
            direction.targetTransform = modelBase.transform;
            ModelLocator locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;
            model.AddComponent<Animator>();
            GameObject mesh = Child(model, name.Replace("Body", "Mesh"));
            SkinnedMeshRenderer renderer = mesh.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "mat" + name.Replace("Body", "") };
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = stats;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial } };
            ChildLocator children = model.AddComponent<ChildLocator>();
            var pairs = new[] { "Head", "Chest", "MuzzleRight", "MuzzleLeft" };
            children.transformPairs = Array.ConvertAll(pairs, n =>
            {
                GameObject point = Child(model, n);
                point.transform.localPosition = new Vector3(0f, n == "Head" ? capsule.height * 0.4f : 0.2f, n.StartsWith("Muzzle") ? 0.5f : 0f);
                return new ChildLocator.NameTransformPair { name = n, transform = point.transform };
            });
            GameObject hurtBoxObject = Child(model, "HurtBox", LayerIndex.entityPrecise.intVal);
            CapsuleCollider hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = capsule.radius;
            hurtCollider.height = capsule.height;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = healthComponent;
            hurtBox.isBullseye = true;
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            hurtBox.hurtBoxGroup = group;
            model.AddComponent<AimAnimator>();

            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weapon = body.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };

            SkillLocator skills = body.AddComponent<SkillLocator>();
            string[] slots = { "Primary", "Secondary", "Utility", "Special" };
            var generic = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
                def.name = def.skillName = name.Replace("Body", "") + slots[i];
                def.skillNameToken = token.Replace("BODY_NAME", slots[i].ToUpperInvariant() + "_NAME");
                // Every slot of every body built here starts the same melee Strike, or Slam for
                // the Beetle Queen. The stub's Commando, Lemurian and Beetle Queen therefore
                // differ from the game's, whose skills are distinct attacks such as Commando's
                // pistol shots.
                def.activationState = new SerializableEntityStateType(skillState);
                def.activationStateMachineName = "Weapon";
                def.interruptPriority = InterruptPriority.Any;
                def.baseRechargeInterval = i == 0 ? 0f : 2f + 2f * i;
                def.isCombatSkill = true;
                SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = name + slots[i] + "Family";
                family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
                generic[i] = body.AddComponent<GenericSkill>();
                generic[i].skillName = slots[i];
                generic[i]._skillFamily = family;
                pack.skillDefs.Add(def);
                pack.skillFamilies.Add(family);
            }
            skills.primary = generic[0];
            skills.secondary = generic[1];
            skills.utility = generic[2];
            skills.special = generic[3];

            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weapon };
            body.AddComponent<SetStateOnHurt>();
            Register(key, body, pack.bodyPrefabs);
            return body;
        }

        /// <summary>An AI master for the body: BaseAI with a skill driver for its primary within reach, then a chase.</summary>
        GameObject Master(string name, GameObject body, float reach, string key)
        {
            GameObject master = Asset(name, typeof(CharacterMaster), typeof(Inventory), typeof(MinionOwnership), typeof(BaseAI));
            CharacterMaster characterMaster = master.GetComponent<CharacterMaster>();
            characterMaster.bodyPrefab = body;
            characterMaster.teamIndex = TeamIndex.Monster;
            AISkillDriver strike = master.AddComponent<AISkillDriver>();
            strike.customName = "Strike";
            strike.skillSlot = SkillSlot.Primary;
            strike.requireSkillReady = true;
            strike.maxDistance = reach;
            strike.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            AISkillDriver chase = master.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            Register(key, master, pack.masterPrefabs);
            return master;
        }

        /// <summary>Bandit's thrown knife: flies forward under gravity, sticks, hits one target.</summary>
        void BuildShiv()
        {
            GameObject shiv = Asset("Bandit2ShivProjectile");
            shiv.layer = LayerIndex.projectile.intVal;
            shiv.AddComponent<Rigidbody>();
            shiv.AddComponent<SphereCollider>().radius = 0.3f;
            shiv.AddComponent<ProjectileController>();
            ProjectileSimple simple = shiv.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 80f;
            simple.lifetime = 5f;
            shiv.AddComponent<ProjectileDamage>();
            shiv.AddComponent<TeamFilter>();
            shiv.AddComponent<ProjectileSingleTargetImpact>();
            shiv.AddComponent<ProjectileStickOnImpact>();
            GameObject knife = Child(shiv, "Knife");
            knife.AddComponent<MeshFilter>();
            knife.AddComponent<MeshRenderer>();
            knife.AddComponent<TrailRenderer>();
            Register(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab, shiv, pack.projectilePrefabs);
        }

        /// <summary>Huntress's sniper tracer: an effect with a line from origin to the hit point.</summary>
        void BuildTracer()
        {
            GameObject tracer = Asset("TracerHuntressSnipe");
            tracer.AddComponent<EffectComponent>();
            tracer.AddComponent<VFXAttributes>();
            tracer.AddComponent<DestroyOnTimer>().duration = 0.5f;
            Addressables.Register("RoR2/Base/Huntress/TracerHuntressSnipe.prefab", tracer);
            pack.effectDefs.Add(new EffectDef(tracer));
        }
    }
}
