using RoR2;
using RoR2.Skills;

namespace KabutoMod.Modules
{
    // A stepped skill whose combo is kept by the slot's own state machine: the pause that
    // restarts the cycle at step 0 (stepGraceDuration) only runs while that machine is back in
    // its main state, so a step that hands over to a longer follow-up state (the snake blows)
    // never loses the combo while it is still playing. The step lives in the slot's InstanceData,
    // handed to the state and advanced after each use as SteppedSkillDef does.
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        // Recharges as any skill does; the restart below takes the place of SteppedSkillDef's.
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && !machine.IsInMainState())
            {
                data.stepResetTimer = 0f;
                return;
            }
            data.stepResetTimer += deltaTime;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }
}
