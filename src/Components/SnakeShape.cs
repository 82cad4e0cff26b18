using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>the intro's snake, measured in a frame of its own body</summary>
    internal class SnakeShape
    {
        /// <summary>the snake's own skin, measured: along its body, across, and up</summary>
        public float[] along, side, up;

        /// <summary>which way each vertex's skin faces, in that same frame</summary>
        public float[] normalAlong, normalSide, normalUp;

        /// <summary>how much each vertex moves with the jaw and tongue bones</summary>
        public float[] jaw;

        public int[] triangles;
        public int[] mouthTriangles;

        /// <summary>the snake's own UVs, with the mouth's laid out flat</summary>
        public Vector2[] uv;
        public Material material;

        /// <summary>the snake's inside of the mouth - a painted texture of its own, with pure white color</summary>
        public Material mouthMaterial;

        public float length;

        /// <summary>where the body meets the head, measured the same way</summary>
        public float neck;

        /// <summary>the jaw's hinge, measured the same way</summary>
        public float hingeAlong, hingeUp;

        /// <summary>across its body, and up through it, over its middle stretch</summary>
        public float width, thickness;

        static SnakeShape cached;
        static bool tried;

        public static SnakeShape Get()
        {
            // Until the prefab is loaded nothing is marked tried, so a later call can still read
            // it; once tried is set, a null result stays null and is never read again.
            if (cached == null && !tried && KabutoAssets.poseSnakePrefab)
            {
                tried = true;
                cached = Read(KabutoAssets.poseSnakePrefab);
            }
            return cached;
        }

        /// <summary>the child transform whose name ends in this, if there is one</summary>
        static Transform Find(Transform root, string suffix)
        {
            // Includes inactive children and takes the first match in hierarchy order; the names
            // passed in begin with a space, so only a whole last word matches.
            return root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.EndsWith(suffix));
        }

        /// <summary>the snake in the intro's pose, measured in its own root's frame</summary>
        static SnakeShape Read(GameObject prefab)
        {
            // Placed at the origin with no rotation; the finally block destroys the copy on every
            // path, including the early null return.
            GameObject copy = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            try
            {
                // Unit scale, so every length, width and hinge below is measured at scale 1.
                copy.transform.localScale = Vector3.one;
                foreach (Animator animator in copy.GetComponentsInChildren<Animator>(true))
                    animator.enabled = false;   //so it holds still the whole morph

                SkinnedMeshRenderer renderer = copy.GetComponentInChildren<SkinnedMeshRenderer>(true);
                Transform root = copy.transform;
                Transform head = Find(root, " head01");
                // The tail's tip bone if there is one, else the bone itself; only its position
                // is used, to aim the along axis.
                Transform tail = Find(root, " bone09nub") ?? Find(root, " bone09");
                if (!renderer || !head || !tail)
                {
                    Log.Error("the intro's snake prefab has no skinned mesh or no head/tail bones");
                    return null;
                }
                //the snake's own skin, baked while its animators are held still
                Mesh mesh = new Mesh();
                renderer.BakeMesh(mesh);
                // Carries the baked vertices from the renderer's space into the root's frame by
                // position and rotation only, with no scale.
                Matrix4x4 local = root.worldToLocalMatrix * Matrix4x4.TRS(renderer.transform.position, renderer.transform.rotation, Vector3.one);

                Vector3[] vertices = mesh.vertices, normals = mesh.normals;
                Vector3 headPoint = root.InverseTransformPoint(head.position);
                // The along axis points from the head bone toward the tail bone; upAxis is world up
                // with that axis taken out, and sideAxis completes the frame across the body.
                Vector3 alongAxis = (root.InverseTransformPoint(tail.position) - headPoint).normalized;
                Vector3 upAxis = Vector3.ProjectOnPlane(Vector3.up, alongAxis).normalized;
                Vector3 sideAxis = Vector3.Cross(upAxis, alongAxis);

                int vertexCount = vertices.Length;
                SnakeShape shape = new SnakeShape()
                {
                    along = new float[vertexCount], side = new float[vertexCount], up = new float[vertexCount],
                    normalAlong = new float[vertexCount], normalSide = new float[vertexCount], normalUp = new float[vertexCount],
                    jaw = new float[vertexCount],
                    triangles = mesh.triangles, uv = mesh.uv, material = renderer.sharedMaterial,
                };

                Vector3[] points = new Vector3[vertexCount];
                // frontMost is the smallest projection on the axis, so along starts at 0 for the
                // frontmost vertex and length ends up as the largest along.
                float frontMost = float.MaxValue;
                for (int i = 0; i < vertexCount; i++)
                {
                    points[i] = local.MultiplyPoint3x4(vertices[i]) - headPoint;
                    frontMost = Mathf.Min(frontMost, Vector3.Dot(points[i], alongAxis));
                }
                //measured along from its frontmost vertex
                for (int i = 0; i < vertexCount; i++)
                {
                    shape.along[i] = Vector3.Dot(points[i], alongAxis) - frontMost;
                    shape.length = Mathf.Max(shape.length, shape.along[i]);
                }

                //the body's own center and girth, taken over its middle stretch
                float sideSum = 0, upSum = 0, sideMin = float.MaxValue, sideMax = float.MinValue, upMin = float.MaxValue, upMax = float.MinValue;
                int counted = 0;
                for (int i = 0; i < vertexCount; i++)
                {
                    // Only vertices between 30% and 60% of the length count; for example, length
                    // 10 keeps along 3 to 6.
                    if (shape.along[i] < shape.length * 0.3f || shape.along[i] > shape.length * 0.6f)
                        continue;
                    float s = Vector3.Dot(points[i], sideAxis), u = Vector3.Dot(points[i], upAxis);
                    sideSum += s;
                    upSum += u;
                    sideMin = Mathf.Min(sideMin, s);
                    sideMax = Mathf.Max(sideMax, s);
                    upMin = Mathf.Min(upMin, u);
                    upMax = Mathf.Max(upMax, u);
                    counted++;
                }
                // With nothing in that stretch the center stays at 0, and width and thickness fall
                // back to 0.5 and 0.4.
                float centerSide = counted > 0 ? sideSum / counted : 0, centerUp = counted > 0 ? upSum / counted : 0;
                shape.width = counted > 0 ? sideMax - sideMin : 0.5f;
                shape.thickness = counted > 0 ? upMax - upMin : 0.4f;
                for (int i = 0; i < vertexCount; i++)
                {
                    shape.side[i] = Vector3.Dot(points[i], sideAxis) - centerSide;
                    shape.up[i] = Vector3.Dot(points[i], upAxis) - centerUp;
                    // The matrix carries no scale, so this only turns the normal into the root's
                    // frame.
                    Vector3 normal = local.MultiplyVector(normals[i]).normalized;
                    shape.normalAlong[i] = Vector3.Dot(normal, alongAxis);
                    shape.normalSide[i] = Vector3.Dot(normal, sideAxis);
                    shape.normalUp[i] = Vector3.Dot(normal, upAxis);
                }

                Transform jaw = Find(root, " joe01");
                // Without the jaw bone the hinge stays at 0, which puts neck out of range below
                // and sends it to the 7% default.
                if (jaw)
                {
                    Vector3 hinge = root.InverseTransformPoint(jaw.position) - headPoint;
                    shape.hingeAlong = Vector3.Dot(hinge, alongAxis) - frontMost;
                    shape.hingeUp = Vector3.Dot(hinge, upAxis) - centerUp;
                }
                //barely behind the hinge, where it meets the body
                shape.neck = shape.hingeAlong * 1.12f;
                // Kept only between 3% and 10% of the length; for example, with length 10 a hinge
                // at 0.6 gives neck 0.672, which is kept, while a hinge at 1.0 gives 1.12, which
                // falls back to 0.7.
                if (shape.neck < shape.length * 0.03f || shape.neck > shape.length * 0.1f)
                    shape.neck = shape.length * 0.07f;

                Mesh source = renderer.sharedMesh;
                // The shared mesh's weights are used only when its vertex count matches the baked
                // mesh, so index i is the same vertex in both; otherwise jaw stays all zero and
                // the eyes stay where they are.
                BoneWeight[] weights = source && source.vertexCount == vertexCount ? source.boneWeights : null;
                Transform[] bones = renderer.bones;
                if (weights != null && weights.Length == vertexCount && bones != null)
                {
                    // A bone counts if its name contains "joe" or "tongue"; a vertex's jaw value
                    // is its summed weight on those bones, from 0 to 1 when its weights add up to
                    // 1, and indices past the bone list are skipped.
                    bool[] moved = bones.Select(b => b && (b.name.Contains("joe") || b.name.Contains("tongue"))).ToArray();
                    for (int i = 0; i < vertexCount; i++)
                    {
                        BoneWeight w = weights[i];
                        float share = 0;
                        if (w.boneIndex0 < moved.Length && moved[w.boneIndex0]) share += w.weight0;
                        if (w.boneIndex1 < moved.Length && moved[w.boneIndex1]) share += w.weight1;
                        if (w.boneIndex2 < moved.Length && moved[w.boneIndex2]) share += w.weight2;
                        if (w.boneIndex3 < moved.Length && moved[w.boneIndex3]) share += w.weight3;
                        shape.jaw[i] = share;
                    }
                    SeatEyes(shape, weights, bones);
                }

                // Only the baked mesh goes here; shape.material is the prefab's shared material,
                // so it outlives the copy.
                Object.Destroy(mesh);
                // Must run after along and side are final, since it lays the mouth's UVs out from
                // them, and before the log line, which reads mouthTriangles.
                SplitMouth(shape);
                Log.Info($"intro snake read: {vertexCount} vertices, length {shape.length:0.00}, width {shape.width:0.00}, thickness {shape.thickness:0.00}, " +
                    $"head {shape.neck:0.00}, jaw hinge {shape.hingeAlong:0.00}, {shape.mouthTriangles.Length / 3} mouth triangles (at scale 1)");
                return shape;
            }
            finally
            {
                Object.Destroy(copy);
            }
        }

        /// <summary>moves each eye's vertices so the eye sits under its lid's skin</summary>
        static void SeatEyes(SnakeShape shape, BoneWeight[] weights, Transform[] bones)
        {
            // A vertex's total weight on one bone, summed over its four slots.
            float Weight(BoneWeight w, int bone)
                => (w.boneIndex0 == bone ? w.weight0 : 0) + (w.boneIndex1 == bone ? w.weight1 : 0) + (w.boneIndex2 == bone ? w.weight2 : 0) + (w.boneIndex3 == bone ? w.weight3 : 0);

            foreach (string letter in new[] { "l", "r" })
            {
                // Left, then right; a side missing either its eye bone or its lid bone is left
                // untouched.
                int eyeBone = System.Array.FindIndex(bones, b => b && b.name.EndsWith("eye_" + letter));
                int lidBone = System.Array.FindIndex(bones, b => b && b.name.EndsWith(" " + letter + " eyelid"));
                if (eyeBone < 0 || lidBone < 0)
                    continue;

                List<int> eye = new List<int>(), lid = new List<int>();
                Vector3 eyeSum = Vector3.zero, lidSum = Vector3.zero, lidNormal = Vector3.zero;
                float lidShare = 0;
                for (int i = 0; i < weights.Length; i++)
                {
                    Vector3 at = new Vector3(shape.along[i], shape.side[i], shape.up[i]);
                    // Eye vertices are those mostly on the eye bone; lid vertices are any with
                    // more than 0.02 on the lid bone, each weighted by that share.
                    if (Weight(weights[i], eyeBone) > 0.5f)
                    {
                        eye.Add(i);
                        eyeSum += at;
                    }
                    float share = Weight(weights[i], lidBone);
                    if (share > 0.02f)
                    {
                        lid.Add(i);
                        lidSum += at * share;
                        lidNormal += new Vector3(shape.normalAlong[i], shape.normalSide[i], shape.normalUp[i]) * share;
                        lidShare += share;
                    }
                }
                // Skipped when there is no eye vertex, no lid weight, or lid normals that cancel
                // out.
                if (eye.Count == 0 || lidShare <= 0 || lidNormal.sqrMagnitude < 1e-4f)
                    continue;

                //the lid's weighted middle, pushed out along its own normal as far as its skin reaches
                Vector3 socket = lidSum / lidShare;
                lidNormal.Normalize();
                // socket is a weighted mean of the lid vertices, so at least one lies at or beyond
                // it along the normal and deepest is never negative.
                float deepest = lid.Max(i => Vector3.Dot(new Vector3(shape.along[i], shape.side[i], shape.up[i]) - socket, lidNormal));
                Vector3 seat = socket + lidNormal * deepest;

                //and if the lid's own texture swatch is there on the eye's side and near it, from that skin instead
                float sideSign = Mathf.Sign(eyeSum.y);
                // Lid-swatch vertices count only if they are more than 0.05 off the midline on the
                // eye's side and within 0.12 along of the seat found above; their plain mean and
                // normal replace the weighted ones.
                List<int> under = Enumerable.Range(0, shape.along.Length).Where(i => LidSkin(shape.uv[i]) &&
                    Mathf.Sign(shape.side[i]) == sideSign && Mathf.Abs(shape.side[i]) > 0.05f && Mathf.Abs(shape.along[i] - seat.x) < 0.12f).ToList();
                if (under.Count > 0)
                {
                    Vector3 middle = Vector3.zero, normal = Vector3.zero;
                    foreach (int i in under)
                    {
                        middle += new Vector3(shape.along[i], shape.side[i], shape.up[i]);
                        normal += new Vector3(shape.normalAlong[i], shape.normalSide[i], shape.normalUp[i]);
                    }
                    middle /= under.Count;
                    normal.Normalize();
                    float deepest2 = under.Max(i => Vector3.Dot(new Vector3(shape.along[i], shape.side[i], shape.up[i]) - middle, normal));
                    seat = middle + normal * deepest2;
                }

                // The eye moves rigidly, so its average position lands on the seat; its normals
                // are left as they are.
                Vector3 move = seat - eyeSum / eye.Count;
                foreach (int i in eye)
                {
                    shape.along[i] += move.x;
                    shape.side[i] += move.y;
                    shape.up[i] += move.z;
                }
            }
        }

        /// <param name="uv">any of the snake's own UVs</param>
        /// <returns>whether it lies in the eyelids' swatch of the texture</returns>
        internal static bool LidSkin(Vector2 uv)
        {
            // UVs are wrapped into 0 to 1 first so tiled coordinates still match, and v is flipped
            // so the bounds count from the texture's top edge.
            float u = uv.x - Mathf.Floor(uv.x), v = 1f - (uv.y - Mathf.Floor(uv.y));
            return u > 0.13671875f && u < 0.25390625f && v > 0.009765625f && v < 0.12695312f;
        }

        /// <summary>splits its mouth's swatch out into its own triangles, so it can be drawn with its own material rather than the body's</summary>
        static void SplitMouth(SnakeShape shape)
        {
            static bool InSwatch(Vector2 uv)
            {
                float u = uv.x - Mathf.Floor(uv.x), v = 1f - (uv.y - Mathf.Floor(uv.y));
                return u > 0.2734375f && u < 0.3984375f && v > 0.25f && v < 0.375f;
            }
            int vertexCount = shape.uv.Length;
            bool[] opening = new bool[vertexCount];
            for (int i = 0; i < vertexCount; i++)
                opening[i] = InSwatch(shape.uv[i]);

            List<int> bodyFaces = new List<int>(), mouthFaces = new List<int>();
            int[] faces = shape.triangles;
            for (int i = 0; i < faces.Length; i += 3)
            {
                // A triangle goes to the mouth only if all three of its vertices lie in the
                // swatch; triangles straddling its edge stay with the body, and each list keeps
                // the original order.
                List<int> list = opening[faces[i]] && opening[faces[i + 1]] && opening[faces[i + 2]] ? mouthFaces : bodyFaces;
                list.Add(faces[i]);
                list.Add(faces[i + 1]);
                list.Add(faces[i + 2]);
            }
            shape.triangles = bodyFaces.ToArray();
            shape.mouthTriangles = mouthFaces.ToArray();
            // With no mouth triangles, mouthTriangles is empty, uv is unchanged and mouthMaterial
            // stays null.
            if (mouthFaces.Count == 0)
                return;   //it just isn't there

            float minAlong = float.MaxValue, maxAlong = float.MinValue, minSide = float.MaxValue, maxSide = float.MinValue;
            foreach (int i in mouthFaces)
            {
                minAlong = Mathf.Min(minAlong, shape.along[i]);
                maxAlong = Mathf.Max(maxAlong, shape.along[i]);
                minSide = Mathf.Min(minSide, shape.side[i]);
                maxSide = Mathf.Max(maxSide, shape.side[i]);
            }
            //every mouth vertex laid out flat: across from one corner to the other, and along the body from back to front
            Vector2[] map = (Vector2[])shape.uv.Clone();
            foreach (int i in mouthFaces)
                map[i] = new Vector2(Mathf.InverseLerp(minSide, maxSide, shape.side[i]), Mathf.InverseLerp(minAlong, maxAlong, shape.along[i]));

            shape.uv = map;
            // A copy of the body's material, so it keeps its shader and settings; white leaves the
            // painted texture untinted.
            shape.mouthMaterial = new Material(shape.material)
            {
                name = "matKabutoPoseSnakeMouth",
                mainTexture = MouthTexture(),
                color = Color.white,
            };
            // Set only on shaders that have this property.
            if (shape.mouthMaterial.HasProperty("_Glossiness"))
                shape.mouthMaterial.SetFloat("_Glossiness", 0.6f);
        }

        /// <summary>the snake's inside of the mouth, flat: a pale lining darkening toward the throat, with a ridge and two rows of teeth</summary>
        static Texture2D MouthTexture()
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, true) { name = "texKabutoPoseSnakeMouth" };
            // Clamped, so sampling at 0 or 1 never picks up the opposite edge.
            texture.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = new Color[size * size];
            Color pale = new Color(0.95f, 0.74f, 0.78f), red = new Color(0.86f, 0.47f, 0.55f), rich = new Color(0.66f, 0.22f, 0.32f), ink = new Color(0.20f, 0.03f, 0.07f);
            for (int x = 0; x < size; x++)
            {
                float along = (x + 0.5f) / size;
                for (int y = 0; y < size; y++)
                {
                    //along the lining it darkens toward a deep maroon, and at the far end to its own ink
                    float side = (y + 0.5f) / size;
                    Color color = Color.Lerp(red, rich, Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.1f, 0.65f, along)));
                    color = Color.Lerp(color, ink, Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.6f, 1f, along)));
                    //near its edges and its front it stays pale, the way round its lips inside
                    float outward = Mathf.Min(Mathf.Min(side, 1 - side) * 1.6f, along);
                    color = Color.Lerp(pale, color, Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.03f, 0.14f, outward)));
                    //a darker ridge down the middle and two rows of teeth either side of it, fading out toward the throat
                    float inward = 1 - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.55f, 0.85f, along));
                    // The ridge darkens by up to 18%, strongest at the exact middle and gone 0.025
                    // away from it.
                    color *= 1 - 0.18f * inward * Mathf.Clamp01(1 - Mathf.Abs(side - 0.5f) / 0.025f);
                    // Tooth rows centered at 0.33 and 0.67 across, each reaching 0.035 either
                    // side.
                    float tooth = Mathf.Max(Mathf.Clamp01(1 - Mathf.Abs(side - 0.33f) / 0.035f), Mathf.Clamp01(1 - Mathf.Abs(side - 0.67f) / 0.035f));
                    color *= 1 - 0.22f * inward * tooth;
                    // sin(along * 70) runs about eleven cycles over the lining; a tooth shows
                    // wherever it is above 0.55, at full strength at 1.
                    float teeth = Mathf.Clamp01((Mathf.Sin(along * 70) - 0.55f) / 0.45f) * tooth * inward;
                    color = Color.Lerp(color, pale, teeth * 0.8f);
                    color.a = 1;
                    // SetPixels reads whole rows, so x picks the row: along runs up v and side
                    // across u, the same way SplitMouth lays out the mouth's UVs.
                    pixels[x * size + y] = color;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply(true, true);   //with mipmaps, and no longer readable once uploaded
            return texture;
        }
    }
}
