/*
 * Sets up a body's skills: old slots are cleared, each new slot is a GenericSkill holding a fresh,
 * empty SkillFamily registered with Content, skill defs are built from a SkillDefInfo and
 * registered, and the Add…Skills calls append defs to a slot's family as variants. Order matters:
 * the Add…Skills helpers reach the family through the SkillLocator, so the slot must first be made
 * with the SkillSlot overload, which fills the locator field. SkillDefInfo carries a def's
 * settings with defaults for a single-charge skill.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace KabutoMod.Modules
{
    // Skill slots with their families, and the skill defs that fill them.
    public static class Skills
    {
        // Removes every skill slot and empties the locator.
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // DestroyImmediate with true is needed to remove components from a prefab asset; a
            // plain Destroy would not do it.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill, true);
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // A body without a locator just loses its slots.
            if (!locator) return;
            // The fields would otherwise still point at the removed components.
            locator.primary = null;
            locator.secondary = null;
            locator.utility = null;
            locator.special = null;
        }

        // A new slot with an empty family, put in the locator's place for that slot.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot)
        {
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // The family is named after the slot's enum name, e.g. a body QuaneniaKabutoBody with
            // Primary gets QuaneniaKabutoBodyPrimaryFamily.
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), false);
            // Slot values other than the four get a slot the locator does not point to.
            switch (skillSlot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        // A new slot with an empty family named after it; hidden slots stay off the character
        // select screen.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, bool hidden = false)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = bodyPrefab.name + familyName + "Family";
            // Starts with no variants; until AddSkillsToFamily appends some, the slot has no skill
            // to pick.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;
            // Registered so the family reaches the content pack.
            Content.AddSkillFamily(family);
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        // A registered skill def of type T filled from the info.
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // name and skillName both come from skillName, so the def's asset name matches its
            // skill name.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            // Registered here, so every def made through this method ends up in the content pack.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            // Reads the family through locator.primary, so the primary slot must exist first or
            // this throws NullReferenceException; the same holds for the three methods below.
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        // Each def becomes a variant of the family; the first one is the slot's default.
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // Appends rather than replaces, so repeated calls keep earlier variants in front, e.g.
            // [A] given B and C becomes [A, B, C] and A stays the default.
            skillFamily.variants = skillFamily.variants
                .Concat(skillDefs.Select(def => new SkillFamily.Variant { skillDef = def }))
                .ToArray();
        }
    }

    // What a skill def is made from. The plain constructor gives one charge recharged
    // after no cooldown, usable by holding the key, and cancelling sprint.
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// Any lets the skill's state be interrupted by any other state.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;

        /// <summary>
        /// Leaves every field at its initialiser; set the rest by name after construction.
        /// </summary>
        public SkillDefInfo() { }

        // An agile skill can be used while sprinting without stopping the sprint.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // agile true leaves cancelSprintingOnActivation false; canceledFromSprinting keeps its
            // default of false either way.
            cancelSprintingOnActivation = !agile;
        }
    }
}
