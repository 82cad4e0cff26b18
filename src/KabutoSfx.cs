/*
 * Maps Kabuto's sound cues to event names and sets up his skins and entity states. KabutoSfx holds
 * the mod's own soundbank name and groups its play events into one array per cue. KabutoSounds
 * pairs each of those arrays with a vanilla event through StormVoice.Sfx. KabutoSkins builds one
 * default SkinDef from named child renderers and gives the same array to the model's and the
 * display's skin controllers. KabutoStates registers the mod's state types with Content.
 */
using KabutoMod.Modules;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto {
    public static class KabutoSfx {
        // The mod's own soundbank.
        public const string bank = "Kabuto_Sfx";
        /// <summary>
        /// Built from bank plus the extension, so resource is "Kabuto_Sfx.bnk" and cannot drift
        /// from the bank name.
        /// </summary>
        public const string resource = bank + ".bnk";

        /// <summary>
        /// Each array holds the event variants for one cue. Throw has three; Swing, SwingBig and
        /// Punch have two; every other cue has one. The fields are readonly, but their elements can
        /// still be replaced at run time.
        /// </summary>
        public static readonly string[] Throw = { "Play_KabutoSfx_Throw_0",
            "Play_KabutoSfx_Throw_1", "Play_KabutoSfx_Throw_2" };
        public static readonly string[] Bite = { "Play_KabutoSfx_Bite_0" };
        public static readonly string[] Fang = { "Play_KabutoSfx_Fang_0" };
        public static readonly string[] Bury = { "Play_KabutoSfx_Bury_0" };
        public static readonly string[] Swoop = { "Play_KabutoSfx_Swoop_0" };
        public static readonly string[] Jutsu = { "Play_KabutoSfx_Jutsu_0" };
        public static readonly string[] Swing = { "Play_KabutoSfx_Swing_0", "Play_KabutoSfx_Swing_1" };
        public static readonly string[] SwingBig = { "Play_KabutoSfx_SwingBig_0",
            "Play_KabutoSfx_SwingBig_1" };
        public static readonly string[] Punch = { "Play_KabutoSfx_Punch_0", "Play_KabutoSfx_Punch_1" };
        public static readonly string[] Housenka = { "Play_KabutoSfx_Housenka_0" };
        public static readonly string[] Flash = { "Play_KabutoSfx_Flash_0" };
        public static readonly string[] Boom = { "Play_KabutoSfx_Boom_0" };
        public static readonly string[] Transform = { "Play_KabutoSfx_Transform_0" };
        public static readonly string[] Coffin = { "Play_KabutoSfx_Coffin_0" };
        public static readonly string[] Smoke = { "Play_KabutoSfx_Smoke_0" };
        public static readonly string[] AnbuSlash = { "Play_KabutoSfx_AnbuSlash_0" };
        public static readonly string[] AnbuCut = { "Play_KabutoSfx_AnbuCut_0" };
    }

    // The sound slots Kabuto's fx call through, each with a vanilla fallback.
    public static class KabutoSounds {
        /// <summary>
        /// Each slot is an expression-bodied property, so StormVoice.Sfx runs again on every read
        /// rather than once. Some slots share inputs: leap and shed both pass Swoop, and bite, fang
        /// and punch share one fallback.
        /// </summary>
        public static string throwSnake => StormVoice.Sfx(KabutoSfx.Throw, "Play_acrid_m2_shoot");
        public static string bite => StormVoice.Sfx(KabutoSfx.Bite, "Play_acrid_m1_hit");
        public static string fang => StormVoice.Sfx(KabutoSfx.Fang, "Play_acrid_m1_hit");
        public static string bury => StormVoice.Sfx(KabutoSfx.Bury, "Play_acrid_shift_land");
        public static string leap => StormVoice.Sfx(KabutoSfx.Swoop, "Play_acrid_R_shoot");
        public static string summon => StormVoice.Sfx(KabutoSfx.Jutsu, "Play_engi_R_place");
        public static string coffin => StormVoice.Sfx(KabutoSfx.Coffin, "Play_loader_R_variant_slam");
        public static string paper => StormVoice.Sfx(KabutoSfx.Smoke, "Play_bandit2_shift_exit");
        public static string slash => StormVoice.Sfx(KabutoSfx.AnbuSlash, "Play_merc_m1_hard_swing");
        public static string cut => StormVoice.Sfx(KabutoSfx.AnbuCut, "Play_merc_sword_impact");
        public static string blow => StormVoice.Sfx(KabutoSfx.Swing, "Play_acrid_m1_slash");
        public static string blowBig => StormVoice.Sfx(KabutoSfx.SwingBig, "Play_acrid_m1_slash");
        public static string punch => StormVoice.Sfx(KabutoSfx.Punch, "Play_acrid_m1_hit");
        /// <summary>
        /// dragons and flash pass different arrays but the same mage fallback, as blow and blowBig
        /// do with the acrid slash.
        /// </summary>
        public static string dragons => StormVoice.Sfx(KabutoSfx.Housenka, "Play_mage_R_lightningBlast");
        public static string flash => StormVoice.Sfx(KabutoSfx.Flash, "Play_mage_R_lightningBlast");
        public static string shed => StormVoice.Sfx(KabutoSfx.Swoop, "Play_acrid_shift_jump");
        public static string transform => StormVoice.Sfx(KabutoSfx.Transform, "Play_acrid_R_shoot");

        /// <summary>
        /// Six vanilla soundbank names, one for each survivor whose events appear as fallbacks
        /// above (Croco being Acrid's internal name).
        /// </summary>
        public static readonly string[] soundbanks = {
            "char_Croco", "char_Merc", "char_Loader",
            "char_Bandit2", "char_Mage", "char_Engi"
        };
    }

    public static class KabutoSkins {
        /// <summary>
        /// Looked up by name through the model's ChildLocator. ToRenderers drops any name it cannot
        /// find, so the resolved arrays can be shorter than these lists.
        /// </summary>
        public static readonly string[] cloakRenderers = { "KabutoBody", "KabutoEye" };
        public static readonly string[] snakeRenderers = { "KabutoSnakeBody", "KabutoSnakeEye",
            "KabutoSnakeSnake" };

        // Shared by the model's and the display's ModelSkinController; null until
        // Init has built it.
        public static SkinDef[] skins;

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon) {
            // GetComponent yields null when the model has no ChildLocator. ToRenderers then logs
            // every name as missing instead of throwing.
            var children = model.GetComponent<ChildLocator>();

            SkinDef defaultSkin = Modules.Skins.CreateSkinDef("DEFAULT_SKIN", defaultIcon,
                model.baseRendererInfos, model.gameObject,
                ToRenderers(cloakRenderers, children), ToRenderers(snakeRenderers, children), null);
            // skins is assigned before either controller is touched, so both controllers get the
            // same non-null array instance. An element replaced later shows through both.
            skins = new[] { defaultSkin };

            var controller = model.gameObject.AddComponent<ModelSkinController>();
            controller.skins = skins;

            // Unity's bool conversion skips a null or destroyed display. An existing controller
            // there is reused rather than duplicated.
            if (display) {
                var displayController = display.GetComponent<ModelSkinController>();
                if (!displayController) displayController = display.AddComponent<ModelSkinController>();
                displayController.skins = skins;
            }
        }

        // Resolves the named children into their game objects.
        static GameObject[] ToRenderers(string[] names, ChildLocator children) {
            var list = new System.Collections.Generic.List<GameObject>();
            foreach (string name in names) {
                Transform t = children ? children.FindChild(name) : null;
                if (t) {
                    list.Add(t.gameObject);
                } else {
                    // A missing child is logged and left out rather than added as null, so the
                    // returned array never holds null entries.
                    Log.Error("skins: his model has no " + name);
                }
            }
            return list.ToArray();
        }
    }

    // The mod's own entity state registrations.
    public static class KabutoStates {
        /// <summary>
        /// Registers ten types, six from SkillStates and four from Components, each passed to
        /// Content.AddEntityState as a Type object.
        /// </summary>
        public static void Init() {
            Content.AddEntityState(typeof(SkillStates.KabutoMain));
            Content.AddEntityState(typeof(SkillStates.KabutoIntro));
            Content.AddEntityState(typeof(SkillStates.SnakeDarts));
            Content.AddEntityState(typeof(SkillStates.ThrowHiddenSnake));
            Content.AddEntityState(typeof(SkillStates.SummonGuards));
            Content.AddEntityState(typeof(SkillStates.EdoTenseiCast));
            Content.AddEntityState(typeof(Components.GuardLife));
            Content.AddEntityState(typeof(Components.DecoyEnd));
            Content.AddEntityState(typeof(Components.SkinLife));
            Content.AddEntityState(typeof(Components.SkinBurst));
        }
    }
}
