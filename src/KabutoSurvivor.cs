/*
 * Builds the playable character on top of SurvivorBase. The property overrides name the asset
 * bundle, prefabs and base stats. InitializeCharacter then runs a fixed sequence: it scales and
 * poses the model, loads the sound banks and sets up the static registries. It goes on to rebuild
 * the state machines, skills, skins and AI master, and sets up the snake form and its controller
 * before adding the game hooks. Materials are tuned through Lit, which shares one lazily built
 * ramp texture for rim lighting. IsKabuto and All find this character's bodies at run time through
 * a cached body index, and AddHooks hands IsKabuto to the damage meter and hit-stop modules as
 * their filter.
 */
using BepInEx.Configuration;
using EntityStates;
using HG;
using KabutoMod.Modules.Characters;
using KabutoMod.Survivors.Kabuto.Components;
using KabutoMod.Survivors.Kabuto.SkillStates;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto
{
    public class KabutoSurvivor : SurvivorBase<KabutoSurvivor>
    {
        /// <summary>
        /// Every token key built here and in SnakeForm starts with this prefix, so changing it
        /// means renaming each of those keys in the language data.
        /// </summary>
        public const string KABUTO_PREFIX = "QUANENIA_KABUTO_";
        /// <summary>
        /// BodyIndex.None also means "not looked up yet", so a lookup that still returns -1 is
        /// tried again on the next IsKabuto call.
        /// </summary>
        static BodyIndex kabutoBodyIndex = BodyIndex.None;   // lazily resolved

        /// <summary>
        /// These names must match the bundle's assets exactly. bodyName is also what IsKabuto looks
        /// up in BodyCatalog and what SnakeForm.Init receives for its definition.
        /// </summary>
        public override string assetBundleName => "kabutobundle";
        public override string bodyName => "QuaneniaKabutoBody";
        public override string masterName => "QuaneniaKabutoMonsterMaster";
        public override string modelPrefabName => "mdlKabuto";
        public override string displayPrefabName => "KabutoDisplay";
        public override string survivorTokenPrefix => KABUTO_PREFIX;

        /// <summary>
        /// The expression body builds a fresh BodyInfo on each read and calls assetBundle.LoadAsset
        /// each time, so it must not be read while assetBundle is still null.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = KABUTO_PREFIX + "NAME",
            subtitleNameToken = KABUTO_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texKabutoIcon"),
            bodyColor = new Color(0.55f, 0.3f, 0.25f),

            sortPosition = 110,

            crosshair = Modules.Asset.LoadCrosshair("Standard"),
            podPrefab = null,

            maxHealth = 110f,
            healthRegen = 2.5f,
            armor = 10f,

            damage = 12f,

            moveSpeed = 7f,

            jumpCount = 2,
        };

        // Each material glows by its emission map; those with a rim value also get
        // a fresnel highlight at the grazing edge
        public override Modules.CustomRendererInfo[] customRendererInfos => new[]
        {
            new Modules.CustomRendererInfo { childName = "KabutoBody", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matKabutoBody"), 0.32f, 0.7f) },
            new Modules.CustomRendererInfo { childName = "KabutoEye", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matKabutoEye"), 0.5f, 0f) },
            new Modules.CustomRendererInfo { childName = "KabutoSnakeBody", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matKabutoSnakeBody"), 0.18f, 0.6f) },
            new Modules.CustomRendererInfo { childName = "KabutoSnakeEye", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matKabutoSnakeEye"), 0.5f, 0f) },
            new Modules.CustomRendererInfo { childName = "KabutoSnakeSnake", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matKabutoSnakeSnake"), 0.2f, 0.6f) },
        };

        /// <summary>
        /// Cache for the one ramp that every rim-lit material binds; RimRamp fills it on first use.
        /// </summary>
        static Texture2D rimRamp;

        /// <summary>
        /// Sets up the passed material and returns that same object, so the call can sit inline in
        /// the renderer table above. glow is the emission strength, always in white; rim is the
        /// fresnel boost, with zero or less meaning no rim at all.
        /// </summary>
        static Material Lit(Material material, float glow, float rim)
        {
            // Unity's bool operator also treats a destroyed material as false, so a missing asset
            // passes through untouched instead of throwing on the setters below.
            if (!material) return material;
            // Without an emission map, the main texture stands in, so the glow follows the
            // albedo's pattern.
            if (!material.GetTexture("_EmTex")) material.SetTexture("_EmTex", material.mainTexture);
            Modules.Materials.SetEmission(material, glow, Color.white);
            // The eye materials pass rim 0f and stop here with glow only; any positive rim goes on
            // to the fresnel setup.
            if (rim <= 0f) return material;
            material.EnableKeyword("FRESNEL_EMISSION");
            material.SetFloat("_FEON", 1f);
            material.SetTexture("_FresnelRamp", RimRamp());
            // The white mask leaves the fresnel unmasked everywhere. The power of 3.2 is the same
            // for all materials, and only the boost varies, taking the rim argument (0.6 or 0.7 in
            // the table above).
            material.SetTexture("_FresnelMask", Texture2D.whiteTexture);
            material.SetFloat("_FresnelPower", 3.2f);
            material.SetFloat("_FresnelBoost", rim);
            return material;
        }

        /// <summary>
        /// Builds a 64 by 4 gradient once and returns the cached copy afterwards. Column i maps to
        /// t = i / 63, from 0 at the left to 1 at the right. All four rows of a column get the same
        /// colour, so only the horizontal axis carries the gradient. Clamp wrap keeps lookups
        /// outside 0 to 1 on the end colours.
        /// </summary>
        static Texture2D RimRamp()
        {
            // The bool check also fails for a destroyed texture, so in that case a new one is
            // built rather than returning a dead reference.
            if (rimRamp) return rimRamp;
            rimRamp = new Texture2D(64, 4, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "texKabutoRim" };
            Color graze = new Color(0.55f, 0.52f, 0.46f);
            Color rim = new Color(0.9f, 0.88f, 0.82f);
            for (int i = 0; i < 64; i++)
            {
                float t = i / 63f;
                // First blend: black up to t = 0.45, easing up to the graze colour by t = 0.82.
                // For example, i = 40 gives t ≈ 0.635, InverseLerp ≈ 0.5 and SmoothStep 0.5, so c
                // is half of graze.
                Color c = Color.Lerp(Color.black, graze, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 0.82f, t)));
                // The second blend only acts from t = 0.85 to 1, easing toward the bright rim
                // colour. Between 0.82 and 0.85 a column is pure graze, and the last column (i =
                // 63, t = 1) is exactly rim.
                c = Color.Lerp(c, rim, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.85f, 1f, t)));
                for (int j = 0; j < 4; j++) rimRamp.SetPixel(i, j, c);
            }
            // Apply pushes the SetPixel writes to the GPU copy that the shader samples; without
            // it, the ramp would not show the colours written above.
            rimRamp.Apply();
            return rimRamp;
        }

        public override UnlockableDef characterUnlockableDef => null;
        public override ItemDisplaysBase itemDisplays => null;
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter(); //you dont need to worry about this. This just initializes all of the modules
            // 17% taller: the model in the prefab, and the display model on the select screen
            characterModelObject.transform.localScale = Vector3.one * KabutoStaticValues.modelScale;
            // The display prefab may be absent, so it is checked. characterModelObject is used
            // unchecked here and below, so the model must exist by now.
            if (displayPrefab) displayPrefab.transform.localScale = Vector3.one * KabutoStaticValues.modelScale;
            // Aim weighting is switched on only if the model carries an AimAnimator; otherwise
            // this step is skipped.
            AimAnimator aim = characterModelObject.GetComponent<AimAnimator>();
            if (aim) aim.enableAimWeight = true;

            characterModelObject.AddComponent<ThrowPose>();    // winds the arm back through each throw

            //this sets up the wwise soundbanks
            Modules.StormVoice.Init(new string[]
            {
                "Kabuto_Voices.bnk",
                "Kabuto_Sfx.bnk",
            });

            // KabutoBuffs and KabutoAssets read from assetBundle, so these calls rely on it being
            // set by this point.
            KabutoDamage.Init();
            KabutoStates.Init();
            KabutoTokens.Init();
            KabutoBuffs.Init(assetBundle);
            KabutoAssets.Init(assetBundle);

            // The state machines are rebuilt before the skills, whose SkillDefs name the "Body"
            // and "Weapon" machines as their activation machines.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            // KabutoAI gets the finished body prefab and the master name declared above.
            InitializeCharacterMaster();

            AdditionalBodySetup();
            // SnakeForm.Init reads KabutoBuffs.sage and KabutoSkins' renderer lists for its
            // definition, and it runs after both KabutoBuffs.Init and InitializeSkins.
            SnakeForm.Init(assetBundle, bodyName); //the second form and its gauge — must precede the body's FormController
            // The controller goes on the prefab, so every body spawned from it carries one.
            bodyPrefab.AddComponent<Forms.FormController>();

            // SnakeForm.AddHooks, called inside, reaches FormMastery.AddHooks. SnakeForm.Init
            // above has already called FormMastery.Init.
            AddHooks();

            // Both calls take objects finished only by now: the fully built body prefab and the
            // definition that SnakeForm.Init filled in.
            Decoys.Init(bodyPrefab);
            Forms.OtherRow.Add(bodyPrefab, SnakeForm.definition);
        }

        void AdditionalBodySetup()
        {
            // Spawned bodies start in KabutoIntro and die through Commando's death state instead
            // of the prefab's own states.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(KabutoIntro));
            // GetComponent is used unchecked, so the body prefab must already carry a
            // CharacterDeathBehavior.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Modules.Ragdoll.Setup(characterModelObject);

            bodyPrefab.AddComponent<KabutoVoice>();
            // Only the display prefab gets the lobby voice, and it may be null, so it is checked;
            // bodyPrefab is not.
            if (displayPrefab) displayPrefab.AddComponent<KabutoLobbyVoice>();

            // loads the named soundbanks with the body and the display model
            foreach (GameObject prefab in new[] { bodyPrefab, displayPrefab })
            {
                // The array still holds displayPrefab when it is null, and this skip keeps
                // AddComponent from running on it.
                if (!prefab) continue;
                prefab.AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings = KabutoSounds.soundbanks;
            }
        }

        /// <summary>
        /// Removes whatever machines the prefab came with, then adds exactly two: "Body", with
        /// KabutoMain passed for both of its state types, and "Weapon". Every skill in this mod
        /// activates on one of these names, so renaming either one breaks those skills.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);

            Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(KabutoMain), typeof(KabutoMain)); //"Body" is a hardcoded name Make sure main esm is the "Body" esm.

            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon"); //"weapon" can be whatever you want but I prefer to keep it consistent between characters.
        }

        /// <summary>
        /// Clears the existing GenericSkills, then handles the four slots in order. For each slot
        /// it creates the GenericSkill and its family, then adds the slot's SkillDef right after,
        /// so each create/add pair stays together.
        /// </summary>
        public override void InitializeSkills()
        {
            Modules.Skills.ClearGenericSkills(bodyPrefab);

            // The passive is described to SkillLocator only by its tokens and icon; no state or
            // SkillDef is attached to it here.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = KABUTO_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = KABUTO_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texKabutoPassiveIcon"),
            };

            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            // Snakes of Command — the stepped primary
            SteppedSkillDef primary = Modules.Skills.CreateSkillDef<Modules.SlotSteppedSkillDef>(new Modules.SkillDefInfo
            (
                "KabutoSnakesOfCommand",
                KABUTO_PREFIX + "PRIMARY_NAME",
                KABUTO_PREFIX + "PRIMARY_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texKabutoPrimaryIcon"),
                new SerializableEntityStateType(typeof(SnakeDarts)),
                "Weapon",
                true
            ));
            // Four steps run 0 to 3, and SnakeDarts throws even steps from the left muzzle, so the
            // hands alternate. stepGraceDuration gives 0.5 s for the next press to carry on the
            // cycle.
            primary.stepCount = 4;
            primary.stepGraceDuration = 0.5f;
            Modules.Skills.AddPrimarySkills(bodyPrefab, primary);

            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // Hidden Snakes — a thrown trap
            SkillDef hiddenSnakes = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoHiddenSnakes",
                skillNameToken = KABUTO_PREFIX + "SECONDARY_NAME",
                skillDescriptionToken = KABUTO_PREFIX + "SECONDARY_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texKabutoSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(ThrowHiddenSnake)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = KabutoStaticValues.trapCooldown,
                baseMaxStock = KabutoStaticValues.trapCharges,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            Modules.Skills.AddSecondarySkills(bodyPrefab, hiddenSnakes);

            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Shikabane Kuchiyose — summons guards
            SkillDef guards = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoShikabaneKuchiyose",
                skillNameToken = KABUTO_PREFIX + "UTILITY_NAME",
                skillDescriptionToken = KABUTO_PREFIX + "UTILITY_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texKabutoUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(SummonGuards)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = KabutoStaticValues.guardCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            Modules.Skills.AddUtilitySkills(bodyPrefab, guards);

            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Edo Tensei
            SkillDef edo = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoEdoTensei",
                skillNameToken = KABUTO_PREFIX + "SPECIAL_NAME",
                skillDescriptionToken = KABUTO_PREFIX + "SPECIAL_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texKabutoSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(EdoTenseiCast)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = KabutoStaticValues.edoCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            Modules.Skills.AddSpecialSkills(bodyPrefab, edo);
        }

        public override void InitializeSkins()
        {
            // KabutoSkins receives the display prefab even when it is null, and the icon for the
            // main skin.
            KabutoSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        public override void InitializeCharacterMaster()
        {
            KabutoAI.Init(bodyPrefab, masterName);
        }

        void AddHooks()
        {
            Passive.Init();
            EdoTensei.Init();
            Bonds.KabutoKizuna.Init();
            Bonds.KabutoGift.Init();

            SnakeForm.AddHooks();

            // The damage meter and hit stop receive IsKabuto as their predicate, so the body index
            // gets resolved on the first call made after BodyCatalog knows the body.
            Modules.DamageMeter.Init("Kabuto", IsKabuto);
            Modules.DamageMeter.tag = KabutoDamage.Tag;
            // Runs per body. For example, a body with 3 sacrifice stacks in snake form gets ",
            // sacrifices 3, snake form", and outside the form ", sacrifices 3". Zero stacks still
            // prints ", sacrifices 0".
            Modules.DamageMeter.bodyNote = body =>
            {
                int sacrificed = body.GetBuffCount(KabutoBuffs.sacrificeBuff);
                return ", sacrifices " + sacrificed + (SnakeForm.IsTransformed(body) ? ", snake form" : "");
            };

            Modules.HitStop.Init(IsKabuto);
        }

        /// <summary>
        /// False for a null body. A body whose own index is still BodyIndex.None never matches, even while the
        /// stored index is unresolved.
        /// </summary>
        public static bool IsKabuto(CharacterBody body)
        {
            // resolved once BodyCatalog has the character in its list
            if (kabutoBodyIndex == BodyIndex.None && CharacterBase<KabutoSurvivor>.instance != null)
            {
                // The name is read from the registered instance. Until that instance exists, the
                // stored index stays None, and every call returns false for real bodies.
                kabutoBodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<KabutoSurvivor>.instance.bodyName);
            }
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == kabutoBodyIndex;
        }

        /// <summary>
        /// The filter runs lazily as the caller enumerates, over the live instance list rather than
        /// a snapshot of it.
        /// </summary>
        public static IEnumerable<CharacterBody> All()
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (IsKabuto(body)) yield return body;
        }
    }
}
