// Stand-in for the game (RoR2): RoR2.UI — the HUD (its Awake through On.RoR2.UI.HUD.Awake) with its skill icons and their parts, tooltips and key binding labels.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    /// <summary>The local player's HUD: it shows the body the camera rig looks at, with one icon per skill.</summary>
    public class HUD : MonoBehaviour
    {
        // Left to right on screen the icons show primary, secondary, utility, special; in this array the utility is the fourth.
        static readonly SkillSlot[] iconSlots = { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Special, SkillSlot.Utility };
        static readonly int[] iconColumns = { 0, 1, 3, 2 };
        static readonly string[] iconActions = { "PrimarySkill", "SecondarySkill", "SpecialSkill", "UtilitySkill" };

        public GameObject mainContainer;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public CameraRigController cameraRigController;

        public GameObject targetBodyObject { get; private set; }

        private void Awake()
        {
            global::On.RoR2.UI.HUD.CallAwake(this, self => self.BuildOnAwake());
        }

        // The original Awake: the HUD's container and its four skill icons.
        void BuildOnAwake()
        {
            // The game gets this hierarchy from a HUD prefab. Here it is built in code, with fixed
            // sizes and positions and only the parts this stub needs.
            if (mainContainer) return;
            mainContainer = Panel("MainContainer", transform, Vector2.zero, new Vector2(1920f, 1080f));
            GameObject cluster = Panel("BottomRightCluster", mainContainer.transform, new Vector2(560f, -420f), new Vector2(600f, 160f));
            GameObject row = Panel("SkillIconContainer", cluster.transform, Vector2.zero, new Vector2(400f, 100f));
            skillIcons = new SkillIcon[iconSlots.Length];
            for (int i = 0; i < iconSlots.Length; i++) skillIcons[i] = Icon(row.transform, i);
        }

        static GameObject Panel(string name, Transform parent, Vector2 position, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return go;
        }

        static SkillIcon Icon(Transform row, int i)
        {
            GameObject root = Panel("Skill" + (iconColumns[i] + 1) + "Root", row, new Vector2(-150f + 100f * iconColumns[i], 0f), new Vector2(80f, 80f));
            Panel("IsReadyPanel", root.transform, Vector2.zero, new Vector2(88f, 88f)).AddComponent<Image>();
            Image icon = Panel("IconImage", root.transform, Vector2.zero, new Vector2(80f, 80f)).AddComponent<Image>();
            RawImage remap = Panel("CooldownRemapPanel", root.transform, Vector2.zero, new Vector2(80f, 80f)).AddComponent<RawImage>();
            TextMeshProUGUI cooldown = Panel("CooldownText", root.transform, Vector2.zero, new Vector2(80f, 40f)).AddComponent<TextMeshProUGUI>();
            TextMeshProUGUI stock = Panel("StockText", root.transform, new Vector2(30f, -30f), new Vector2(30f, 20f)).AddComponent<TextMeshProUGUI>();
            GameObject flash = Panel("FlashPanel", root.transform, Vector2.zero, new Vector2(80f, 80f));
            flash.AddComponent<Image>();
            flash.AddComponent<AnimateUIAlpha>();
            flash.SetActive(false);
            GameObject key = Panel("ButtonText", root.transform, new Vector2(0f, -50f), new Vector2(80f, 20f));
            key.AddComponent<TextMeshProUGUI>();
            key.AddComponent<InputBindingDisplayController>().actionName = iconActions[i];
            SkillIcon skillIcon = root.AddComponent<SkillIcon>();
            skillIcon.targetSkillSlot = iconSlots[i];
            skillIcon.iconImage = icon;
            skillIcon.cooldownRemapPanel = remap;
            skillIcon.cooldownText = cooldown;
            skillIcon.stockText = stock;
            skillIcon.isReadyPanelObject = root.transform.Find("IsReadyPanel").gameObject;
            skillIcon.flashPanelObject = flash;
            skillIcon.tooltipProvider = root.AddComponent<TooltipProvider>();
            return skillIcon;
        }

        private void Update()
        {
            targetBodyObject = cameraRigController ? cameraRigController.target : null;
            if (mainContainer) mainContainer.SetActive(!cameraRigController || cameraRigController.isHudAllowed);
            SkillLocator skills = targetBodyObject ? targetBodyObject.GetComponent<SkillLocator>() : null;
            foreach (SkillIcon icon in skillIcons)
            {
                if (!icon) continue;
                icon.targetSkill = skills ? skills.GetSkill(icon.targetSkillSlot) : null;
            }
        }
    }

    /// <summary>One skill's icon: picture, cooldown sweep and seconds, stock count, a ready frame and a flash when it becomes ready.</summary>
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public SkillSlot targetSkillSlot;
        public Image iconImage;
        public RawImage cooldownRemapPanel;
        public TextMeshProUGUI cooldownText;
        public TextMeshProUGUI stockText;
        public GameObject isReadyPanelObject;
        public GameObject flashPanelObject;
        public TooltipProvider tooltipProvider;

        bool wasReady;

        private void Update()
        {
            if (!targetSkill)
            {
                if (iconImage) iconImage.enabled = false;
                if (cooldownText) cooldownText.text = "";
                if (stockText) stockText.gameObject.SetActive(false);
                if (isReadyPanelObject) isReadyPanelObject.SetActive(false);
                if (cooldownRemapPanel) cooldownRemapPanel.enabled = false;
                wasReady = false;
                return;
            }
            SkillDef def = targetSkill.skillDef;
            if (tooltipProvider && def)
            {
                tooltipProvider.titleToken = def.skillNameToken;
                tooltipProvider.bodyToken = def.skillDescriptionToken;
            }
            if (iconImage)
            {
                iconImage.enabled = true;
                iconImage.sprite = def ? def.icon : null;
                iconImage.color = Color.white;
            }
            bool hasStock = targetSkill.stock > 0;
            bool ready = targetSkill.IsReady();
            float interval = targetSkill.finalRechargeInterval;
            float remaining = targetSkill.cooldownRemaining;
            if (cooldownText) cooldownText.text = !hasStock && remaining > 0f ? Mathf.CeilToInt(remaining).ToString() : "";
            if (cooldownRemapPanel)
            {
                cooldownRemapPanel.enabled = !hasStock;
                cooldownRemapPanel.color = new Color(1f, 1f, 1f, interval > 0f ? Mathf.Clamp01(remaining / interval) : 0f);
            }
            if (stockText)
            {
                stockText.gameObject.SetActive(targetSkill.maxStock > 1);
                stockText.text = targetSkill.stock.ToString();
            }
            if (isReadyPanelObject) isReadyPanelObject.SetActive(ready);
            if (ready && !wasReady && flashPanelObject) flashPanelObject.SetActive(true);
            wasReady = ready;
        }
    }

    /// <summary>Fades a flash out and switches it off when done.</summary>
    public class AnimateUIAlpha : MonoBehaviour
    {
        public float timeMax = 0.3f;
        public bool disableGameObjectOnEnd = true;
        float time;

        private void OnEnable()
        {
            time = 0f;
        }

        private void Update()
        {
            time += Time.unscaledDeltaTime;
            Graphic graphic = GetComponent<Graphic>();
            if (graphic)
            {
                Color c = graphic.color;
                c.a = 1f - Mathf.Clamp01(time / timeMax);
                graphic.color = c;
            }
            if (time >= timeMax && disableGameObjectOnEnd) gameObject.SetActive(false);
        }
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken = "";
        public string bodyToken = "";
        public Color titleColor = Color.clear;
        public string overrideBodyText = "";
    }

    /// <summary>Writes the key bound to its action into the label on the same object.</summary>
    public class InputBindingDisplayController : MonoBehaviour
    {
        /// <summary>
        /// These labels come from a fixed table. In the game, the label shows the key the player
        /// currently has bound to the action, so rebinding changes it there but never here.
        /// </summary>
        static readonly Dictionary<string, string> keys = new Dictionary<string, string>
        {
            { "PrimarySkill", "M1" }, { "SecondarySkill", "M2" }, { "UtilitySkill", "Shift" }, { "SpecialSkill", "R" },
            { "Jump", "Space" }, { "Sprint", "Ctrl" }
        };

        public string actionName;

        private void Update()
        {
            TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
            if (label && actionName != null && keys.TryGetValue(actionName, out string key) && label.text != key) label.text = key;
        }
    }
}

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);
        public static event hook_Awake Awake;

        internal static void CallAwake(global::RoR2.UI.HUD self, orig_Awake original)
        {
            global::On.RoR2.HookChain.Build(Awake, original, (h, next) => s => ((hook_Awake)h)(next, s))(self);
        }
    }
}
