/*
 * Simulates a projectile head at a fixed 60 Hz tick. The head first flies at constant speed while
 * turning ever faster toward a live target's core, or toward a fixed point if there is no live
 * target. It then switches to a shrinking, accelerating orbit beside that goal, and the path ends
 * when the orbit does. Step moves the head and records each new position with its running arc
 * length. Callers keep calling Step until over is set. At reads any point of the recorded trail by
 * distance, and LaunchHeading fans out the first three launch directions.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    public class HakugekiPath
    {
        /// <summary>
        /// Fixed tick of 1/60 s. Drivers accumulate real time and call Step once for each dt that
        /// has elapsed.
        /// </summary>
        public const float dt = 0.016666668f;
        const float speed = 30f;
        const float maxFlight = 1.8f;
        const float minFlight = 0.12f;
        const float burstReach = 0.5f;
        const float windTime = 0.6f;
        const float coilTime = 0.95f;
        const float closeTime = 0.3f;
        /// <summary>
        /// Equals windTime + coilTime + closeTime, so CloseShare reaches 1 just as the orbit ends.
        /// </summary>
        const float spinTime = 1.8499999f;
        const float spinRadius = 3.2f;
        const float coilRadius = 0.95f;
        const float closeRadius = 0.3f;
        float spinAngle;

        /// <summary>
        /// along[i] is the arc length up to trail[i]. At relies on both lists having the same count
        /// and on along never decreasing.
        /// </summary>
        public readonly List<Vector3> trail = new List<Vector3>();
        public readonly List<float> along = new List<float>();
        public Vector3 head;
        public Vector3 heading;
        public Vector3 center;
        public bool spinning;
        public bool over;
        public float age;

        readonly CharacterBody target;
        readonly Vector3 point;
        readonly Vector3 launch;
        Vector3 axis;
        Vector3 spinFrom;
        Vector3 spinCenter;
        float spinAge;

        public HakugekiPath(Vector3 start, Vector3 heading, CharacterBody target, Vector3 point)
        {
            head = start;
            // A near-zero heading falls back to world forward, so later rotations always have a
            // direction.
            this.heading = heading.sqrMagnitude > 1e-3f ? heading.normalized : Vector3.forward;
            this.target = target;
            this.point = point;
            launch = start;
            trail.Add(start);
            along.Add(0f);
        }

        public float SpinShare => spinning ? Mathf.Clamp01(spinAge / spinTime) : 0f;
        public float CloseShare => spinning ? Mathf.Clamp01((spinAge - windTime - coilTime) / closeTime) : 0f;
        public float Length => along[along.Count - 1];

        /// <summary>
        /// If the target is missing or dead, homing switches to the fixed point, so the path still
        /// finishes.
        /// </summary>
        Vector3 Goal => target && target.healthComponent && target.healthComponent.alive
            ? target.corePosition : point;

        /// <summary>
        /// The point the orbit settles around, set back from the goal toward the launch side and
        /// raised a little, both scaled by the target's radius. For example, radius 1 puts it 3.15
        /// units back and 0.9 up.
        /// </summary>
        Vector3 CoilPoint
        {
            get
            {
                Vector3 goal = Goal;
                float reach = target && target.healthComponent && target.healthComponent.alive ? target.radius : 0f;
                return goal + Back(goal) * (reach + coilRadius + 1.2f) + Vector3.up * (0.6f + reach * 0.3f);
            }
        }

        /// <summary>
        /// Gives the horizontal unit direction from the given point back toward the launch
        /// position. When the two are within 0.1 units horizontally, it uses the reverse of the
        /// flattened heading instead.
        /// </summary>
        Vector3 Back(Vector3 from)
        {
            Vector3 back = launch - from;
            back.y = 0f;
            return back.sqrMagnitude > 0.01f ? back.normalized : -new Vector3(heading.x, 0f, heading.z).normalized;
        }

        public void Step()
        {
            // After the path ends, extra calls change nothing, so drivers may call Step too often.
            if (over) return;
            age += dt;
            Vector3 goal = Goal;
            Vector3 offset = goal - head;
            if (spinning)
            {
                spinAge += dt;
                float radius;
                float spinSpeed;
                // Wind phase, 0 to 0.6 s: the radius eases from 3.2 to 0.95 while the spin rises
                // from 320 to 520 degrees per second.
                if (spinAge < windTime)
                {
                    float share = Mathf.SmoothStep(0f, 1f, spinAge / windTime);
                    radius = Mathf.Lerp(spinRadius, coilRadius, share);
                    spinSpeed = Mathf.Lerp(320f, 520f, share);
                }
                else if (spinAge < windTime + coilTime)
                {
                    // Coil phase, 0.6 to 1.55 s: the radius shrinks slowly to 0.8075 at a steady
                    // 520 degrees per second.
                    radius = Mathf.Lerp(coilRadius, coilRadius * 0.85f, (spinAge - windTime) / coilTime);
                    spinSpeed = 520f;
                }
                else
                {
                    // Close phase, the last 0.3 s: squaring the share makes the radius shrink
                    // toward 0.3 slowly at first and fast at the end, while the spin reaches 900
                    // degrees per second.
                    float share = CloseShare;
                    radius = Mathf.Lerp(coilRadius * 0.85f, closeRadius, share * share);
                    spinSpeed = Mathf.Lerp(520f, 900f, share);
                }
                spinAngle += spinSpeed * dt;
                // The center glides from the switch-time center to CoilPoint during the wind phase
                // and afterwards follows CoilPoint, so the orbit tracks a moving target.
                center = Vector3.Lerp(spinCenter, CoilPoint, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(spinAge / windTime)));
                Vector3 headOffset = Quaternion.AngleAxis(spinAngle, axis) * spinFrom;
                // Rotating one more tick gives the next orbit point, and the direction toward it
                // becomes heading, the orbit's tangent. Very small moves keep the old heading.
                Vector3 nextOffset = Quaternion.AngleAxis(spinAngle + spinSpeed * dt, axis) * spinFrom;
                head = center + headOffset * radius;
                Vector3 ahead = center + nextOffset * radius;
                if ((ahead - head).sqrMagnitude > 1e-4f) heading = (ahead - head).normalized;
                along.Add(Length + Vector3.Distance(trail[trail.Count - 1], head));
                trail.Add(head);
                if (spinAge >= spinTime) over = true;
                return;
            }
            // Starts orbiting once the head is within 7.5 units of the goal, but not before 0.12
            // s, or unconditionally at 1.8 s. The tick that switches still makes the flight move
            // below, and orbit placement begins on the next Step.
            if ((age >= minFlight && offset.magnitude <= 7.5f) || age >= maxFlight)
            {
                spinning = true;
                // The orbit axis is the horizontal back direction tilted up by a 0.45 component.
                // right lies perpendicular to both the axis and the heading, so the center sits
                // 3.2 units to the side and spinFrom points from it to the head.
                axis = (Back(goal) + Vector3.up * 0.45f).normalized;
                Vector3 flatten = Vector3.ProjectOnPlane(heading, axis);
                // If the heading lies nearly along the axis, a horizontal perpendicular of the
                // axis is used instead of its projection.
                if (flatten.sqrMagnitude < 0.05f) flatten = Vector3.Cross(axis, Vector3.up);
                Vector3 right = Vector3.Cross(axis, flatten.normalized).normalized;
                spinCenter = head + right * spinRadius;
                spinFrom = (head - spinCenter).normalized;
                center = spinCenter;
            }
            // The turn rate grows from 360 to 900 degrees per second over the first 0.4 s. At 0.2
            // s it is 630, or 10.5 degrees per tick.
            float turn = Mathf.Lerp(360f, 900f, Mathf.Clamp01(age / 0.4f));
            if (offset.sqrMagnitude > 0.01f)
            {
                heading = Vector3.RotateTowards(heading, offset.normalized, turn * dt * Mathf.Deg2Rad, 0f).normalized;
            }
            // 30 units per second is 0.5 units per tick.
            head += heading * speed * dt;
            along.Add(Length + Vector3.Distance(trail[trail.Count - 1], head));
            trail.Add(head);
        }

        /// <summary>
        /// Samples the trail at arc length s and returns an interpolated position and a unit
        /// tangent.
        /// </summary>
        public void At(float s, out Vector3 at, out Vector3 tangent)
        {
            int count = trail.Count;
            if (count < 2)
            {
                at = trail[0];
                tangent = heading;
                return;
            }
            // Negative s extends backward along the first segment, so s = -1 lies one unit behind
            // the start. Beyond the end, the result clamps to the last point.
            if (s <= 0f)
            {
                tangent = (trail[1] - trail[0]).normalized;
                at = trail[0] + tangent * s;
                return;
            }
            if (s >= Length)
            {
                at = trail[count - 1];
                tangent = heading;
                return;
            }
            // Binary search keeping along[lo] < s <= along[hi] until the two indices are adjacent.
            // With along 0, 0.5, 1.0 and s = 0.7 it stops at lo 1, hi 2 with a 0.4 blend.
            int lo = 0;
            int hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (along[mid] < s) lo = mid; else hi = mid;
            }
            // The floor prevents division by zero where two recorded points coincide.
            float span = Mathf.Max(1e-4f, along[hi] - along[lo]);
            at = Vector3.Lerp(trail[lo], trail[hi], (s - along[lo]) / span);
            // The tangent is a central difference over the segment's neighbours, clamped at the
            // ends, which smooths the kinks between recorded points.
            Vector3 before = trail[Mathf.Max(0, lo - 1)];
            Vector3 after = trail[Mathf.Min(count - 1, hi + 1)];
            tangent = (after - before).sqrMagnitude > 1e-4f ? (after - before).normalized : heading;
        }

        /// <summary>
        /// index modulo 3 picks the launch. 0 is yawed 45° left and pitched 20° above aim, 1 is 45°
        /// right and 20° up, and 2 is straight ahead and 45° up. The pitch turns about the yawed
        /// horizontal right axis, so the lift stays vertical.
        /// </summary>
        public static Vector3 LaunchHeading(Vector3 aim, int index)
        {
            Vector3 flat = new Vector3(aim.x, 0f, aim.z);
            flat = flat.sqrMagnitude > 1e-3f ? flat.normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, flat);
            float[] spreads = { -45f, 45f, 0f };
            float[] lifts = { 20f, 20f, 45f };
            Quaternion yaw = Quaternion.AngleAxis(spreads[index % 3], Vector3.up);
            Vector3 fanned = yaw * aim.normalized;
            return Quaternion.AngleAxis(-lifts[index % 3], yaw * right) * fanned;
        }
    }
}
