/*
 * Builds an AI master for the body, with one skill driver per skill slot and a chase driver as the
 * last fallback. Init makes a blank master from the body prefab and tunes its aiming, then adds
 * the drivers in order: special, utility, secondary, primary, chase. AddDriver gives each attack
 * driver the same base: chase and aim at the current enemy, hold the button, no cap on how often
 * it is picked. Init then switches the special, utility and secondary drivers to tapping.
 */
using KabutoMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto {
    public static class KabutoAI {
        // One driver per skill, in order of priority, and a chase when none of them applies.
        public static void Init(GameObject bodyPrefab, string masterName) {
            var master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            var baseAI = master.GetComponent<BaseAI>();
            // Short damping and a high turn cap let the aim follow a moving enemy quickly.
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;
            AddDriver(master, "Use Special Edo Tensei", SkillSlot.Special, 0, 35, true).buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // The utility driver is the only one that works without line of sight, and only within
            // 12 units.
            AddDriver(master, "Use Utility Guards", SkillSlot.Utility, 0, 12, false).buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            AddDriver(master, "Use Secondary Hidden Snakes", SkillSlot.Secondary, 0, 25, true).buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // Unlike the other drivers, the primary one does not wait for the skill to be ready,
            // so it is always picked within 35 units and in sight.
            AddDriver(master, "Use Primary Snakes", SkillSlot.Primary, 0, 35, true, false);
            AddChase(master);
        }

        static AISkillDriver AddDriver(GameObject master, string name, SkillSlot slot, float minDistance, float maxDistance, bool requireLineOfSight, bool requireSkillReady = true) {
            var driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = requireSkillReady;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = requireLineOfSight;
            driver.selectionRequiresOnGround = false;
            driver.selectionRequiresAimTarget = false;
            // A value of -1 puts no cap on how often this driver is picked.
            driver.maxTimesSelected = -1;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.activationRequiresTargetLoS = requireLineOfSight;
            driver.activationRequiresAimTargetLoS = false;
            // Every slot except the primary waits until the aim is on target before pressing.
            driver.activationRequiresAimConfirmation = slot != SkillSlot.Primary;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.moveInputScale = 1f;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            return driver;
        }

        // Runs whenever no attack driver applies.
        static void AddChase(GameObject master) {
            var driver = master.AddComponent<AISkillDriver>();
            driver.customName = "Chase";
            driver.skillSlot = SkillSlot.None;
            driver.requireSkillReady = false;
            driver.minDistance = 0;
            // An infinite range means the distance test always passes, so this driver can run
            // whatever the range.
            driver.maxDistance = float.PositiveInfinity;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.activationRequiresTargetLoS = false;
            driver.activationRequiresAimTargetLoS = false;
            driver.activationRequiresAimConfirmation = false;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.moveInputScale = 1f;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
