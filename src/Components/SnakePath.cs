using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>a curve resampled at even steps, with a direction and an up for every sample, asked of by how far along the curve a point is</summary>
    internal class SnakePath
    {
        public const float step = 0.04f;

        /// <summary>
        /// at and hints always grow together, one hint per sample; ahead and ups are grown to
        /// match in Frames.
        /// </summary>
        readonly List<Vector3> at = new List<Vector3>();
        readonly List<Vector3> hints = new List<Vector3>();
        readonly List<Vector3> ahead = new List<Vector3>();
        readonly List<Vector3> ups = new List<Vector3>();

        /// <summary>
        /// For example, 26 samples give 25 steps of 0.04, a length of 1.0; an empty path gives 0.
        /// </summary>
        public float Length => Mathf.Max(0f, (at.Count - 1) * step);

        /// <param name="curveHints">a vector alongside each of <paramref name="curve"/>'s points, which the frame is kept near</param>
        public void Add(IList<Vector3> curve, IList<Vector3> curveHints)
        {
            // curveHints needs at least as many entries as curve.
            if (curve.Count == 0)
                return;
            // The first curve seeds the path with its first point; a later curve continues from
            // the last sample, so the spacing carries across the join.
            if (at.Count == 0)
            {
                at.Add(curve[0]);
                hints.Add(curveHints[0]);
            }
            float since = 0;
            Vector3 previous = at[at.Count - 1];
            for (int i = 0; i < curve.Count; i++)
            {
                Vector3 point = curve[i];
                float len = Vector3.Distance(previous, point);
                // since is the distance covered since the last sample; for example, from a sample,
                // points 0.1 apart give samples at 0.04 and 0.08, leaving 0.02 carried into the
                // next segment.
                while (since + len >= step && len > 0)
                {
                    float time = (step - since) / len;
                    previous = Vector3.Lerp(previous, point, time);
                    len = Vector3.Distance(previous, point);
                    since = 0;
                    at.Add(previous);
                    // Each sample takes the hint of the point it is heading toward.
                    hints.Add(curveHints[i]);
                }
                since += len;
                previous = point;
            }
            // Every frame is rebuilt on each Add, since the smoothing reaches across the join.
            Frames();
        }

        /// <summary>a frame for every point: its way along the curve, and an up taken from its hint and then smoothed over its neighbours so it turns gradually down the body</summary>
        void Frames()
        {
            int number = at.Count;
            while (ahead.Count < number)
            {
                ahead.Add(Vector3.forward);
                ups.Add(Vector3.up);
            }
            for (int i = 0; i < number; i++)
            {
                Vector3 along = at[Mathf.Min(i + 1, number - 1)] - at[Mathf.Max(i - 1, 0)];
                // The direction between the neighbours either side, or one side at the ends; where
                // they coincide it keeps the previous direction.
                ahead[i] = along.sqrMagnitude > 1e-6f ? along.normalized : i > 0 ? ahead[i - 1] : Vector3.forward;

            }
            Vector3[] parallel = new Vector3[number];
            for (int i = 0; i < number; i++)
            {
                Vector3 around = Vector3.ProjectOnPlane(hints[i], ahead[i]);   //the hint, flattened across the curve
                //where the hint runs nearly along the curve it has little left to project, so it just continues from the frame before it
                if (around.sqrMagnitude < 0.04f)
                    around = Vector3.ProjectOnPlane(i > 0 ? parallel[i - 1] : Vector3.up, ahead[i]);
                parallel[i] = around.sqrMagnitude > 1e-6f ? around.normalized : Vector3.up;
            }
            for (int i = 0; i < number; i++)
            {
                Vector3 sum = Vector3.zero;
                // Averages the eleven ups within five samples either way, repeating the end values
                // at the ends, then flattens the sum across the curve so up stays square to the
                // way.
                for (int j = -5; j <= 5; j++)
                    sum += parallel[Mathf.Clamp(i + j, 0, number - 1)];
                Vector3 smooth = Vector3.ProjectOnPlane(sum, ahead[i]);
                ups[i] = smooth.sqrMagnitude > 0.0001f ? smooth.normalized : parallel[i];
            }
        }

        /// <summary>where the body is a given distance along the curve, and which way it goes there, and which way is up</summary>
        public void Sample(float s, out Vector3 point, out Vector3 way, out Vector3 up)
        {
            // Needs at least one sample.
            int last = at.Count - 1;
            // Before the start and past the end, the point runs on in a straight line along that
            // end's direction, with that end's frame.
            if (s <= 0)
            {
                way = ahead[0];
                up = ups[0];
                point = at[0] + way * s;
                return;
            }
            float exactIndex = s / step;
            if (exactIndex >= last)
            {
                way = ahead[last];
                up = ups[last];
                point = at[last] + way * ((exactIndex - last) * step);
                return;
            }
            int index = (int)exactIndex;
            float time = exactIndex - index;
            point = Vector3.LerpUnclamped(at[index], at[index + 1], time);
            // Blended linearly and not renormalized, so between samples way and up can be slightly
            // shorter than unit length.
            way = Vector3.LerpUnclamped(ahead[index], ahead[index + 1], time);
            up = Vector3.LerpUnclamped(ups[index], ups[index + 1], time);
        }

        /// <returns>how far along the curve the closest of its own points is to a point in space</returns>
        public float Nearest(Vector3 point)
        {
            int bestIndex = 0;
            float best = float.MaxValue;
            for (int i = 0; i < at.Count; i++)
            {
                float distance = (at[i] - point).sqrMagnitude;
                if (distance < best) { best = distance; bestIndex = i; }
            }
            // Always a whole number of steps; ties keep the earlier sample, and an empty path
            // gives 0.
            return bestIndex * step;
        }

        /// <summary>a Catmull-Rom curve through the points, <paramref name="between"/> samples per span, with hints blended along alongside it</summary>
        public static void Smooth(IList<Vector3> points, IList<Vector3> pointHints, int between, List<Vector3> curve, List<Vector3> curveHints)
        {
            int number = points.Count;
            for (int i = 0; i < number - 1; i++)
            {
                // Each end repeats its own point as the missing neighbour.
                Vector3 before = points[Mathf.Max(i - 1, 0)];
                Vector3 from = points[i];
                Vector3 to = points[i + 1];
                Vector3 after = points[Mathf.Min(i + 2, number - 1)];
                for (int j = 0; j < between; j++)
                {
                    // time runs from 0 up to but not including 1, so each span starts at its own
                    // point and the next span supplies its end; for example, 3 points with between
                    // 4 give 9 curve points.
                    float time = (float)j / between;
                    float time2 = time * time;
                    float time3 = time2 * time;
                    curve.Add(0.5f * (2f * from + (to - before) * time + (2f * before - 5f * from + 4f * to - after) * time2 + (3f * from - before - 3f * to + after) * time3));
                    curveHints.Add(Vector3.Lerp(pointHints[i], pointHints[i + 1], time));
                }
            }
            // Needs at least one point; with just one, the curve is that point alone.
            curve.Add(points[number - 1]);
            curveHints.Add(pointHints[number - 1]);
        }
    }
}
