/*
 * Links Kabuto's moves to his Kizuna partners' moves: Init subscribes named partner signals, the
 * server damage event and a TakeDamageProcess hook, and every handler checks for a Kabuto partner
 * and a ready key before acting. Signals and hits come in through the handlers. Each handler finds
 * the nearby or first Kabuto, spends a KizunaKit.Ready key, then spawns effects, deals strikes or
 * blasts, adds buffs or heals, and calls Kizuna.Thread for the pair. The public methods (KunaiFor,
 * MirrorFor, InMist, BiteHeal, SummonGone and others) are entry points for Kabuto's own skills.
 * The only shared state is the set of masters already raised this stage, which is cleared when
 * each server stage begins.
 */
using KizunaMod;
using KabutoMod.Forms;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Bonds
{
    internal static class KabutoKizuna
    {
        public const float mistTrapRadius = 9f;
        /// <summary>
        /// Shared by both Sage Naruto keys in SageArt, so the gauge gain and the bite each use the
        /// same 2.5 span in their Ready calls.
        /// </summary>
        private const float artGap = 2.5f;

        /// <summary>
        /// Holds the masters whom RaiseAgain has already saved. It is keyed on CharacterMaster
        /// rather than the body and emptied by the stage-begin handler in Init, which allows one
        /// save per master per stage.
        /// </summary>
        private static readonly HashSet<CharacterMaster> raisedThisStage = new HashSet<CharacterMaster>();

        //  Each Kabuto art pairs with one of its partners' moves — cast together, the pair do more.

        public static void Init()
        {
            // Each signal name is bound to one handler here. Init is meant to run once: the three
            // event subscriptions below use +=, so a second call would attach every one of them
            // twice.
            Kizuna.On("NarutoShippuden.Rasengan", OnRasengan);
            Kizuna.On("NarutoShippuden.CloneGone", OnCloneGone);
            Kizuna.On("SasukeShippuden.Kirin", OnKirin);
            Kizuna.On("SasukeShippuden.FinisherHit", OnFinisherHit);
            Kizuna.On("Minato.Arrived", OnMinatoArrived);
            Kizuna.On("NarutoSixPaths.OrbStruck", OnOrbStruck);
            Kizuna.On("NarutoSixPaths.Volley", OnVolley);
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            Stage.onServerStageBegin += _ => raisedThisStage.Clear();
        }

        //  A snake from the ground to its strike.
        private static void Snake(Vector3 from, Vector3 to)
        {
            // The asset is checked first, so a missing prefab only skips the visual.
            // EffectData.start carries the strike point and origin the ground. The true argument
            // asks EffectManager to transmit the effect to clients.
            if (KabutoAssets.snakeStrikeEffect)
                EffectManager.SpawnEffect(KabutoAssets.snakeStrikeEffect, new EffectData
                {
                    origin = from,
                    rotation = Quaternion.identity,
                    start = to
                }, true);
        }

        /// <summary>
        /// Same guard as Snake. The scale is the only size input, and callers pass values between
        /// 0.7 and 1.6.
        /// </summary>
        private static void Paper(Vector3 at, float scale)
        {
            if (KabutoAssets.paperEffect)
                EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData { origin = at, scale = scale }, true);
        }

        //  Kabuto's living Kizuna partner — the Bonds key off Kabuto, whoever the move is cast by.
        private static CharacterBody AnyKabuto(CharacterBody partner)
        {
            // Takes the first entry of the partner list and returns null when it is empty. Callers
            // test the result before spending any Ready key.
            List<CharacterBody> kabuto = Kizuna.Partners(partner, "KabutoBody");
            return kabuto.Count > 0 ? kabuto[0] : null;
        }

        //  Naruto's Rasengan against a marked enemy — Kabuto heals a thread of Naruto's own wound.
        private static void OnRasengan(Kizuna.Signal signal)
        {
            CharacterBody naruto = signal.source;
            // Acts only on a Rasengan that lands on an enemy marked by Command. Unmarked hits
            // return at once.
            if (!naruto || !Command.Marked(signal.other)) return;
            CharacterBody kabuto = AnyKabuto(naruto);
            // Ready is asked for only after a Kabuto is found, with key "kabuto.naruto", a span of
            // 2 and Naruto as the holder. The heal then gives Naruto 0.08 with the true flag, and
            // Kabuto does not act.
            if (!kabuto || !KizunaKit.Ready(naruto, null, "kabuto.naruto", 2f)) return;
            KizunaKit.Heal(naruto, 0.08f, true);
            Kizuna.Thread(kabuto, naruto);
        }

        //  Naruto's clone goes — Kabuto nearby carries its chakra as the sacrifice buff.
        private static void OnCloneGone(Kizuna.Signal signal)
        {
            // Every Kabuto within 30 units of the point where the clone went is handled. Two
            // Kabutos there would each get the buff and each spawn their own paper effect at the
            // same spot.
            foreach (CharacterBody kabuto in KizunaKit.PartnersNear(signal.source, "KabutoBody", signal.point, 30f))
            {
                kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, KabutoStaticValues.sacrificeLifetime);
                Paper(signal.point + Vector3.up, 0.8f);
                Kizuna.Thread(signal.source, kabuto);
            }
        }

        //  Sasuke's Kirin — Kabuto's buried snakes near it strike the enemies around them.
        private static void OnKirin(Kizuna.Signal signal)
        {
            CharacterBody sasuke = signal.source;
            if (!sasuke) return;
            // Fetched once, before the loops, so that a missing bolt effect only drops the visual
            // and the strikes still happen.
            GameObject bolt = Kizuna.Shared("SasukeShippuden.Bolt");
            foreach (CharacterBody kabuto in Kizuna.Partners(sasuke, "KabutoBody"))
            {
                bool struck = false;
                foreach (BuriedSnake serpent in BuriedSnake.Of(kabuto.gameObject))
                {
                    Vector3 ground = serpent.transform.position;
                    // 900 is 30 squared, so snakes buried more than 30 units from the Kirin point
                    // are skipped without taking a square root.
                    if ((ground - signal.point).sqrMagnitude > 900f) continue;
                    List<CharacterBody> near = KizunaKit.Enemies(sasuke, ground, 12f);
                    // A snake with no enemy within 12 units of its ground is passed over. It gets
                    // no bolt and does not set struck.
                    if (near.Count == 0) continue;
                    //  Sasuke's bolt from the sky onto the snake's ground.
                    if (bolt)
                        EffectManager.SpawnEffect(bolt, new EffectData
                        {
                            origin = ground,
                            start = ground + Vector3.up * 14f
                        }, true);
                    // Only the first enemy in the list is struck, and the strike is made in
                    // Sasuke's name. Struck makes sure Thread runs once per Kabuto however many of
                    // his snakes fired.
                    serpent.StrikeFor(sasuke, near[0], 4f, 1f);
                    struck = true;
                }
                if (struck) Kizuna.Thread(kabuto, sasuke);
            }
        }

        //  Sasuke's finisher marks the one it hits, with Kabuto nearby.
        private static void OnFinisherHit(Kizuna.Signal signal)
        {
            if (!signal.source || !KizunaKit.Alive(signal.other)) return;
            // The 60-unit search is centred on the enemy hit, not on Sasuke. The mark goes on that
            // enemy only when a Kabuto stands near it.
            CharacterBody kabuto = KizunaKit.PartnerNear(signal.source, "KabutoBody", signal.other.corePosition, 60f);
            if (!kabuto) return;
            Command.Mark(signal.other);
            Kizuna.Thread(signal.source, kabuto);
        }

        //  Minato arriving at a marked enemy — the snakes come up on either side and bite an instant
        //  ahead of the strike.
        private static void OnMinatoArrived(Kizuna.Signal signal)
        {
            CharacterBody minato = signal.source;
            CharacterBody enemy = signal.other;
            // All three tests must pass before anything happens: Minato present, the enemy alive,
            // and the enemy marked by Command.
            if (!minato || !KizunaKit.Alive(enemy) || !Command.Marked(enemy)) return;
            CharacterBody kabuto = AnyKabuto(minato);
            // Ready is keyed on both Minato and the enemy, with a span of 0.5, so one Minato
            // arriving on two enemies gets two separate keys.
            if (!kabuto || !KizunaKit.Ready(minato, enemy, "kabuto.minato", 0.5f)) return;
            // Crossing world up with the levelled Minato-to-enemy vector gives a horizontal vector
            // at right angles to the approach. The two snakes come up on either side of it.
            Vector3 perp = Vector3.Cross(Vector3.up,
                Kizuna.Level(enemy.corePosition - minato.corePosition, Vector3.forward));
            for (int s = 0; s < 2; s++)
            {
                float side = s == 0 ? 1f : -1f;
                // For s = 0 the side is +1 and the delay 0.10; for s = 1 the side is -1 and the
                // delay 0.30. Each strike lands 0.15 after its snake, at 0.25 and 0.45.
                float delay = 0.10f + s * 0.20f;
                // The ground point is sampled now, 2.2 units out from the enemy's feet. The
                // enemy's core position is read only when the delayed call runs, so the snake aims
                // where the enemy has moved to.
                Vector3 from = Targets.Ground(enemy.footPosition + perp * side * 2.2f, 6f);
                Later.Do(delay, () =>
                {
                    // The delayed call checks both bodies again, because either may have died or
                    // been destroyed during the wait.
                    if (!minato || !KizunaKit.Alive(enemy)) return;
                    Snake(from, enemy.corePosition);
                    Later.Do(0.15f, () => KizunaKit.Strike(minato, enemy, 1.5f));
                });
            }
            // Thread is called at once and does not wait for the delayed snakes to land.
            Kizuna.Thread(kabuto, minato);
        }

        //  Minato's stuck kunai within reach, the one nearest the owner's aim.
        public static bool KunaiFor(CharacterBody owner, out Vector3 at, out CharacterBody minato)
        {
            at = Vector3.zero;
            minato = null;
            if (!owner) return false;
            // Falls back to the body's transform and core position when there is no input bank.
            Vector3 aim = owner.inputBank ? owner.inputBank.aimDirection : owner.transform.forward;
            Vector3 eye = owner.inputBank ? owner.inputBank.aimOrigin : owner.corePosition;
            // Best holds the smallest angle in degrees found so far. It starts at MaxValue, so the
            // first kunai in reach is always taken.
            float best = float.MaxValue;
            //  A stuck kunai is a shared mark — whichever of the minatos called it, this one may port to it.
            foreach (CharacterBody partner in Kizuna.Partners(owner, "MinatoBody"))
                foreach (Vector3 spot in Kizuna.Places("Minato.Kunai", partner))
                {
                    // Kunai more than 40 units from the owner's core are ignored. Range is
                    // measured from the core, while the angle is measured from the aim origin.
                    if ((spot - owner.corePosition).sqrMagnitude > 40f * 40f) continue;
                    float facing = Vector3.Angle(aim, spot - eye);
                    // A tie keeps the earlier kunai, because only a strictly smaller angle
                    // replaces it.
                    if (facing >= best) continue;
                    best = facing;
                    at = spot;
                    minato = partner;
                }
            // The implicit Unity bool of minato is the return value, so the method returns true
            // only when some kunai in range was chosen. On false, at stays zero.
            return minato;
        }

        /// <summary>
        /// Used with the spot and Minato that KunaiFor returned. It spawns only the shared flash,
        /// at 2.5 scale and one unit above the spot, then threads Minato with the owner.
        /// </summary>
        public static void KunaiCoffin(CharacterBody owner, CharacterBody minato, Vector3 spot)
        {
            GameObject flash = Kizuna.Shared("Minato.Flash");
            if (flash)
                EffectManager.SpawnEffect(flash, new EffectData { origin = spot + Vector3.up, scale = 2.5f }, true);
            Kizuna.Thread(minato, owner);
        }

        //  The Orb striking: a snake at every foe within reach of the blast.
        private static void OnOrbStruck(Kizuna.Signal signal)
        {
            CharacterBody naruto = signal.source;
            CharacterBody enemy = signal.other;
            if (!naruto || !KizunaKit.Alive(enemy) || !Command.Marked(enemy)) return;
            CharacterBody kabuto = AnyKabuto(naruto);
            // Unlike the other Ready calls, this one is keyed on the struck enemy, so one enemy
            // can set it off at most once per 4-unit span whichever Naruto strikes it.
            if (!kabuto || !KizunaKit.Ready(enemy, null, "kabuto.sixpaths", 4f)) return;
            Vector3 ground = Targets.Ground(enemy.footPosition, 8f);
            List<CharacterBody> near = KizunaKit.Enemies(naruto, enemy.corePosition, 8f);
            int fanned = 0;
            foreach (CharacterBody foe in near)
            {
                // Fanned is tested before it is incremented, so snakes go to the first five foes
                // only and the loop breaks on the sixth.
                if (fanned++ >= 5) break;
                Snake(ground, foe.corePosition);
            }
            //  A rush of snakes, then a blast over that same ground.
            Later.Do(0.15f, () =>
            {
                // If the enemy has been destroyed by then, the blast falls back to one unit above
                // the sampled ground. It needs only Naruto to still exist.
                if (naruto) KizunaKit.Blast(naruto, enemy ? enemy.corePosition : ground + Vector3.up, 8f, 1.5f,
                    Vector3.up * 800f);
            });
            Kizuna.Thread(kabuto, naruto);
        }

        //  Six Paths Naruto's volley — Kabuto's summons nearby gain a further life and are healed.
        private static void OnVolley(Kizuna.Signal signal)
        {
            // The source is held as pain; in this signal it is the Six Paths Naruto who fired the
            // volley.
            CharacterBody pain = signal.source;
            if (!pain) return;
            foreach (CharacterBody kabuto in KizunaKit.PartnersNear(pain, "KabutoBody", pain.corePosition, 40f))
            {
                // Keyed on the pair, with a 0.5 span. A Kabuto whose key is not ready is skipped,
                // and the others are still handled.
                if (!KizunaKit.Ready(pain, kabuto, "kabuto.sixpaths.yang", 0.5f)) continue;
                bool any = false;
                // Every master in the game is scanned once for each Kabuto, and only living
                // summons owned by that Kabuto are kept.
                foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
                {
                    CharacterBody summon = master ? master.GetBody() : null;
                    if (!Passive.IsSummon(summon) || Passive.Owner(summon) != kabuto || !KizunaKit.Alive(summon)) continue;
                    var reanimated = master.GetComponent<ReanimatedPuppet>();
                    // Reanimated puppets count their extra life on their own component. Other
                    // summons get one bonus second through SummonLife.Add, which adds its
                    // component on first use and adds to the total after that.
                    if (reanimated) reanimated.bonusLife++;
                    else SummonLife.Add(summon, 1f);
                    KizunaKit.Heal(summon, 0.2f, true);
                    any = true;
                }
                if (any) Kizuna.Thread(pain, kabuto);
            }
        }

        //  A summon gone — Rinnegan Sasuke nearby has his special recharged a little.
        //  `at` is wherever the summon lay.
        public static void SummonGone(CharacterBody kabuto, Vector3 at)
        {
            // Server only. It is called with the point where the summon was, and Sasukes within 40
            // units of that point each recharge their special by 3.
            if (!NetworkServer.active || !kabuto) return;
            foreach (CharacterBody sasuke in KizunaKit.PartnersNear(kabuto, "SasukeRinneganBody", at, 40f))
            {
                KizunaKit.Recharge(sasuke, SkillSlot.Special, 3f);
                Kizuna.Thread(kabuto, sasuke);
            }
        }

        //  Haku's ice mirror nearest the owner, within reach.
        public static bool MirrorFor(CharacterBody owner, out Vector3 at, out CharacterBody haku)
        {
            at = Vector3.zero;
            haku = null;
            if (!owner) return false;
            // Best starts at 40 squared, and d >= best is skipped, so a mirror exactly 40 units
            // away is out of reach. Within reach the nearest mirror wins, and a tie keeps the one
            // found first.
            float best = 40f * 40f;
            //  Any Haku stands the mirrors for any partner calling.
            foreach (CharacterBody partner in Kizuna.Partners(owner, "HakuBody"))
                foreach (Vector3 glass in Kizuna.Places("Haku.Mirrors", partner))
                {
                    float d = (glass - owner.corePosition).sqrMagnitude;
                    if (d >= best) continue;
                    best = d;
                    at = glass;
                    haku = partner;
                }
            // Returns true only when a mirror was chosen, through the implicit Unity bool of haku.
            return haku;
        }

        //  A call through a mirror opens it — Haku shatters it a breath later, throws paper in it.
        public static void MirrorOpens(CharacterBody owner, CharacterBody haku, Vector3 mirror)
        {
            GameObject shatter = Kizuna.Shared("Haku.Shatter");
            // The shatter and paper wait 0.65, while Thread runs at once. Shatter is fetched
            // before the wait and tested inside it.
            Later.Do(0.65f, () =>
            {
                if (shatter) EffectManager.SpawnEffect(shatter, new EffectData { origin = mirror, scale = 1.5f }, true);
                Paper(mirror, 1.2f);
            });
            Kizuna.Thread(haku, owner);
        }

        //  Whether a point lies in one of the mists of the owner's Zabuza partners.
        public static bool InMist(GameObject owner, Vector3 at)
        {
            // Takes a GameObject rather than a body, and returns false when the object has no
            // CharacterBody.
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!body) return false;
            foreach (CharacterBody zabuza in Kizuna.Partners(body, "ZabuzaBody"))
                foreach (Vector3 mist in Kizuna.Places("Zabuza.Mists", zabuza))
                    if ((mist - at).sqrMagnitude <= 8f * 8f)
                        return true;
            return false;
        }

        //  A bite in Zabuza's mist threads the bond with the first Zabuza partner.
        public static void MistBite(GameObject owner)
        {
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!body) return;
            List<CharacterBody> zabuza = Kizuna.Partners(body, "ZabuzaBody");
            // Only the first Zabuza in the partner list is threaded, even when there are several.
            if (zabuza.Count > 0) Kizuna.Thread(zabuza[0], body);
        }

        //  Kabuto's snake bite heal — doubled with Hashirama nearby.
        public static void BiteHeal(CharacterBody kabuto, float amount)
        {
            HealthComponent health = kabuto ? kabuto.healthComponent : null;
            // Zero or negative amounts and bodies with no health component return before any
            // partner search.
            if (!health || amount <= 0f) return;
            CharacterBody hashirama = KizunaKit.PartnerNear(kabuto, "HashiramaBody", kabuto.corePosition, 30f);
            if (hashirama) amount *= 2f;
            //  With Hashirama, whatever could not take hold goes on as barrier.
            float missing = Mathf.Max(0f, health.fullHealth - health.health);
            health.Heal(amount, default(ProcChainMask), true);
            // Without Hashirama the heal is plain, with no barrier and no thread.
            if (!hashirama) return;
            if (amount > missing) health.AddBarrier(amount - missing);
            Kizuna.Thread(hashirama, kabuto);
        }

        //  Kabuto's sacrifice on a victim Mangekyou Sasuke is burning — the sacrifice buff for Kabuto.
        public static void OnSacrifice(CharacterBody kabuto, CharacterBody victim)
        {
            // Nothing happens unless the victim carries the Mangekyou Sasuke burning check and
            // Kabuto has such a partner. The first of them is the one threaded.
            if (!Kizuna.Check("SasukeMangekyou.Burning", victim)) return;
            List<CharacterBody> sasuke = Kizuna.Partners(kabuto, "SasukeMangekyouBody");
            if (sasuke.Count == 0) return;
            kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, KabutoStaticValues.sacrificeLifetime);
            Kizuna.Thread(sasuke[0], kabuto);
        }

        //  Partners' hits on enemies, passed to the bond each one triggers.
        private static void OnServerDamageDealt(DamageReport report)
        {
            // Server only, and it needs both bodies and the damage info.
            if (!NetworkServer.active || report?.damageInfo == null ||
                !report.victimBody || !report.attackerBody) return;
            DamageInfo damage = report.damageInfo;
            // Echo hits, damage over time and same-team hits are dropped here, so the handlers
            // below see only direct hits on enemies.
            if (KizunaKit.IsEcho(damage) || KizunaKit.IsDot(damage) ||
                report.attackerTeamIndex == report.victimTeamIndex) return;
            CharacterBody attacker = report.attackerBody;
            CharacterBody victim = report.victimBody;
            string ch = Kizuna.CharacterOf(attacker);
            // The else-if chain sends each hit to at most one handler. Its checks are the
            // character name and the mark or damage source, and a summon's hit reaches SummonHit
            // only when CharacterOf returns null for it.
            try
            {
                if (ch == "NarutoSageBody" && KizunaMarks.Has(damage, KizunaMarks.wind))
                    SageArt(attacker, victim);
                else if (ch == "ZabuzaBody" && KizunaKit.From(damage, DamageSource.Special))
                    ZabuzaSpecial(attacker, victim);
                else if (ch == "MadaraBody" && KizunaKit.From(damage, DamageSource.Special))
                    MadaraSpecial(attacker, victim);
                else if (ch == null && Passive.IsSummon(attacker))
                    SummonHit(attacker, victim);
            }
            catch (System.Exception e) { Log.Error("KabutoKizuna damage: " + e); }
        }

        //  Sage Naruto's wind art — Kabuto nearby gains form gauge, and a marked enemy is bitten and rooted.
        private static void SageArt(CharacterBody sage, CharacterBody victim)
        {
            // Gauge gain is separate from the bite. It needs only a Kabuto within 40 units of the
            // victim, marked or not, and a ready key for each Kabuto.
            foreach (CharacterBody kabuto in Kizuna.Partners(sage, "KabutoBody"))
                if ((kabuto.corePosition - victim.corePosition).sqrMagnitude <= 40f * 40f &&
                    KizunaKit.Ready(sage, kabuto, "kabuto.sage.gauge", artGap))
                {
                    FormGauge.Add(kabuto, 4f);
                    Kizuna.Thread(sage, kabuto);
                }
            if (!Command.Marked(victim) || !KizunaKit.Alive(victim)) return;
            CharacterBody ally = AnyKabuto(sage);
            // The bite has a single key for each Sage, and the Kabuto found must exist but does
            // not need to be near.
            if (!ally || !KizunaKit.Ready(sage, null, "kabuto.sage.bite", artGap)) return;
            // The snake rises 2 units out from the victim's feet toward the Sage, on ground
            // sampled within 8, and strikes the victim's core.
            Snake(Targets.Ground(victim.footPosition + Kizuna.Level(sage.corePosition - victim.corePosition,
                Vector3.forward) * 2f, 8f), victim.corePosition);
            Later.Do(0.15f, () =>
            {
                if (!sage || !KizunaKit.Alive(victim)) return;
                KizunaKit.Strike(sage, victim, 3f);
                // Champions and bosses take the strike but are never rooted. The root is checked
                // again after the strike, in case the strike killed the victim.
                if (KizunaKit.Alive(victim) && !victim.isChampion && !victim.isBoss)
                    victim.AddTimedBuff(KabutoBuffs.rootBuff, 1.5f);
                if (KabutoAssets.biteHitEffect)
                    EffectManager.SpawnEffect(KabutoAssets.biteHitEffect,
                        new EffectData { origin = victim.corePosition, scale = 1f }, true);
            });
            Kizuna.Thread(ally, sage);
        }

        //  Zabuza's special on a marked enemy — a coffin rising under it, broken open upward.
        private static void ZabuzaSpecial(CharacterBody zabuza, CharacterBody victim)
        {
            if (!Command.Marked(victim) || !KizunaKit.Alive(victim)) return;
            CharacterBody kabuto = AnyKabuto(zabuza);
            // Keyed on the victim with a span of 1, so one enemy raises one coffin per span
            // however often it is hit.
            if (!kabuto || !KizunaKit.Ready(victim, null, "kabuto.zabuza", 1f)) return;
            //  Rising under what he is striking, facing him.
            Vector3 ground = Targets.Ground(victim.footPosition, 10f);
            // The levelled vector from ground to Zabuza sets the coffin's rotation, so the coffin
            // faces him.
            Vector3 aim = Kizuna.Level(zabuza.corePosition - ground, Vector3.forward);
            if (KabutoAssets.coffinEffect)
                EffectManager.SpawnEffect(KabutoAssets.coffinEffect, new EffectData
                {
                    origin = ground,
                    rotation = Quaternion.LookRotation(aim)
                }, true);
            // After 0.21 the dust and a blast one unit above the ground follow, with an upward
            // vector of 2500. This happens only while Zabuza still exists.
            Later.Do(0.21f, () =>
            {
                if (!zabuza) return;
                if (KabutoAssets.dustEffect)
                    EffectManager.SpawnEffect(KabutoAssets.dustEffect,
                        new EffectData { origin = ground, scale = 3f }, true);
                KizunaKit.Blast(zabuza, ground + Vector3.up, 3f, 3f, Vector3.up * 2500f);
            });
            Kizuna.Thread(kabuto, zabuza);
        }

        //  Madara's special landing near Kabuto — the sacrifice buff for Kabuto.
        private static void MadaraSpecial(CharacterBody madara, CharacterBody victim)
        {
            // Kabutos are searched around the victim, where the special landed, not around Madara.
            // Each Kabuto within 40 units is handled on his own key paired with the victim.
            foreach (CharacterBody kabuto in KizunaKit.PartnersNear(madara, "KabutoBody", victim.corePosition, 40f))
            {
                if (!KizunaKit.Ready(victim, kabuto, "kabuto.madara", 1.5f)) continue;
                kabuto.AddTimedBuff(KabutoBuffs.sacrificeBuff, KabutoStaticValues.sacrificeLifetime);
                Paper(victim.corePosition, 0.7f);
                Kizuna.Thread(madara, kabuto);
            }
        }

        //  Kabuto's summons biting with Rinnegan Sasuke near: the bitten one burns.
        private static void SummonHit(CharacterBody summon, CharacterBody victim)
        {
            // The owner comes from Passive.Owner, and a summon with no owner is ignored.
            CharacterBody owner = Passive.Owner(summon);
            if (!owner || !KizunaKit.Alive(victim)) return;
            // Rinnegan Sasuke is searched within 30 units of the summon. Ready is keyed on the
            // victim and the summon, so each summon can burn a given victim once per 0.5.
            CharacterBody sasuke = KizunaKit.PartnerNear(owner, "SasukeRinneganBody", summon.corePosition, 30f);
            if (!sasuke || !KizunaKit.Ready(victim, summon, "kabuto.rinnegan", 0.5f)) return;
            // The burn's attacker is the owning Kabuto's object, not the summon: a 3-second Burn
            // with multiplier 1.
            var burn = new InflictDotInfo
            {
                victimObject = victim.gameObject,
                attackerObject = owner.gameObject,
                dotIndex = DotController.DotIndex.Burn,
                duration = 3f,
                damageMultiplier = 1f
            };
            DotController.InflictDot(ref burn);
            Kizuna.Thread(sasuke, owner);
        }

        /// <summary>
        /// Runs in two phases around orig. Before it, Izanami or RaiseAgain may set rejected on the
        /// damage. After it, EdoBody looks at the health left. Orig is always called, even when the
        /// first phase throws.
        /// </summary>
        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent self, DamageInfo damageInfo)
        {
            CharacterBody body = self ? self.body : null;
            try
            {
                // Damage already rejected and bodies already dead are skipped, so one hit is never
                // turned aside twice.
                if (NetworkServer.active && body && damageInfo != null && !damageInfo.rejected && self.alive)
                {
                    string ch = Kizuna.CharacterOf(body);
                    if (ch == "SasukeMangekyouBody") Izanami(body, damageInfo);
                    else if (ch == "HakuBody") RaiseAgain(self, body, damageInfo);
                }
            }
            catch (System.Exception e) { Log.Error("KabutoKizuna before damage: " + e); }
            orig(self, damageInfo);
            try
            {
                //  After the damage: Madara brought low is mended.
                if (NetworkServer.active && body && self.alive && Kizuna.Is(body, "MadaraBody"))
                    EdoBody(self, body);
            }
            catch (System.Exception e) { Log.Error("KabutoKizuna after damage: " + e); }
        }

        //  Mangekyou Sasuke hit by a marked enemy — the hit turned away, the attacker stunned.
        private static void Izanami(CharacterBody taka, DamageInfo damageInfo)
        {
            // Hits from damage over time, hits of zero or less and hits with no attacker are let
            // through.
            if (KizunaKit.IsDot(damageInfo) || damageInfo.damage <= 0f || !damageInfo.attacker) return;
            CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
            if (!Command.Marked(attacker)) return;
            CharacterBody kabuto = KizunaKit.PartnerNear(taka, "KabutoBody", taka.corePosition, 40f);
            // The span is 8 and keyed on Sasuke alone, so at most one hit per span is turned away
            // whoever deals it.
            if (!kabuto || !KizunaKit.Ready(taka, null, "kabuto.taka", 8f)) return;
            // Setting rejected here, before orig runs, is what turns the hit away. The stun lasts
            // 1.5 seconds.
            damageInfo.rejected = true;
            SetStateOnHurt.SetStunOnObject(attacker.gameObject, 1.5f);
            if (KabutoAssets.dartHitEffect)
                EffectManager.SpawnEffect(KabutoAssets.dartHitEffect,
                    new EffectData { origin = attacker.corePosition, scale = 2f }, true);
            Paper(taka.corePosition, 0.8f);
            Kizuna.Thread(kabuto, taka);
        }

        //  A blow that would kill Haku, once a stage — turned away, his health mended, a coffin at his feet.
        private static void RaiseAgain(HealthComponent health, CharacterBody haku, DamageInfo damageInfo)
        {
            // A master already in the set, a body with no master, or a blow of zero or less goes
            // through untouched.
            if (!haku.master || raisedThisStage.Contains(haku.master) || damageInfo.damage <= 0f) return;
            // A crit doubles the damage. Armor then scales it. With armor 25, 100 crit becomes 200
            // × 100/125 = 160. With armor -50 the factor is 2 − 100/150 ≈ 1.33, so 100 becomes
            // 133.
            float hit = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float armor = haku.armor;
            float taken = hit * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor));
            // The blow counts as killing only when the estimate reaches combinedHealth, which
            // includes shield and barrier.
            if (taken < health.combinedHealth) return;
            CharacterBody kabuto = KizunaKit.PartnerNear(haku, "KabutoBody", haku.corePosition, 40f);
            if (!kabuto) return;
            // Haku is recorded only after a Kabuto is confirmed within 40 units, so a blow with no
            // Kabuto near does not use up his save.
            raisedThisStage.Add(haku.master);
            damageInfo.rejected = true;
            // Heals up to 30% of full health and no further. With 200 full and 20 left, top is 40,
            // taking him to 60. If he already has 30% or more, top is zero or less and there is no
            // heal.
            float top = health.fullHealth * 0.3f - health.health;
            if (top > 0f) health.Heal(top, default(ProcChainMask), false);
            // One second of HiddenInvincibility follows the turned blow.
            haku.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 1f);
            Vector3 ground = Targets.Ground(haku.footPosition, 6f);
            if (KabutoAssets.coffinEffect)
                EffectManager.SpawnEffect(KabutoAssets.coffinEffect, new EffectData
                {
                    origin = ground + haku.transform.forward * -1.2f,
                    rotation = Quaternion.LookRotation(Kizuna.Level(haku.transform.forward, Vector3.forward))
                }, true);
            Paper(haku.corePosition, 1.4f);
            Util.PlaySound(KabutoSounds.coffin, haku.gameObject);
            Kizuna.Thread(kabuto, haku);
        }

        //  Madara below a quarter of his health — Kabuto nearby mends him, now and then.
        private static void EdoBody(HealthComponent health, CharacterBody madara)
        {
            // Compares combinedHealthFraction, so shield and barrier count toward the quarter.
            if (health.combinedHealthFraction >= 0.25f) return;
            CharacterBody kabuto = KizunaKit.PartnerNear(madara, "KabutoBody", madara.corePosition, 40f);
            // Keyed on Madara with a 30 span. The heal is 30% of full health, with true as its
            // third argument.
            if (!kabuto || !KizunaKit.Ready(madara, null, "kabuto.madara.edo", 30f)) return;
            health.Heal(health.fullHealth * 0.3f, default(ProcChainMask), true);
            Paper(madara.corePosition, 1.6f);
            Kizuna.Thread(kabuto, madara);
        }
    }
}
