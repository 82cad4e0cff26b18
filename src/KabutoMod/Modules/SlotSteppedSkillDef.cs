using System.Runtime.CompilerServices;
using EntityStates;
using RoR2;
using RoR2.Skills;

namespace KabutoMod.Modules
{
    // A stepped skill whose combo is kept by the slot's own state machine: the pause that
    // restarts the cycle at step 0 (stepGraceDuration) only runs while that machine is back in
    // its main state, so a step that hands over to a longer follow-up state (the snake blows)
    // never loses the combo while it is still playing.
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        class Combo
        {
            public int step;
            public float idle;
        }

        readonly ConditionalWeakTable<GenericSkill, Combo> combos = new ConditionalWeakTable<GenericSkill, Combo>();

        int StepOf(GenericSkill skillSlot) => combos.GetOrCreateValue(skillSlot).step;

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(StepOf(skillSlot));
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            Combo combo = combos.GetOrCreateValue(skillSlot);
            combo.step = (combo.step + 1) % System.Math.Max(1, stepCount);
            combo.idle = 0f;
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            Combo combo = combos.GetOrCreateValue(skillSlot);
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && !machine.IsInMainState())
            {
                combo.idle = 0f;
                return;
            }
            combo.idle += deltaTime;
            if (combo.idle > stepGraceDuration) combo.step = 0;
        }
    }
}
