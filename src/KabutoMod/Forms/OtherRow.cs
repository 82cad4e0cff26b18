/*
 * Gives the body an extra skill row called "Others" that holds a single skill, described by the
 * form's name, description and icon. Add returns that row, or null when the prefab or the form is
 * missing.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace KabutoMod.Forms {
    // A skill row of its own holding the form, with its name, description and icon.
    public static class OtherRow {
        public static GenericSkill Add(GameObject bodyPrefab, FormDefinition form) {
            if (!bodyPrefab || form == null) return null;
            var row = Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "Others", true);
            // Using the skill consumes no stock and starts Idle on the "Weapon" state machine.
            var skill = Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo {
                skillName = bodyPrefab.name + "OthersForm",
                skillNameToken = form.nameToken,
                skillDescriptionToken = form.descriptionToken,
                skillIcon = form.icon,
                activationState = new SerializableEntityStateType(typeof(Idle)),
                activationStateMachineName = "Weapon",
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 0,
                isCombatSkill = false,
                mustKeyPress = true
            });
            Modules.Skills.AddSkillsToFamily(row.skillFamily, new SkillDef[] { skill });
            return row;
        }
    }
}
