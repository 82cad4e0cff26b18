using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace KabutoMod.Forms {
    // A character's second form: its buffs, gauge, key, skills, looks and what happens on the
    // server when it ends. Registered with FormController.Register.
    public class FormDefinition {
        public string bodyName;            // the body that has this form
        public BuffDef formBuff;           // worn while transformed
        public BuffDef gaugeBuff;          // its count mirrors the gauge, for clients and the HUD

        public float gaugeMax;
        public float enterThreshold;       // the gauge needed to enter
        public float drainPerSecond;       // the gauge spent each second while transformed
        public float power = 1f;           // damage multiplier while transformed

        public ConfigEntry<KeyboardShortcut> key;
        public SkillDef primary, secondary, utility, special;

        public string[] formRenderers;     // child names shown in the form
        public string[] normalRenderers;   // child names shown out of it
        public string animatorParameter;   // set to 1 in the form, 0 out of it

        public string nameToken, descriptionToken;
        public Sprite icon;
        public Color color = Color.white;

        public Func<EntityState> enterState;   // put on the "Body" machine to enter
        public Func<EntityState> exitState;    // put on the "Body" machine to leave

        public Action<CharacterBody> onServerExit;               // the gauge still holds what is left
        public Action<CharacterBody, float> onServerLeftover;    // what was left, as a share of gaugeMax
        public Action<CharacterBody, Transform, bool> onVisuals; // body, model, shown

        // The form's damage multiplier on this body: its power while transformed, else 1.
        public float PowerOf(CharacterBody body) {
            return body && formBuff && body.HasBuff(formBuff) ? power : 1f;
        }
    }

    // Marks the form's own states: when the form ends, any machine still running one of them
    // goes back to its main state.
    public interface IFormState {
    }
}
