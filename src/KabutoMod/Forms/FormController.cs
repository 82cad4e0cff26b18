using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Forms {
    // The form on the body. The local player's key enters the form once the gauge holds
    // enterThreshold and leaves it while transformed; while transformed the gauge drains, and an
    // empty gauge ends the form. Entering and leaving go through the definition's own states on
    // the "Body" machine, which call ShowNow on every peer and ServerEnter/ServerExit on the
    // server.
    public class FormController : MonoBehaviour {
        static readonly List<FormDefinition> definitions = new List<FormDefinition>();

        CharacterBody body;
        FormDefinition definition;
        bool shown;
        bool leaving;   // the exit state was asked for; cleared once the form buff is gone

        public static void Register(FormDefinition definition) {
            if (definition != null && !definitions.Contains(definition)) definitions.Add(definition);
        }

        // The form of this body's kind, or null for a body without one.
        public static FormDefinition DefinitionOf(CharacterBody body) {
            if (!body || body.bodyIndex == BodyIndex.None) return null;
            foreach (FormDefinition definition in definitions)
                if (body.bodyIndex == BodyCatalog.FindBodyIndex(definition.bodyName)) return definition;
            return null;
        }

        // Whether the body is showing its form right now.
        public static bool Shown(CharacterBody body) {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            return controller && controller.shown;
        }

        // Shows the form (or the normal look): the form's renderers on and the normal ones off
        // (or the other way round), the animator parameter set, then the definition's onVisuals.
        public static void ShowNow(GameObject gameObject, bool on) {
            FormController controller = gameObject ? gameObject.GetComponent<FormController>() : null;
            if (!controller || controller.Definition == null) return;
            controller.shown = on;
            Transform model = controller.Look(on);
            controller.definition.onVisuals?.Invoke(controller.body, model, on);
        }

        // Puts the body in the form: its buff, and its four skills over the body's own.
        public static void ServerEnter(CharacterBody body) {
            FormDefinition definition = DefinitionOf(body);
            if (!NetworkServer.active || definition == null || body.HasBuff(definition.formBuff)) return;
            body.AddBuff(definition.formBuff);
            SkillLocator skills = body.skillLocator;
            if (!skills) return;
            Override(skills.primary, definition.primary, definition, true);
            Override(skills.secondary, definition.secondary, definition, true);
            Override(skills.utility, definition.utility, definition, true);
            Override(skills.special, definition.special, definition, true);
        }

        // Takes the body out of the form. onServerExit sees the gauge as it was left (only a
        // drained gauge reads empty), then onServerLeftover gets what was left and the gauge
        // empties.
        public static void ServerExit(CharacterBody body) {
            FormDefinition definition = DefinitionOf(body);
            if (!NetworkServer.active || definition == null || !body.HasBuff(definition.formBuff)) return;
            FormGauge gauge = FormGauge.Of(body);
            float left = gauge ? gauge.value : 0f;

            definition.onServerExit?.Invoke(body);
            definition.onServerLeftover?.Invoke(body, definition.gaugeMax > 0f ? left / definition.gaugeMax : 0f);
            if (gauge) gauge.Set(0f);

            body.RemoveBuff(definition.formBuff);
            SkillLocator skills = body.skillLocator;
            if (!skills) return;
            Override(skills.primary, definition.primary, definition, false);
            Override(skills.secondary, definition.secondary, definition, false);
            Override(skills.utility, definition.utility, definition, false);
            Override(skills.special, definition.special, definition, false);
        }

        static void Override(GenericSkill slot, RoR2.Skills.SkillDef skill, FormDefinition source, bool on) {
            if (!slot || !skill) return;
            if (on) slot.SetSkillOverride(source, skill, GenericSkill.SkillOverridePriority.Upgrade);
            else slot.UnsetSkillOverride(source, skill, GenericSkill.SkillOverridePriority.Upgrade);
        }

        // Looked up once the body has its index.
        FormDefinition Definition {
            get {
                if (definition == null) definition = DefinitionOf(body);
                return definition;
            }
        }

        void Awake() {
            body = GetComponent<CharacterBody>();
            if (!GetComponent<FormGauge>()) gameObject.AddComponent<FormGauge>();
        }

        void Start() {
            // The body starts in its normal look; nothing is announced.
            if (Definition != null) Look(false);
        }

        void Update() {
            if (Definition == null || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;
            if (definition.key == null || !definition.key.Value.IsDown()) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;

            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine) return;
            if (Transformed) {
                Leave(machine, InterruptPriority.Skill);
            } else if (Held >= definition.enterThreshold && definition.enterState != null) {
                machine.SetInterruptState(definition.enterState(), InterruptPriority.Skill);
            }
        }

        void FixedUpdate() {
            if (Definition == null) return;
            bool transformed = Transformed;
            if (!transformed) leaving = false;

            FormGauge gauge = FormGauge.Of(body);
            if (transformed && NetworkServer.active && gauge && gauge.value > 0f)
                gauge.Set(gauge.value - definition.drainPerSecond * Time.fixedDeltaTime);

            // An empty gauge ends the form, whatever the body is doing (unless it is dying).
            if (transformed && !leaving && body.hasEffectiveAuthority && Held <= 0f
                && body.healthComponent && body.healthComponent.alive) {
                EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (machine) Leave(machine, InterruptPriority.Death);
            }
        }

        bool Transformed => definition.formBuff && body.HasBuff(definition.formBuff);

        // The gauge as this peer knows it: the server's own value, else the mirrored count.
        float Held {
            get {
                FormGauge gauge = FormGauge.Of(body);
                if (NetworkServer.active && gauge) return gauge.value;
                return definition.gaugeBuff ? body.GetBuffCount(definition.gaugeBuff) : 0f;
            }
        }

        // The form's own states end with it; then the "Body" machine runs the exit state.
        void Leave(EntityStateMachine bodyMachine, InterruptPriority priority) {
            if (definition.exitState == null) return;
            EntityState exit = definition.exitState();
            if (!bodyMachine.SetInterruptState(exit, priority)) return;
            leaving = true;
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
                if (machine != bodyMachine && machine.state is IFormState) machine.SetNextStateToMain();
        }

        // Shows one look or the other through the model's child locator; gives the model.
        Transform Look(bool on) {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) return null;
            ChildLocator children = model.GetComponent<ChildLocator>();
            SetActive(children, definition.formRenderers, on);
            SetActive(children, definition.normalRenderers, !on);
            Animator animator = model.GetComponent<Animator>();
            if (animator && !string.IsNullOrEmpty(definition.animatorParameter))
                animator.SetFloat(definition.animatorParameter, on ? 1f : 0f);
            return model;
        }

        static void SetActive(ChildLocator children, string[] names, bool active) {
            if (!children || names == null) return;
            foreach (string name in names) {
                Transform child = children.FindChild(name);
                if (child) child.gameObject.SetActive(active);
            }
        }
    }
}
