/*
 * Drives a reanimated body on the server: ReanimatedPuppet sits on the CharacterMaster, waits for
 * its body to exist, and each fixed step writes aim, movement and button states into the body's
 * input bank. Its phases run Arrive → Jutsu → Brawl → Crumble. Jutsu holds the secondary or
 * special button through repeated casts, Brawl chases and presses primary until time runs out, and
 * Crumble removes master and body. Its public fields are read in Begin when the body first
 * appears. ReanimatedLook, on the body, adds a material overlay and lowers a child voice object's
 * volume.
 */
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.Bonds;
using KizunaMod;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Components {
    // The sealed soul's brain. The AI plays a normal body by feeding its input bank, so the cast
    // is the ordinary skill the body already has.
    public class ReanimatedPuppet : MonoBehaviour {
        /// <summary>
        /// Receives the summon-gone notice when the puppet crumbles.
        /// </summary>
        public CharacterBody owner;
        /// <summary>
        /// Sets the reanimated buff count to 1 + max(0, sacrifices). For example, 2 gives 3 stacks
        /// and −1 gives 1.
        /// </summary>
        public int sacrifices;
        /// <summary>
        /// Seconds added to the Brawl duration.
        /// </summary>
        public float bonusLife = 0f;
        public Vector3 spot;
        private CharacterMaster master;
        private CharacterBody body;
        public Vector3 facing = Vector3.forward;
        private Phase phase = Phase.Arrive;
        private float timer = 0f;
        /// <summary>
        /// Timer value when the current cast's press began. −1 means the next Jutsu step picks a
        /// target and starts a new cast.
        /// </summary>
        private float pressedAt = -1f;
        public bool special = false;
        /// <summary>
        /// Allows the other skill to be tried only once, and only before any cast.
        /// </summary>
        private bool triedOther = false;
        private HurtBox target;
        private float retarget = 0f;
        private bool primary = false;
        private bool secondary = false, utility = false, specialButton = false;
        private bool noClones = false;
        private int casts = 0;
        private bool letGo = false;
        /// <summary>
        /// letGo and confirmedPress pace the release-then-press cycle for skills that need a
        /// confirming press.
        /// </summary>
        private bool confirmedPress = false;

        private enum Phase { Arrive, Jutsu, Brawl, Crumble }

        private void Awake() {
            master = GetComponent<CharacterMaster>();
            special = Random.value < 0.5f;
        }

        private void FixedUpdate() {
            // Runs only on the server. It keeps polling until the master has a body, then calls
            // Begin once.
            if (!NetworkServer.active || !master) return;
            if (!body) {
                body = master.GetBody();
                if (!body) return;
                Begin();
            }
            if (!body.healthComponent || !body.healthComponent.alive) return;

            if (noClones) RemoveClones();

            timer += Time.fixedDeltaTime;
            // Buttons are cleared every step, so only those the current phase sets are pushed.
            primary = secondary = utility = specialButton = false;
            Vector3 move = Vector3.zero;

            switch (phase) {
                case Phase.Arrive:
                    if (timer >= 0.25f) Next(Phase.Jutsu);
                    break;
                case Phase.Jutsu:
                    Jutsu();
                    break;
                case Phase.Brawl:
                    move = Brawl();
                    break;
                case Phase.Crumble:
                    Crumble();
                    // Crumble destroys the master, so this step returns without pressing.
                    return;
            }
            Press(move);
        }

        /// <summary>
        /// Zeroing retarget makes Brawl pick a target on its first step.
        /// </summary>
        private void Next(Phase next) { phase = next; timer = 0f; pressedAt = -1f; retarget = 0f; }

        private void Begin() {
            body.SetBuffCount(KabutoBuffs.reanimatedBuff.buffIndex, 1 + Mathf.Max(0, sacrifices));
            foreach (EntityStateMachine machine in body.GetComponents<EntityStateMachine>()) {
                // Any non-main state in the Body machine is replaced with the main state.
                if (machine.customName == "Body" && !machine.IsInMainState()) machine.SetNextStateToMain();
            }
            // A body whose heart is torn out no longer stands on its own (Kijin).
            foreach (MonoBehaviour component in body.GetComponents<MonoBehaviour>()) {
                // Components are matched by type-name suffix and disabled.
                if (component && component.GetType().Name.EndsWith("KijinController")) component.enabled = false;
            }
            noClones = Kizuna.CharacterOf(body) == "NarutoShippudenBody";
            if (body.characterDirection) body.characterDirection.forward = facing;
            if (KabutoAssets.paperEffect) EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData {
                origin = spot + Vector3.up, scale = 1.4f
            }, true);
            Util.PlaySound(KabutoSounds.paper, body.gameObject);
            Log.Info($"[EdoTensei] {BodyCatalog.GetBodyName(body.bodyIndex)} reanimated at {body.footPosition} (coffin side {this.spot}), {sacrifices} sacrifices, {(special ? "special" : "secondary")} first; secondary {(body.skillLocator.secondary && body.skillLocator.secondary.skillDef ? body.skillLocator.secondary.skillDef.skillName : "-")}, special {(body.skillLocator.special && body.skillLocator.special.skillDef ? body.skillLocator.special.skillDef.skillName : "-")}");
            Next(Phase.Arrive);
        }

        private void RemoveClones() {
            // Walks a copy of the master list. It destroys masters owned by this one through
            // either AI ownership or a Deployable.
            foreach (CharacterMaster other in new List<CharacterMaster>(CharacterMaster.readOnlyInstancesList)) {
                if (!other || other == master) continue;
                RoR2.CharacterAI.AIOwnership owned = other.GetComponent<RoR2.CharacterAI.AIOwnership>();
                Deployable deployable = other.GetComponent<Deployable>();
                if ((owned && owned.ownerMaster == master) || (deployable && deployable.ownerMaster == master)) {
                    other.DestroyBody();
                    Destroy(other.gameObject);
                }
            }
        }

        private GenericSkill Skill(bool isSpecial) {
            SkillLocator s = body.skillLocator;
            if (!s) return null;
            return isSpecial ? s.special : s.secondary;
        }

        private void Jutsu() {
            GenericSkill skill = Skill(special);
            if (pressedAt < 0f) {
                target = Command.Pick(body.teamComponent.teamIndex, body.corePosition, KabutoStaticValues.reanimatedSearch, true);
                if (!skill || !skill.IsReady()) {
                    // If the chosen skill is not ready before any cast, the other one is tried
                    // once on the next step; otherwise the puppet goes straight to Brawl.
                    if (casts == 0 && !triedOther) {
                        triedOther = true;
                        special = !special;
                        return;
                    }
                    Next(Phase.Brawl);
                    return;
                }
                pressedAt = timer;
                casts++;
                letGo = confirmedPress = false;
                Log.Info($"[EdoTensei] {BodyCatalog.GetBodyName(body.bodyIndex)} casts {skill.skillDef.skillName} ({casts}), {skill.stock} charge(s) before it");
                if (special) EdoTensei.Empower(body);
            }

            Aim(target);
            float hold = timer - pressedAt;
            bool committed = Busy();
            bool held;
            // For a confirmed skill past reanimatedHold, three successive steps give release, one
            // press, then release for good. On each step where held is false, the end check below
            // runs.
            if (EdoTensei.Confirmed(skill) && hold >= KabutoStaticValues.reanimatedHold) {
                held = letGo && !confirmedPress;
                if (letGo) confirmedPress = true;
                letGo = true;
            } else {
                // Otherwise the button stays down for reanimatedHold seconds, and after that while
                // a Body or Weapon state still runs, up to reanimatedJutsuMax.
                held = hold < KabutoStaticValues.reanimatedHold || committed && hold < KabutoStaticValues.reanimatedJutsuMax; // a charge is released, not tapped
            }
            if (held) { if (special) specialButton = true; else secondary = true; return; }
            if (hold >= KabutoStaticValues.reanimatedHold && (!committed || hold >= KabutoStaticValues.reanimatedJutsuMax)) {
                // With charges left and fewer than reanimatedMaxCasts casts, pressedAt is reset so
                // the next step starts another cast. Otherwise the puppet moves to Brawl.
                if (skill && skill.stock > 0 && skill.IsReady() && casts < KabutoStaticValues.reanimatedMaxCasts) { pressedAt = -1f; return; }
                Log.Info($"[EdoTensei] {BodyCatalog.GetBodyName(body.bodyIndex)} done after {casts} cast(s) ({hold:0.00} s held, {(skill ? skill.stock : -1)} charge(s) left)");
                Next(Phase.Brawl);
            }
        }

        private Vector3 Brawl() {
            retarget -= Time.fixedDeltaTime;
            // Retargets every 0.4 s, or at once when the target dies.
            if (retarget <= 0f || !Alive(target)) {
                retarget = 0.4f;
                target = Command.Pick(body.teamComponent.teamIndex, body.corePosition, KabutoStaticValues.reanimatedBrawlSearch, false);
            }
            // Brawl lasts reanimatedBrawl + bonusLife seconds and then crumbles.
            if (timer >= KabutoStaticValues.reanimatedBrawl + bonusLife) { Next(Phase.Crumble); return Vector3.zero; }
            if (!Alive(target)) return Vector3.zero;
            Aim(target);
            primary = true;
            Vector3 to = target.transform.position - body.footPosition; to.y = 0f;
            // Primary stays pressed while aiming. Movement is a flat unit vector toward the target
            // and stops within reanimatedReach.
            return to.magnitude > KabutoStaticValues.reanimatedReach ? to.normalized : Vector3.zero;
        }

        private void Crumble() {
            Vector3 at = body.corePosition;
            if (KabutoAssets.paperEffect) EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData {
                origin = at, scale = 1.6f
            }, true);
            Util.PlaySound(KabutoSounds.paper, body.gameObject);
            KabutoKizuna.SummonGone(owner, at);
            // The body goes first, then the master object.
            master.DestroyBody();
            Destroy(master.gameObject);
        }

        private static bool Alive(HurtBox hurtBox) {
            return hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive;
        }

        // Wait out the last cast: a body or weapon state still running keeps the button down.
        private bool Busy() {
            foreach (EntityStateMachine m in body.GetComponents<EntityStateMachine>()) {
                if ((m.customName == "Body" || m.customName == "Weapon") && !m.IsInMainState()) return true;
            }
            return false;
        }

        private void Aim(HurtBox at) {
            InputBankTest inputBank = body.inputBank;
            if (!inputBank) return;
            // Without a target the aim falls back to the facing direction.
            Vector3 dir = at ? at.transform.position - inputBank.aimOrigin : facing;
            if (dir.sqrMagnitude > 0.001f) inputBank.aimDirection = dir.normalized;
        }

        private void Press(Vector3 move) {
            InputBankTest inputBank = body.inputBank;
            if (!inputBank) return;
            inputBank.moveVector = move;
            // skill1 to skill4 carry primary, secondary, utility and special. Jump, sprint and
            // equipment are always pushed up.
            inputBank.skill1.PushState(primary);
            inputBank.skill2.PushState(secondary);
            inputBank.skill3.PushState(utility);
            inputBank.skill4.PushState(specialButton);
            inputBank.jump.PushState(false);
            inputBank.sprint.PushState(false);
            inputBank.activateEquipment.PushState(false);
        }
    }

    // Dead eyes, dead skin: the reanimated body wears a lasting material overlay, and its voice
    // is turned down.
    public class ReanimatedLook : MonoBehaviour {
        private const float voiceVolume = 0.5f;
        private Transform voice;

        private void LateUpdate() {
            if (!voice) {
                // The child named StormVoice is searched for each frame until found. After that
                // its volume is set every frame.
                voice = transform.Find("StormVoice");
                if (voice) Log.Info($"reanimated {name}: its voice at {voiceVolume:0.00}");
            }
            if (voice) QuietSound.SetVolume(voice.gameObject, voiceVolume);
        }

        private void Start() {
            CharacterBody cb = GetComponent<CharacterBody>();
            Transform model = cb && cb.modelLocator ? cb.modelLocator.modelTransform : null;
            CharacterModel cm = model ? model.GetComponent<CharacterModel>() : null;
            if (!cm || !KabutoAssets.edoMaterial) return;
            TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(gameObject);
            // The overlay lasts 999 s, keeps full alpha, and its component is kept when it ends.
            overlay.duration = 999f;
            overlay.animateShaderAlpha = false;
            overlay.destroyComponentOnEnd = false;
            overlay.originalMaterial = KabutoAssets.edoMaterial;
            overlay.AddToCharacterModel(cm);
        }
    }
}
