using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Forms {
    // The form's gauge on the body, kept on the server and mirrored into the gauge buff's count
    // (rounded up, so a count of 0 is a truly empty gauge), which clients and the HUD read.
    public class FormGauge : MonoBehaviour {
        public float value;

        CharacterBody body;

        public static FormGauge Of(CharacterBody body) {
            return body ? body.GetComponent<FormGauge>() : null;
        }

        // Fills the gauge, faster with the body's form mastery, up to its top. Server only.
        public static void Add(CharacterBody body, float amount) {
            if (!NetworkServer.active || amount <= 0f) return;
            FormGauge gauge = Of(body);
            FormDefinition definition = FormController.DefinitionOf(body);
            if (!gauge || definition == null) return;
            gauge.Set(Mathf.Min(definition.gaugeMax, gauge.value + amount * FormMastery.FillScale(body)));
        }

        internal void Set(float amount) {
            if (!body) body = GetComponent<CharacterBody>();
            FormDefinition definition = FormController.DefinitionOf(body);
            value = Mathf.Max(0f, amount);
            if (definition == null || !definition.gaugeBuff) return;
            int count = Mathf.CeilToInt(value);
            if (body.GetBuffCount(definition.gaugeBuff) != count) body.SetBuffCount(definition.gaugeBuff.buffIndex, count);
        }
    }
}
