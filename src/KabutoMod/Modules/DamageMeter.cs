using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Modules
{
    // Tallies the damage dealt by the picked bodies and their minions, per attack tag, and prints
    // a line per body once its fight is over (no damage dealt for a few seconds) or the run ends:
    // "[Kabuto meter] 5230 damage in 12.4s (422/s): Snake bite 2100 (40%), direct 1800 (34%), ...",
    // with the body note appended.
    public static class DamageMeter
    {
        // Names the attack behind a hit, or null for an untagged hit.
        public static Func<DamageInfo, string> tag;
        // Appended to the meter line, read when the line is printed.
        public static Func<CharacterBody, string> bodyNote;

        // Seconds without damage that end a fight.
        const float fightGap = 5f;

        class Fight
        {
            public float start, last, total;
            public readonly Dictionary<string, float> byTag = new Dictionary<string, float>();
        }

        static string label;
        static Func<CharacterBody, bool> picks;
        static readonly Dictionary<CharacterBody, Fight> fights = new Dictionary<CharacterBody, Fight>();

        public static void Init(string meterLabel, Func<CharacterBody, bool> predicate)
        {
            label = meterLabel;
            picks = predicate;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RoR2Application.onFixedUpdate += EndQuietFights;
            Run.onRunDestroyGlobal += run => EndAll();
        }

        static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageDealt <= 0f) return;
            CharacterBody attacker = report.attackerBody;
            CharacterBody owner = Picked(attacker);
            // Damage a body or its minions deal to that body does not count.
            if (!owner || report.victimBody == owner) return;

            string attack = tag != null ? tag(report.damageInfo) : null;
            if (attack == null) attack = attacker == owner ? "direct" : "minions";

            float now = Time.fixedTime;
            if (!fights.TryGetValue(owner, out Fight fight))
            {
                fight = new Fight { start = now };
                fights[owner] = fight;
            }
            fight.last = now;
            fight.total += report.damageDealt;
            fight.byTag.TryGetValue(attack, out float sum);
            fight.byTag[attack] = sum + report.damageDealt;
        }

        // The picked body itself, or the picked owner of a minion.
        static CharacterBody Picked(CharacterBody attacker)
        {
            if (!attacker || picks == null) return null;
            if (picks(attacker)) return attacker;
            CharacterMaster master = attacker.master;
            CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            CharacterBody body = owner ? owner.GetBody() : null;
            return body && picks(body) ? body : null;
        }

        static void EndQuietFights()
        {
            if (fights.Count == 0) return;
            float now = Time.fixedTime;
            foreach (CharacterBody body in fights.Keys.ToList())
            {
                if (body && now - fights[body].last < fightGap) continue;
                Print(body, fights[body]);
                fights.Remove(body);
            }
        }

        static void EndAll()
        {
            foreach (KeyValuePair<CharacterBody, Fight> fight in fights.ToList()) Print(fight.Key, fight.Value);
            fights.Clear();
        }

        static void Print(CharacterBody body, Fight fight)
        {
            Log.Info(Line(fight) + (body && bodyNote != null ? bodyNote(body) : ""));
        }

        static string Line(Fight fight)
        {
            // A single hit counts as a one-second fight.
            float seconds = Mathf.Max(1f, fight.last - fight.start);
            string attacks = string.Join(", ", fight.byTag.OrderByDescending(pair => pair.Value)
                .Select(pair => $"{pair.Key} {pair.Value:0} ({100f * pair.Value / fight.total:0}%)"));
            return $"[{label} meter] {fight.total:0} damage in {seconds:0.0}s ({fight.total / seconds:0}/s): {attacks}";
        }
    }
}
