using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    // Keeps the throw pose in hand: a bone the animator has stopped writing
    // goes back to the pose it last gave it, the chest keeps only part of
    // the throw's turn and lean, and the waist's turn is held to a limit,
    // the neck taking up what the waist lost. A throw that outlasts its
    // interval is faded out.

    public class ThrowPose : MonoBehaviour
    {
        private const float keepTurn = 0.15f;
        private const float keepLean = 0.4f;
        private const float maxWaistTurn = 35f;
        private const float maxNeckTurn = 30f;

        private Animator animator;
        private Transform chest;
        private Transform neck;
        private Transform spineBone;

        // What was last written to each bone, and the animator's own pose.
        private Quaternion written;
        private Quaternion rest;
        private Quaternion neckWritten;
        private Quaternion neckRest;
        private bool hasWritten;
        private bool neckHasWritten;

        private Quaternion spineAtRest = Quaternion.identity;
        private Quaternion chestAtRest;
        private Vector3 waistAxis;
        private float waistTurn;

        private int gesture = -1;
        private int fullBody = -1;
        private int wall = -1;
        /// <summary>
        /// The component starts as if long past a throw, so a throw state playing before any Throw
        /// call is faded out.
        /// </summary>
        private float age = 99f;
        private float interval = 0.33f;

        public static ThrowPose Of(Transform model)
            => model ? model.GetComponent<ThrowPose>() : null;

        private void Awake()
        {
            animator = GetComponent<Animator>();

            chest = Find("2kbx00t0 spine1");
            neck = Find("2kbx00t0 neck");
            spineBone = Find("2kbx00t0 spine");

            if (spineBone)
            {
                // This is the spine's rotation relative to the model root at Awake, used as the
                // upright reference.
                spineAtRest = Quaternion.Inverse(transform.rotation) * spineBone.rotation;
            }
            if (spineBone && chest && neck)
            {
                chestAtRest = chest.localRotation;
                // It stays zero unless all three bones exist, and LimitWaist then does nothing.
                waistAxis = spineBone.InverseTransformDirection(neck.position - chest.position).normalized;
            }
        }

        private void Start()
        {
            if (animator)
            {
                // A missing layer gives -1, which ThrowWeight and Busy treat as absent.
                gesture = animator.GetLayerIndex("Gesture, Override");
                fullBody = animator.GetLayerIndex("FullBody, Override");
                wall = animator.GetLayerIndex("Wall, Override");
            }
        }

        private Transform Find(string name)
        {
            foreach (Transform bone in GetComponentsInChildren<Transform>(true))
            {
                if (bone.name == name)
                {
                    return bone;
                }
            }
            return null;
        }

        public void Throw(float duration)
        {
            age = 0f;
            interval = duration;
        }

        private void LateUpdate()
        {
            if (!animator || !animator.isActiveAndEnabled || !chest)
            {
                return;
            }

            // A throw that has run past its interval is faded out.
            age += Mathf.Min(Time.deltaTime, 0.05f);
            // With the default 0.33 interval the fade begins after 0.4395 s.
            if (age > interval * 1.15f + 0.06f && KabutoAnimator.Throwing(animator, out int layer))
            {
                animator.CrossFadeInFixedTime("BufferEmpty", 0.22f, layer);
            }

            // Unwritten by the animator since last frame: back to its pose.
            Quaternion posed = chest.localRotation;
            // An unchanged rotation since the last write means the animator did not write this
            // frame. The absolute value is used because q and -q are the same rotation.
            if (hasWritten && Mathf.Abs(Quaternion.Dot(posed, written)) > 0.999999f)
            {
                chest.localRotation = rest;
            }
            else
            {
                rest = posed;
            }
            // These are overwritten again after the adjustments, so the next frame compares
            // against the final pose.
            written = chest.localRotation;
            hasWritten = true;

            if (neck)
            {
                Quaternion neckPosed = neck.localRotation;
                if (neckHasWritten && Mathf.Abs(Quaternion.Dot(neckPosed, neckWritten)) > 0.999999f)
                {
                    neck.localRotation = neckRest;
                }
                else
                {
                    neckRest = neckPosed;
                }
                neckWritten = neck.localRotation;
                neckHasWritten = true;
            }

            // While a full-body or wall clip plays, the pose is left to the animator.
            if (Busy(fullBody) || Busy(wall))
            {
                return;
            }

            // The chest's turn away from the spine's rest, split into the
            // lean about the body's side and the rest of the turn, each kept
            // only in part, as far as the throw is playing.
            float weight = ThrowWeight();
            if (weight > 0f)
            {
                Vector3 side = transform.right;
                Quaternion current = chest.rotation;
                // This is the chest as it would sit with the spine held at its rest relative to
                // the root.
                Quaternion upright = transform.rotation * spineAtRest * chest.localRotation;
                Quaternion turn = current * Quaternion.Inverse(upright);
                Quaternion lean = Twist(turn, side);
                Quaternion swing = turn * Quaternion.Inverse(lean);
                // A 40° lean keeps 16°, and a 40° turn keeps 6°.
                Quaternion kept = Quaternion.Slerp(Quaternion.identity, swing, keepTurn)
                    * Quaternion.Slerp(Quaternion.identity, lean, keepLean);
                // A weight of 0 leaves the chest unchanged, and a weight of 1 applies the kept
                // pose fully.
                chest.rotation = Quaternion.Slerp(Quaternion.identity,
                    kept * upright * Quaternion.Inverse(current), weight) * chest.rotation;
            }

            LimitWaist();
            written = chest.localRotation;
            if (neck)
            {
                neckWritten = neck.localRotation;
            }
        }

        // The chest's turn about the waist held to its limit; the neck turns
        // back by what was cut, up to its own limit.
        private void LimitWaist()
        {
            if (!spineBone || waistAxis.sqrMagnitude < 0.5f)
            {
                return;
            }
            Quaternion twist = Twist(chest.localRotation * Quaternion.Inverse(chestAtRest), waistAxis);
            // This gives the signed twist angle in degrees, wrapped to (-180, 180].
            float turned = Mathf.DeltaAngle(0f,
                2f * Mathf.Atan2(Vector3.Dot(new Vector3(twist.x, twist.y, twist.z), waistAxis), twist.w) * Mathf.Rad2Deg);
            waistTurn = turned;
            if (Mathf.Abs(turned) <= maxWaistTurn)
            {
                return;
            }
            // A turn of 50° gives over = 15: the chest goes back to 35° and the neck turns 15°.
            // Anything past 30° over is lost for the neck.
            float over = turned - Mathf.Sign(turned) * maxWaistTurn;
            chest.localRotation = Quaternion.AngleAxis(-over, waistAxis) * chest.localRotation;
            if (neck)
            {
                neck.rotation = Quaternion.AngleAxis(Mathf.Clamp(over, -maxNeckTurn, maxNeckTurn),
                    spineBone.TransformDirection(waistAxis)) * neck.rotation;
            }
        }

        // How much the gesture layer is playing the throw, through its transitions.
        private float ThrowWeight()
        {
            if (gesture < 0)
            {
                return 0f;
            }
            AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(gesture);
            float share;
            if (!animator.IsInTransition(gesture))
            {
                share = current.IsName("ThrowCycle") ? 1f : 0f;
            }
            else
            {
                AnimatorStateInfo next = animator.GetNextAnimatorStateInfo(gesture);
                // The transition runs from 0 to 1; the outgoing and incoming states share the
                // throw between them.
                float blend = animator.GetAnimatorTransitionInfo(gesture).normalizedTime;
                share = (current.IsName("ThrowCycle") ? 1f - blend : 0f)
                    + (next.IsName("ThrowCycle") ? blend : 0f);
            }
            return Mathf.Clamp01(share) * animator.GetLayerWeight(gesture);
        }

        private bool Busy(int layer)
        {
            return layer >= 0
                && (animator.GetCurrentAnimatorClipInfoCount(layer) > 0
                    || animator.IsInTransition(layer) && animator.GetNextAnimatorClipInfoCount(layer) > 0);
        }

        // The part of a rotation about the given axis.
        private static Quaternion Twist(Quaternion turn, Vector3 axis)
        {
            Vector3 projected = Vector3.Project(new Vector3(turn.x, turn.y, turn.z), axis);
            Quaternion twist = new Quaternion(projected.x, projected.y, projected.z, turn.w);
            // A near-zero norm means the turn is a half turn about an axis perpendicular to the
            // given one, so there is no twist part.
            float norm = Mathf.Sqrt(twist.x * twist.x + twist.y * twist.y + twist.z * twist.z + twist.w * twist.w);
            if (norm < 1e-06f)
            {
                return Quaternion.identity;
            }
            return new Quaternion(twist.x / norm, twist.y / norm, twist.z / norm, twist.w / norm);
        }
    }
}
