// The bonds with the characters of other mods (their signals and their hits), Kabuto's gift (the
// fallen ally his Edo Tensei brings back) and its console command, played through the example.
using System.Linq;
using KabutoMod.Survivors.Kabuto;
using KabutoMod.Survivors.Kabuto.Bonds;
using KabutoMod.Survivors.Kabuto.Components;
using KizunaMod;
using RoR2;
using UnityEngine;
using Xunit;

namespace KabutoMod.Tests
{
    public class BondTests
    {
        static CharacterBody Last() => CharacterBody.readOnlyInstancesList.Last();

        static int Sacrifices(Play play) => play.kabuto.GetBuffCount(KabutoBuffs.sacrificeBuff);

        static CharacterBody Spawn(Play play, string what)
        {
            play.Do("spawn " + what);
            return Last();
        }

        // A partner's hit, from the given kind of move.
        static void Hit(CharacterBody attacker, CharacterBody victim, DamageSource source, DamageType flags = DamageType.Generic)
        {
            victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker.gameObject, inflictor = attacker.gameObject, damage = 1f, position = victim.corePosition,
                damageType = new DamageTypeCombo { damageType = flags, damageSource = source },
            });
        }

        // A body killed with its master kept, as the gift's "kill" does.
        static CharacterMaster Kill(CharacterBody body)
        {
            body.master.destroyOnBodyDeath = false;
            body.healthComponent.Suicide();
            return body.master;
        }

        // ---- 3. the bonds -----------------------------------------------------------------

        [Fact]
        public void PartnersSignal_NarutosCloneGone_GivesKabutoASacrifice()
        {
            var play = new Play().Ready();
            Spawn(play, "NarutoShippuden 2 0 0");
            play.Do("signal NarutoShippuden.CloneGone NarutoShippuden");
            Assert.Contains("signal NarutoShippuden.CloneGone: 1 handler(s)", play.screen.ToString());
            Assert.Equal(1, Sacrifices(play));
            // Not where the clone went 30 m away from him
            play.Do("signal NarutoShippuden.CloneGone NarutoShippuden 0 0 31");
            Assert.Equal(1, Sacrifices(play));
        }

        // The Rasengan heals Naruto only against a marked enemy, then not again for 2 s
        [Fact]
        public void PartnersSignal_Rasengan_HealsOnlyOnAMarkedEnemy_OnceIn2s()
        {
            var play = new Play().Ready();
            CharacterBody naruto = Spawn(play, "NarutoShippuden 2 0 0"), enemy = Spawn(play, "normal 0 0 10");
            HealthComponent health = naruto.healthComponent;
            health.health -= 50f;
            float before = health.health;
            play.Do("signal NarutoShippuden.Rasengan NarutoShippuden");
            Assert.Equal(before, health.health);
            Command.Mark(enemy);
            play.Do("signal NarutoShippuden.Rasengan NarutoShippuden");
            Assert.Equal(before + 0.08f * health.fullHealth, health.health, 2);
            play.Do("signal NarutoShippuden.Rasengan NarutoShippuden");
            Assert.Equal(before + 0.08f * health.fullHealth, health.health, 2);
        }

        [Fact]
        public void PartnersHit_MadarasSpecialNearKabuto_GivesASacrifice()
        {
            var play = new Play().Ready();
            play.Do("spawn Madara 2 0 0", "spawn normal 0 0 10", "hit Madara special 0 1 10");
            Assert.Contains("hit LemurianBody: 1 hit(s)", play.screen.ToString());
            Assert.Equal(1, Sacrifices(play));
        }

        // Only his special's hits count: not another move's, not damage over time, not a hit on
        // his own side, not on a victim beyond 40 m of Kabuto, and once in 1.5 s per victim
        [Fact]
        public void PartnersHit_OnlyAnEnemyNearKabutoStruckByHisSpecial_OnceIn1_5sAVictim()
        {
            var play = new Play().Ready();
            CharacterBody madara = Spawn(play, "Madara 2 0 0"), near = Spawn(play, "normal 0 0 10"),
                far = Spawn(play, "normal 0 0 45"), ally = Spawn(play, "Haku -2 0 0");
            Hit(madara, near, DamageSource.Primary);
            Hit(madara, near, DamageSource.Special, DamageType.DoT);
            Hit(madara, ally, DamageSource.Special);
            Hit(madara, far, DamageSource.Special);
            Assert.Equal(0, Sacrifices(play));
            Hit(madara, near, DamageSource.Special);
            Hit(madara, near, DamageSource.Special);
            Assert.Equal(1, Sacrifices(play));
            play.Do("wait 1.6");
            Hit(madara, near, DamageSource.Special);
            Assert.Equal(2, Sacrifices(play));
        }

        // The fallen his gift reaches: an ally of another mod, dead and out of lives, on his team,
        // nobody's summon; brought back once, marked with the cost
        [Fact]
        public void Gift_ReachesOnlyAFallenPersonOfHisTeamOutOfLives_AndOnlyOnce()
        {
            var play = new Play().Ready();
            CharacterBody kabuto = play.kabuto, naruto = Spawn(play, "NarutoShippuden 2 0 0");
            Assert.Null(KabutoGift.Fallen(kabuto));

            Kill(Host.SpawnBody("QuaneniaMinatoBody", new Vector3(0f, 0f, 6f), TeamIndex.Monster).GetBody());
            CharacterBody summon = Spawn(play, "Haku -2 0 0");
            summon.master.minionOwnership.SetOwner(kabuto.master);
            Kill(summon);
            Assert.Null(KabutoGift.Fallen(kabuto));

            CharacterMaster fallen = Kill(naruto);
            fallen.inventory.GiveItem(RoR2Content.Items.ExtraLife);
            Assert.Null(KabutoGift.Fallen(kabuto));
            fallen.inventory.RemoveItem(RoR2Content.Items.ExtraLife);
            Assert.Same(fallen, KabutoGift.Fallen(kabuto));

            KabutoGift.Revive(kabuto, fallen, new Vector3(3f, 0f, 3f), Quaternion.identity);
            CharacterBody back = fallen.GetBody();
            Assert.True(back.healthComponent.alive && back.HasBuff(KabutoBuffs.revivedBuff));
            Kill(back);
            Assert.Null(KabutoGift.Fallen(kabuto));
            KabutoGift.Revive(kabuto, fallen, Vector3.zero, Quaternion.identity);
            Assert.False(fallen.GetBody() && fallen.GetBody().healthComponent.alive);
        }

        // ---- 4. the console command kabuto_gift --------------------------------------------------

        [Fact]
        public void ConsoleKabutoGift_KillsTheAlly_ThenTheAllyKabutosEdoTenseiBringsItBack()
        {
            var play = new Play().Ready();
            CharacterMaster naruto = Spawn(play, "NarutoShippuden 2 0 0").master;
            Host.SpawnBody(KabutoExample.Session.survivor, new Vector3(-3f, 0f, 0f), TeamIndex.Player);
            play.Do("console kabuto_gift kill", "wait 0.1");
            Assert.False(naruto.GetBody() && naruto.GetBody().healthComponent.alive);
            play.Do("console kabuto_gift", "wait 1.2");
            string log = play.session.TakeLog();
            Assert.Contains("kabuto_gift: QuaneniaNarutoShippudenBody killed", log);
            Assert.Contains("kabuto_gift: Edo Tensei by the ally Kabuto", log);
            Assert.True(naruto.GetBody().healthComponent.alive && naruto.GetBody().HasBuff(KabutoBuffs.revivedBuff));
        }

        [Fact]
        public void ConsoleKabutoGift_WithoutAnAllyToKillOrAnAllyKabuto_SaysSo()
        {
            var play = new Play().Ready().Do("console kabuto_gift kill", "console kabuto_gift");
            string log = play.session.TakeLog();
            Assert.Contains("kabuto_gift: no ally to kill", log);
            Assert.Contains("kabuto_gift: no ally Kabuto", log);
        }
    }
}
