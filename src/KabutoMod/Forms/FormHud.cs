using R2API;
using RoR2;
using RoR2.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KabutoMod.Forms {
    // Adds the form's key to the ability HUD as an extra slot placed above the utility icon,
    // and fills its cooldown picture with the form gauge.
    //
    // The slot is cosmetic. Whether pressing the key does anything belongs to the FormController
    // in the body; the slot only shows the gauge and glows when it is high enough.
    //
    // The slot is a copy of the game's own utility SkillIcon, with the SkillIcon component itself
    // removed so that it no longer follows the utility skill.
    public class FormHud : MonoBehaviour {
        /// <summary>
        /// The slot's picture bottom is placed this far above the highest icon's top. With a
        /// highest top at 200 and icons 80 tall, it sits at 200 + 80 * 0.75 = 260 in panel space.
        /// </summary>
        const float slotGap = 0.75f; // gap to the nearest icon, as a fraction of an icon's height
        const float glowMargin = 0.12f; // the halo's overhang, as a fraction of the picture's height

        static readonly Color unusableColor = new Color(0.45f, 0.45f, 0.45f);

        
        public static void Init()
		{
            // The component is added after the game's own Awake has run, and every HUD gets its
            // own.
            On.RoR2.UI.HUD.Awake += HUD_Awake;
        }
		
		private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, RoR2.UI.HUD self)
		{
            orig.Invoke(self);
            self.gameObject.AddComponent<FormHud>().hud = self;
        }
		
        HUD hud;
        Transform panel; // the container of all the icons, the slot is placed relative to it

        // --- the slot ----------------------------------------------------------------
        bool built;
        GameObject lastTarget;
        CharacterBody targetBody;
        FormDefinition definition;
        RectTransform root;
        SkillIcon source;   // the utility icon, copied
        Image picture;      // the copied icon's, showing the form's icon
        RawImage sweep;     // the copied icon's dark overlay, faded by the gauge
        TextMeshProUGUI cooldownText;
        TextMeshProUGUI keyText;
        GameObject readyPanel, flashPanel;
        TooltipProvider tooltip;
        Image glow;
		/// <summary>
		/// The buffer is reused by PictureBounds, so no array is made each frame.
		/// </summary>
		private readonly Vector3[] corners = new Vector3[4];
        bool wasUsable, primed;

        // The last key label written, so the text is only set when it changes.
        string key;

        void Update() {
            // A destroyed HUD or target reads as null here, so losing the target also counts as a
            // change.
            var target = hud && hud.targetBodyObject ? hud.targetBodyObject : null;
            if (target != lastTarget) {
                lastTarget = target;
                targetBody = target ? target.GetComponent<CharacterBody>() : null;
                definition = FormController.DefinitionOf(targetBody);
                // A built slot's tooltip is set again, as the new target's form may be another.
                if (tooltip && definition != null) {
                    tooltip.titleToken = definition.nameToken;
                    tooltip.bodyToken = definition.descriptionToken;
                    tooltip.titleColor = definition.color;
                }
                // This is cleared on every target change so that a body whose gauge is already
                // usable does not flash on its first frame.
                primed = false;
            }

            if (definition == null) {
                if (root) root.gameObject.SetActive(false);
                return;
            }

            // Build keeps returning false until the HUD's icons exist, so this is retried every
            // frame until it succeeds.
            if (!built && !Build()) return;
            root.gameObject.SetActive(true);
            // With no active icon there is nothing to measure. The slot keeps its last position
            // and the gauge is not drawn this frame.
            if (!Place()) return;

            int gauge = targetBody.GetBuffCount(definition.gaugeBuff);
            float fill = Mathf.Clamp01(gauge / definition.gaugeMax);
            bool transformed = targetBody.HasBuff(definition.formBuff);
            // The slot only lights up while not transformed and once the gauge reaches the
            // threshold.
            bool usable = !transformed && gauge >= definition.enterThreshold;
            bool charged = gauge >= definition.gaugeMax;
            // Unscaled time keeps the pulse going while the game is paused or slowed.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 8f); // ~1.3 Hz

            // The first frame for a target takes the current state as the previous one.
            if (!primed) { primed = true; wasUsable = usable; }
            // The flash and sound fire only on the frame the slot becomes usable, never while it
            // stays usable.
            if (usable && !wasUsable) {
                if (flashPanel) flashPanel.SetActive(true); // the game's, every ability uses it
                Util.PlaySound("Play_UI_cooldownRefresh", RoR2Application.instance.gameObject);
            }
            wasUsable = usable;

            // The key label falls back to "X" when the definition has no key.
            SetKey(Modules.Config.KeyLabel(definition.key != null ? definition.key.Value.ToString() : "X", true) + FormMastery.HudSuffix(targetBody));
            if (tooltip) tooltip.overrideBodyText = FormMastery.Tooltip(targetBody, definition);

            picture.enabled = true;
            picture.sprite = definition.icon;
            // The icon is greyed only while neither transformed nor usable.
            picture.color = transformed || usable ? Color.white : unusableColor;

            if (readyPanel) readyPanel.SetActive(usable);
            if (sweep) {
                sweep.enabled = fill < 1f;
                // Alpha follows the fill, so a gauge of 30 out of 100 draws the overlay at 0.3.
                // The overlay is switched off when the gauge is full.
                sweep.color = new Color(1f, 1f, 1f, fill);
            }
            // This shows the gauge in percent, so a fill of 0.456 shows "46". It stays blank when
            // fully charged and not transformed.
            if (cooldownText) cooldownText.text = charged && !transformed ? "" : Mathf.RoundToInt(100f * fill).ToString();
            if (glow) {
                var color = definition.color;
                // The glow is a steady 0.6 while transformed and pulses between 0.3 and 0.85 while
                // fully charged.
                color.a = transformed ? 0.6f : charged ? Mathf.Lerp(0.3f, 0.85f, pulse) : 0f;
                glow.color = color;
                // Turned off while fully clear, so it is not drawn for nothing.
                glow.enabled = color.a > 0f;
            }
        }

        void SetKey(string text) {
            if (keyText && text != key) { key = text; keyText.text = text; }
        }

        // Copies the utility icon, the fourth in hud.skillIcons.
        bool Build() {
            // Index 3 is the utility icon, so fewer than four icons means there is nothing to
            // copy.
            var icons = hud && hud.skillIcons != null && hud.skillIcons.Length >= 4 ? hud.skillIcons : null;
            if (icons == null || !icons[0] || !icons[3]) return false;
            panel = IconsPanel(icons);
            if (!panel) return false;
            source = icons[3];

            // The copy is parented beside the original, so it shares the same canvas and scale.
            var go = Instantiate(source.gameObject, source.transform.parent, false);
            go.name = "FormSlot";

            // The copy ignores the row's layout, so Place can put it where it wants.
            var layout = go.GetComponent<LayoutElement>();
            if (!layout) layout = go.AddComponent<LayoutElement>();
            layout.ignoreLayout = true;

            // The copied SkillIcon would keep updating the slot from the utility skill, so take
            // what it points at and remove it.
            var copy = go.GetComponent<SkillIcon>();
            // Without a SkillIcon there are no parts to take, so the copy is thrown away and the
            // build is retried.
            if (!copy) { Destroy(go); return false; }
            root = (RectTransform)go.transform;
            picture = copy.iconImage;
            sweep = copy.cooldownRemapPanel;
            cooldownText = copy.cooldownText;
            readyPanel = copy.isReadyPanelObject;
            flashPanel = copy.flashPanelObject;
            tooltip = copy.tooltipProvider ? copy.tooltipProvider : go.GetComponentInChildren<TooltipProvider>(true);
            // The form has no stock, so the copied stock count is hidden.
            if (copy.stockText) copy.stockText.gameObject.SetActive(false);
            // Destroy only takes effect at the end of the frame. Clearing the target stops the
            // component from touching the slot before then.
            copy.targetSkill = null;
            Destroy(copy);

            // The binding displays would show the utility key; keep their text for the form's key instead.
            foreach (var display in go.GetComponentsInChildren<InputBindingDisplayController>(true)) {
                // Only the first display's text is kept for the key. All displays are removed so
                // none of them rewrites it.
                if (!keyText) keyText = display.GetComponent<TextMeshProUGUI>();
                Destroy(display);
            }

            // Update writes to the picture without checking it.
            if (!picture) return false;

            // Hovering the slot reads the form's name and description.
            if (tooltip) {
                // The tokens are set here and on each target change. The body text is overridden
                // every frame in Update.
                tooltip.titleToken = definition.nameToken;
                tooltip.bodyToken = definition.descriptionToken;
                tooltip.titleColor = definition.color;
            }

            glow = Glow(picture);
            built = true;
            return true;
        }

        // A halo behind the slot's picture, larger than it on every side.
        static Image Glow(Image picture) {
            var slot = picture.rectTransform;
            var go = new GameObject("FormGlow", typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(slot.parent, false);
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            // Taking the picture's index pushes the picture one place later, so it is drawn over
            // the halo.
            rect.SetSiblingIndex(slot.GetSiblingIndex()); // behind the picture

            // A picture 100 tall gives 12, so the halo reaches 12 further on every side.
            float grow = slot.rect.height * glowMargin;
            rect.anchorMin = slot.anchorMin;
            rect.anchorMax = slot.anchorMax;
            rect.pivot = slot.pivot;
            rect.anchoredPosition = slot.anchoredPosition;
            rect.sizeDelta = slot.sizeDelta + new Vector2(grow, grow) * 2f;
            rect.localRotation = slot.localRotation;
            rect.localScale = slot.localScale;

            // Color and enabled are set per frame.
            var image = go.AddComponent<Image>();
            // The halo does not take pointer events.
            image.raycastTarget = false;
            image.enabled = false;
            return image;
        }

        // The nearest ancestor that holds all the icons.
        static Transform IconsPanel(SkillIcon[] icons) {
            // The search climbs from the first icon's parent until every icon is under it. Missing
            // icons are ignored, and the result is null if no ancestor holds them all.
            var found = icons[0].transform.parent;
            while (found && !Array.TrueForAll(icons, icon => !icon || icon.transform.IsChildOf(found))) found = found.parent;
            return found;
        }

        // Puts the slot above the highest active icon, in line with the utility icon.
        bool Place() {
            float highestTop = float.MinValue, iconHeight = 0f;
            foreach (var icon in hud.skillIcons) {
                if (!icon || !icon.gameObject.activeInHierarchy) continue;
                PictureBounds(icon, panel, out var bl, out var tr);
                highestTop = Mathf.Max(highestTop, tr.y);
                iconHeight = Mathf.Max(iconHeight, tr.y - bl.y);
            }
            // Nothing was measured, either because no icon is active or because every icon has
            // zero height.
            if (iconHeight <= 0f) return false;

            float topY = highestTop + iconHeight * slotGap;

            var rect = source.transform;
            var parent = rect.parent;
            PictureBounds(source, panel, out var from, out _);
            root.localRotation = rect.localRotation;
            root.localScale = rect.localScale;
            // Only the height changes, and it is worked out in panel space. The slot therefore
            // stays in line with the utility icon even when the panel and the icons' parent differ
            // in scale or rotation.
            root.localPosition = rect.localPosition
                + (parent.InverseTransformPoint(panel.TransformPoint(new Vector3(from.x, topY, from.z)))
                   - parent.InverseTransformPoint(panel.TransformPoint(from)));
            return true;
        }

        // The icon picture's corners, in the given parent's space.
        void PictureBounds(SkillIcon icon, Transform parent, out Vector3 bottomLeft, out Vector3 topRight) {
            ((icon.iconImage ? icon.iconImage.rectTransform : (RectTransform)icon.transform)).GetWorldCorners(corners);
            // GetWorldCorners starts at the bottom left and goes clockwise, so 0 is the bottom
            // left and 2 is the top right.
            bottomLeft = parent.InverseTransformPoint(corners[0]);
            topRight = parent.InverseTransformPoint(corners[2]);
        }
    }
}
