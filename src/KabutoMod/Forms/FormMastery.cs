using EntityStates;
using R2API;
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Forms {
    // Mastery of the character's form across the run.
    // It grows with the damage dealt and adds damage to the whole kit, transformed or not, and speeds up the gauge.
    // Kept on the master on the host and shown to everyone as a hidden buff on the body.
    public class FormMastery : MonoBehaviour {
        public const int maxLevel = 40;
        public const float damageShare = 0.05f;       // fraction of damage dealt that goes to mastery
        /// <summary>
        /// Level 0 needs 125, level 1 needs 200 and level 2 needs 275. Reaching 40 takes 63,500 in
        /// total, which is 1,270,000 damage at 5%.
        /// </summary>
        public const float levelBase = 125f, levelStep = 75f; // needed for the next level, this much more each
        public const float damagePerLevel = 0.04f;     // +160% by the cap
        public const float fillPerLevel = 0.0125f;     // gauge fill rate per level
        public const float maxFillBonus = 0.5f;        // 1.5x the rate, reached at the cap
        public static BuffDef levelBuff;
		
		public static void Init() {
			levelBuff = Modules.Content.CreateAndAddBuff(typeof(FormMastery).Namespace.Replace(".", "") + "Mastery", null, Color.white, true, false);
			levelBuff.isHidden = true;
		}

        public static void AddHooks() {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        // The level is a buff so that clients can read it.
        public static int Level(CharacterBody body) {
            return body && levelBuff ? body.GetBuffCount(levelBuff) : 0;
        }

        public static float FillScale(CharacterBody body) {
            // At 40 levels, 40 * 0.0125 reaches the 0.5 cap exactly.
            return 1f + Mathf.Min(maxFillBonus, Level(body) * fillPerLevel);
        }

        public static float DamageBonus(int level) {
            return level * damagePerLevel;
        }

        public static float Needed(int level) {
            return levelBase + levelStep * level;
        }

        public static FormMastery Of(CharacterBody body) {
            var master = body ? body.master : null;
            // Clients always get null, and the host adds the component on first use.
            if (!master || !NetworkServer.active) return null;
            var mastery = master.GetComponent<FormMastery>();
            if (!mastery) {
                mastery = master.gameObject.AddComponent<FormMastery>();
                mastery.master = master;
            }
            return mastery;
        }

        // A minion's damage counts for its owner
        static CharacterBody FormOwner(CharacterBody attacker) {
            if (!attacker) return null;
            if (FormController.DefinitionOf(attacker) != null) return attacker;
            var master = attacker.master;
            var owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            var body = owner ? owner.GetBody() : null;
            // Only the direct owner is checked, and only if it has a form itself.
            return FormController.DefinitionOf(body) != null ? body : null;
        }
        public float experience;
        public int level;
        CharacterMaster master;

        static void OnServerDamageDealt(DamageReport report) {
            if (!NetworkServer.active || report == null || report.damageDealt <= 0 || !report.victim) return;
            var attacker = FormOwner(report.attackerBody);
            // Damage to oneself never counts, and neither does a minion's damage to its own owner.
            if (!attacker || attacker == report.victimBody || report.attackerBody == report.victimBody) return;
            var mastery = Of(attacker);
            // Overkill is capped at the victim's full health. A 10,000 hit on 2,000 health gives
            // 2,000 * 0.05 = 100.
            if (mastery) mastery.Gain(Mathf.Min(report.damageDealt, report.victim.fullCombinedHealth) * damageShare);
        }

        void Gain(float amount) {
            // Nothing is stored once the cap is reached.
            if (level >= maxLevel) return;
            experience += amount;
            // One large gain can climb several levels, and the remainder carries over.
            while (level < maxLevel && experience >= Needed(level)) {
                experience -= Needed(level);
                level++;
            }
        }

        void FixedUpdate() {
            if (!NetworkServer.active) return;
            if (!master) master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            if (body == null || FormController.DefinitionOf(body) == null) return;
            // This is written every tick, so a respawned body gets its level back. It is only
            // written when the count differs.
            if (body.GetBuffCount(levelBuff) != level) body.SetBuffCount(levelBuff.buffIndex, level);
        }

        // Mastery multiplies whatever the active form adds itself.
        static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args) {
            if (FormController.DefinitionOf(sender) == null) return;
            var definition = FormController.DefinitionOf(sender);
            float power = definition.formBuff && sender.HasBuff(definition.formBuff) ? definition.PowerOf(sender) : 1.0f;
            // At level 10 and a form power of 1.5 this gives 1.4 * 1.5 - 1 = +1.1. Untransformed
            // it gives +0.4.
            args.damageMultAdd += (1.0f + DamageBonus(Level(sender))) * power - 1.0f;
        }

        // The HUD label's suffix, the level when there is one.
        public static string HudSuffix(CharacterBody body) {
            int level = Level(body);
            // The suffix is empty at level 0.
            return level > 0 ? "  Lv" + level : "";
        }
        public static string Tooltip(CharacterBody body, FormDefinition definition) {
            int level = Level(body);
            // Any language name starting with "es" gets Spanish, and every other language gets
            // English.
            var spanish = Language.currentLanguageName != null && Language.currentLanguageName.StartsWith("es");
            string text = Language.GetString(definition.descriptionToken);
            int damage = Mathf.RoundToInt(100 * DamageBonus(level));
            // Level 20 gives 1.25, which shows as 25.
            int fill = Mathf.RoundToInt(100f * (FillScale(body) - 1f)); // the extra gauge rate, in percent
            string line = spanish
                ? $"<style=cIsUtility>Maestría {level}/{maxLevel}</style>: <style=cIsDamage>+{damage}% de daño</style> en todo tu kit, transformado o no, y la barra se llena un {fill}% más rápido. Sube con el daño que haces en la partida."
                : $"<style=cIsUtility>Mastery {level}/{maxLevel}</style>: <style=cIsDamage>+{damage}% damage</style> in your whole kit, transformed or not, and the gauge fills {fill}% faster. It grows with the damage you deal this run.";
            return text + "\n\n" + line; // the description and then the level
        }
    }
}
