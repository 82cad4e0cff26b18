/*
 * Sets up the alternate snake form as data for the shared form system. Init binds the key option,
 * creates the form and gauge buffs, builds four replacement skills and registers their states. It
 * then fills a FormDefinition and registers it with FormController. The definition's callbacks
 * hold this form's server-side outcomes: petrification on an emptied exit, sacrifice stacks from
 * leftover gauge, and an effect on reverting. AddHooks adds the HUD and the second half of the
 * mastery setup, and IsTransformed checks the form buff.
 */
using BepInEx.Configuration;
using EntityStates;
using KabutoMod.Forms;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto
{
    // The snake form: its buffs, skills, states and definition, registered with the form controller.
    // The gauge runs from 0 to 100
    public static class SnakeForm
    {
        /// <summary>
        /// Kept so that CreateSkills can load icons; Init sets it before CreateSkills runs.
        /// </summary>
        static AssetBundle bundle;

        public static FormDefinition definition;
        public static BuffDef formBuff, gaugeBuff;
        public static ConfigEntry<KeyboardShortcut> key;
        public static SteppedSkillDef strikes;
        public static SkillDef bite, slither, roar;

        public static void Init(AssetBundle assetBundle, string bodyName)
        {
            bundle = assetBundle;
            // The definition keeps the ConfigEntry itself rather than a copied shortcut, with X as
            // the default.
            key = Config.BindAndOptions("Snake Form", "Form key", new KeyboardShortcut(KeyCode.X),
                "The key that turns him into the snake's bearer once its gauge holds a quarter, and back");
            Color formColor = KabutoBuffs.sage;

            // Both buffs are hidden from view. formBuff is the one that IsTransformed checks.
            formBuff = Content.CreateAndAddBuff("KabutoSnakeForm", assetBundle.LoadAsset<Sprite>("texKabutoTransformIcon"), formColor, false, false);
            formBuff.isHidden = true;
            gaugeBuff = Content.CreateAndAddBuff("KabutoSnakeGauge", null, formColor, true, false);
            gaugeBuff.isHidden = true;

            // The definition below reads the skill fields when it is built, so CreateSkills must
            // run first or those slots would be stored as null.
            CreateSkills();
            AddStates();

            definition = new FormDefinition
            {
                bodyName = bodyName,
                formBuff = formBuff,
                gaugeBuff = gaugeBuff,
                gaugeMax = KabutoStaticValues.gaugeMax,
                enterThreshold = KabutoStaticValues.enterThreshold,
                drainPerSecond = KabutoStaticValues.drainPerSecond,            // twenty seconds of snake from a full gauge
                power = KabutoStaticValues.formPower,

                key = key,
                primary = strikes,
                secondary = bite,
                utility = slither,
                special = roar,

                formRenderers = KabutoSkins.snakeRenderers,
                normalRenderers = KabutoSkins.cloakRenderers,
                animatorParameter = "Snake",

                nameToken = KabutoSurvivor.KABUTO_PREFIX + "SNAKE_NAME",
                descriptionToken = KabutoSurvivor.KABUTO_PREFIX + "SNAKE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texKabutoTransformIcon"),
                color = formColor,

                enterState = () => new SnakeEnter(),
                exitState = () => new SnakeRevert(),

                onServerExit = OnServerExit,
                onServerLeftover = OnServerLeftover,
                onVisuals = OnVisuals,
            };
            // KabutoSurvivor later passes this same definition to Forms.OtherRow.
            FormController.Register(definition);
            FormMastery.Init();
        }

        // the form's HUD and mastery hooks — call from the body's AddHooks
        public static void AddHooks()
        {
            // FormMastery.Init already ran in Init; this call adds its hooks.
            FormHud.Init();
            FormMastery.AddHooks();
        }

        // readable on a client by the form's buff
        public static bool IsTransformed(CharacterBody body) => body && formBuff && body.HasBuff(formBuff);

        // leaving the form with an emptied gauge while alive petrifies him for 3s
        static void OnServerExit(CharacterBody body)
        {
            FormGauge gauge = FormGauge.Of(body);
            // The gauge counts as emptied at 0.01 or below, so a rounding leftover still
            // petrifies. A body without a gauge, without a health component or that is dead gets
            // nothing.
            if (gauge && gauge.value <= 0.01f && body.healthComponent && body.healthComponent.alive)
                body.AddTimedBuff(KabutoBuffs.petrifiedBuff, KabutoStaticValues.petrifiedDuration);
        }

        // the leftover gauge turns into 15s sacrifice stacks
        static void OnServerLeftover(CharacterBody body, float left)
        {
            // left is scaled by gaugeMax, so it is read as a share of the full gauge. For example,
            // left 0.5 with a 100-point gauge and 20 points per sacrifice gives 50 / 20 = 2.5,
            // which floors to 2 stacks. Zero or negative leftovers add none.
            int dumped = Mathf.FloorToInt(left * KabutoStaticValues.gaugeMax / KabutoStaticValues.leftoverPerSacrifice);
            // Each stack is its own timed buff of the same length.
            for (int i = 0; i < dumped; i++) body.AddTimedBuff(KabutoBuffs.sacrificeBuff, KabutoStaticValues.sacrificeLifetime);
        }

        // reverting while alive spawns the transform effect
        static void OnVisuals(CharacterBody body, Transform model, bool on)
        {
            if (on || !KabutoAssets.transformEffect || !body || !body.healthComponent || !body.healthComponent.alive) return;
            // Passing false leaves the effect unnetworked, so it appears only where this callback
            // runs.
            EffectManager.SpawnEffect(KabutoAssets.transformEffect, new EffectData { origin = body.corePosition, scale = 1.5f }, false);
        }

        static void CreateSkills()
        {
            // Token keys read like "QUANENIA_KABUTO_SNAKE_PRIMARY_NAME".
            string p = KabutoSurvivor.KABUTO_PREFIX + "SNAKE_";

            // Snake Strikes: a three-step combo
            strikes = Skills.CreateSkillDef<Modules.SlotSteppedSkillDef>(new Modules.SkillDefInfo
            (
                "KabutoSnakeStrikes", p + "PRIMARY_NAME", p + "PRIMARY_DESCRIPTION",
                bundle.LoadAsset<Sprite>("texKabutoSnakePrimaryIcon"),
                new SerializableEntityStateType(typeof(SnakePrimary)), "Weapon", true
            ));
            // The combo length comes from finisherHits rather than a literal, and the press window
            // is 0.6 s.
            strikes.stepCount = KabutoStaticValues.finisherHits;
            strikes.stepGraceDuration = 0.6f;

            // The field and skill names differ: bite holds SnakeNest, slither holds ShedDash and
            // roar holds Hakugeki. The definition maps them to secondary, utility and special.
            bite = Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoSnakeNest",
                skillNameToken = p + "SECONDARY_NAME",
                skillDescriptionToken = p + "SECONDARY_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texKabutoSnakeSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(SnakeNest)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = KabutoStaticValues.nestCooldown,
                baseMaxStock = KabutoStaticValues.nestCharges,
                isCombatSkill = true,
                mustKeyPress = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            // The dash runs on the "Body" machine, so it neither waits for nor replaces a state on
            // "Weapon", where the other snake skills run.
            slither = Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoSnakeShed",
                skillNameToken = p + "UTILITY_NAME",
                skillDescriptionToken = p + "UTILITY_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texKabutoSnakeUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(ShedDash)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = KabutoStaticValues.slitherCooldown,
                baseMaxStock = 1,
                isCombatSkill = false,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });
            roar = Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = "KabutoSnakeRoar",
                skillNameToken = p + "SPECIAL_NAME",
                skillDescriptionToken = p + "SPECIAL_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texKabutoSnakeSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(Hakugeki)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = KabutoStaticValues.roarCooldown,
                baseMaxStock = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
        }

        /// <summary>
        /// Registers the state types that the definition and skills here use, plus SnakeStrike and
        /// SnakeAirStrike, which none of the SkillDefs above activate directly.
        /// </summary>
        static void AddStates()
        {
            Content.AddEntityState(typeof(SnakeEnter));
            Content.AddEntityState(typeof(SnakeRevert));
            Content.AddEntityState(typeof(SnakePrimary));
            Content.AddEntityState(typeof(SnakeStrike));
            Content.AddEntityState(typeof(SnakeAirStrike));
            Content.AddEntityState(typeof(SnakeNest));
            Content.AddEntityState(typeof(ShedDash));
            Content.AddEntityState(typeof(Hakugeki));
        }
    }
}
