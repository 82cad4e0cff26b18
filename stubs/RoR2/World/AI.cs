// Stand-in for the game (RoR2): RoR2.CharacterAI — a plain BaseAI driven by its AISkillDrivers (the first that applies at its enemy's distance), and AIOwnership.
using System;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.CharacterAI
{
    /// <summary>
    /// The BaseAI in this stub reads only the distance range, skill slot, requireSkillReady,
    /// movement type, move scale, whether aim is None, and the press type. The LoS, on-ground and
    /// aim-target requirements, maxTimesSelected and moveTargetType are ignored here. The game's
    /// BaseAI honours them when it picks and runs a driver.
    /// </summary>
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType = TargetType.CurrentEnemy;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        public ButtonPressType buttonPressType = ButtonPressType.Hold;
    }

    /// <summary>Picks the nearest living enemy, then each fixed step uses the first driver that applies: moves toward the enemy and presses that driver's skill.</summary>
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            GameObject target;
            public HurtBox bestHurtBox;
            public CharacterBody characterBody { get; private set; }
            public HealthComponent healthComponent { get; private set; }

            public GameObject gameObject
            {
                get => target;
                set
                {
                    target = value;
                    characterBody = value ? value.GetComponent<CharacterBody>() : null;
                    healthComponent = value ? value.GetComponent<HealthComponent>() : null;
                    bestHurtBox = characterBody ? characterBody.mainHurtBox : null;
                }
            }

            public bool alive => healthComponent && healthComponent.alive;

            public Vector3 position => bestHurtBox ? bestHurtBox.transform.position : characterBody ? characterBody.corePosition : target ? target.transform.position : Vector3.zero;
        }

        public float aimVectorDampTime = 0.1f;
        public float aimVectorMaxSpeed = 360f;
        public float enemyAttentionDuration = 5f;
        public float enemyAttention;
        public AISkillDriver[] skillDrivers = new AISkillDriver[0];

        public readonly Target currentEnemy = new Target();
        public CharacterMaster master { get; private set; }
        public CharacterBody body { get; private set; }

        InputBankTest bodyInputBank;
        bool tapped;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
        }

        private void Start()
        {
            skillDrivers = GetComponents<AISkillDriver>();
        }

        private void FixedUpdate()
        {
            CharacterBody current = master ? master.GetBody() : null;
            if (current != body)
            {
                body = current;
                bodyInputBank = body ? body.GetComponent<InputBankTest>() : null;
            }
            if (!body || !bodyInputBank || !body.healthComponent || !body.healthComponent.alive) return;

            enemyAttention -= Time.fixedDeltaTime;
            if (!currentEnemy.alive || enemyAttention <= 0f) FindEnemy();

            Drive(currentEnemy.alive ? Choose() : null);
        }

        // The nearest living body of another team (Neutral fights nobody).
        void FindEnemy()
        {
            TeamIndex team = master.teamIndex;
            GameObject best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive) continue;
                TeamComponent otherTeam = other.GetComponent<TeamComponent>();
                TeamIndex otherIndex = otherTeam ? otherTeam.teamIndex : TeamIndex.None;
                if (otherIndex == team || otherIndex == TeamIndex.Neutral || otherIndex == TeamIndex.None) continue;
                float distance = (other.corePosition - body.corePosition).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = other.gameObject;
                }
            }
            if (best != currentEnemy.gameObject || !currentEnemy.alive) currentEnemy.gameObject = best;
            if (best) enemyAttention = enemyAttentionDuration;
        }

        AISkillDriver Choose()
        {
            float distance = Vector3.Distance(body.corePosition, currentEnemy.position);
            SkillLocator skills = body.GetComponent<SkillLocator>();
            foreach (AISkillDriver driver in skillDrivers)
            {
                if (!driver || !driver.enabled) continue;
                if (distance < driver.minDistance || distance > driver.maxDistance) continue;
                if (driver.skillSlot != SkillSlot.None)
                {
                    GenericSkill skill = skills ? skills.GetSkill(driver.skillSlot) : null;
                    if (!skill) continue;
                    if (driver.requireSkillReady && !skill.IsReady()) continue;
                }
                return driver;
            }
            return null;
        }

        void Drive(AISkillDriver driver)
        {
            Vector3 move = Vector3.zero;
            bool press = false;
            if (driver)
            {
                // Movement here is a straight line on the horizontal plane toward, away from or
                // around the enemy, with no path-finding. The game's AI instead steers along its
                // navigation node graph.
                Vector3 to = currentEnemy.position - body.corePosition;
                Vector3 flat = new Vector3(to.x, 0f, to.z);
                Vector3 toward = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.zero;
                switch (driver.movementType)
                {
                    case AISkillDriver.MovementType.ChaseMoveTarget: move = toward; break;
                    case AISkillDriver.MovementType.FleeMoveTarget: move = -toward; break;
                    case AISkillDriver.MovementType.StrafeMovetarget: move = Vector3.Cross(Vector3.up, toward); break;
                }
                move *= driver.moveInputScale;
                if (driver.aimType != AISkillDriver.AimType.None && to.sqrMagnitude > 0.0001f)
                {
                    bodyInputBank.aimDirection = Vector3.RotateTowards(bodyInputBank.aimDirection, to.normalized,
                        aimVectorMaxSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
                }
                press = driver.skillSlot != SkillSlot.None && driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain;
                if (press && driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous)
                {
                    tapped = !tapped;
                    press = tapped;
                }
            }
            bodyInputBank.moveVector = move;
            bodyInputBank.skill1.PushState(press && driver.skillSlot == SkillSlot.Primary);
            bodyInputBank.skill2.PushState(press && driver.skillSlot == SkillSlot.Secondary);
            bodyInputBank.skill3.PushState(press && driver.skillSlot == SkillSlot.Utility);
            bodyInputBank.skill4.PushState(press && driver.skillSlot == SkillSlot.Special);
            bodyInputBank.sprint.PushState(false);
            bodyInputBank.jump.PushState(false);
        }
    }

    public class AIOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }
}
