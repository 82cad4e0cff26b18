/*
 * Renders one animated snake by bending a mesh from the shared SnakeShape along a fixed, smoothed
 * path every frame. The head is placed by arc length. It stays hidden until delay, slides from
 * just before the exit point to the path's end over the emerge time, then darts, sways and works
 * its jaw. After Retract it slides back below the exit and destroys itself. Update advances the
 * clock, timed retraction and expiry, and LateUpdate rewrites every vertex and normal from the
 * current head position. Create builds usable instances; without it shape stays null and nothing
 * is drawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    public class PoseSnake : MonoBehaviour
    {
        const float swayReach = 0.06f;
        const float dartReach = 0.05f;
        const float swayLength = 0.9f;
        float emergeTime = 0.95f;
        float retractTime = 0.45f;
        /// <summary>
        /// Non-positive means no timed retraction.
        /// </summary>
        float retractAfter = -1f;
        readonly SnakePath path = new SnakePath();
        /// <summary>
        /// Negative while not retracting; otherwise the seconds since retraction began.
        /// </summary>
        float retracting = -1f;
        SnakeShape shape;
        float scale;
        float headLength;
        float outAt;
        float endAt;
        float delay;
        float jawOpen;
        float phase;
        Vector3 swayWay;
        float age;
        float retractFrom;
        Mesh mesh;
        Vector3[] vertices;
        Vector3[] normals;
        MeshRenderer meshRenderer;

        /// <summary>
        /// Returns null when no shape is available or fewer than two points are given. hints are
        /// the per-point up directions for the body's cross-section.
        /// </summary>
        public static PoseSnake Create(IList<Vector3> points, IList<Vector3> hints, Vector3 exit,
            float thickness, float delay, float jawOpen, float phase,
            float emerge = 0.95f, float retract = 0.45f, float retractAfter = -1f)
        {
            SnakeShape shape = SnakeShape.Get();
            if (shape == null || points.Count < 2) return null;
            PoseSnake pose = new GameObject("KabutoPoseSnake").AddComponent<PoseSnake>();
            pose.shape = shape;
            // Scales the shape so its thickness matches the requested one, e.g. requested 0.75 on
            // a shape of thickness 0.5 gives scale 1.5. The 0.01 floor guards against a
            // zero-thickness shape.
            pose.scale = thickness / Mathf.Max(0.01f, shape.thickness);
            pose.headLength = shape.neck * pose.scale;
            List<Vector3> spine = new List<Vector3>();
            List<Vector3> hintsSmooth = new List<Vector3>();
            SnakePath.Smooth(points, hints, 8, spine, hintsSmooth);
            pose.path.Add(spine, hintsSmooth);
            // outAt is the arc length nearest the exit point, where the head comes out of the
            // ground or source.
            pose.outAt = pose.path.Nearest(exit);
            pose.endAt = pose.path.Length;
            pose.delay = delay;
            pose.jawOpen = jawOpen;
            pose.phase = phase;
            pose.emergeTime = emerge;
            pose.retractTime = retract;
            pose.retractAfter = retractAfter;
            // swayWay is horizontal and perpendicular to the path's final direction. It falls back
            // to world right when the path ends vertically.
            pose.path.Sample(pose.endAt, out _, out Vector3 endWay, out _);
            Vector3 cross = Vector3.Cross(Vector3.up, endWay);
            pose.swayWay = cross.sqrMagnitude > 0.01f ? cross.normalized : Vector3.right;
            pose.BuildMesh();
            return pose;
        }

        public void Retract()
        {
            // Only the first call counts. It captures the current head position so retraction
            // starts from wherever the head is.
            if (retracting >= 0f) return;
            retractFrom = HeadAlong();
            retracting = 0f;
        }

        void BuildMesh()
        {
            int count = shape.along.Length;
            vertices = new Vector3[count];
            normals = new Vector3[count];
            mesh = new Mesh { name = "KabutoPoseSnake" };
            // The vertex and normal arrays are reused and reassigned every LateUpdate, so the mesh
            // is marked dynamic.
            mesh.MarkDynamic();
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = shape.uv;
            bool hasMouth = shape.mouthMaterial && shape.mouthTriangles.Length > 0;
            mesh.subMeshCount = hasMouth ? 2 : 1;
            mesh.SetTriangles(shape.triangles, 0);
            if (hasMouth) mesh.SetTriangles(shape.mouthTriangles, 1);
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterials = hasMouth
                ? new[] { shape.material, shape.mouthMaterial }
                : new[] { shape.material };
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Stays hidden until LateUpdate sees the delay has passed.
            meshRenderer.enabled = false;
        }

        float Out()
        {
            // Emergence eases out as 1 - (1 - t)^2, so 25% of the time already covers 44% of the
            // distance. Retraction counts down linearly.
            if (retracting >= 0f) return 1f - Mathf.Clamp01(retracting / retractTime);
            float t = Mathf.Clamp01((age - delay) / emergeTime);
            return 1f - (1f - t) * (1f - t);
        }

        float HeadAlong()
        {
            // The head starts 0.05 before the exit point and retracts to 0.3 behind that.
            float stop = outAt - dartReach;
            if (retracting >= 0f)
            {
                return Mathf.Lerp(retractFrom, stop - 0.3f,
                    Mathf.SmoothStep(0f, 1f, retracting / retractTime));
            }
            float share = Out();
            // The dart wobble, ±0.05 at 1.7 cycles per second, fades in over the 0.4 s after
            // emergence.
            float after = Mathf.Clamp01((age - delay - emergeTime) / 0.4f);
            return Mathf.Lerp(stop, endAt, share)
                + dartReach * after * Mathf.Sin((age * 1.7f + phase) * Mathf.PI * 2f);
        }

        float Jaw()
        {
            // Returns degrees. The jaw opens from 70% of emergence over 0.3 s with a ±10 degree
            // wobble, and closes in half the retract time.
            if (retracting >= 0f) return jawOpen * (1f - Mathf.Clamp01(retracting / (retractTime * 0.5f)));
            return Mathf.Clamp01((age - delay - emergeTime * 0.7f) / 0.3f)
                * (jawOpen + 10f * Mathf.Sin((age * 2.3f + phase * 1.7f) * Mathf.PI * 2f));
        }

        void Update()
        {
            age += Time.deltaTime;
            // Timed retraction counts from the end of the delay, not from spawn.
            if (retractAfter > 0f && retracting < 0f && age >= delay + retractAfter) Retract();
            if (retracting >= 0f)
            {
                retracting += Time.deltaTime;
                if (retracting > retractTime + 0.05f) Destroy(gameObject);
            }
            // Destroys any snake older than 30 s, even if it never retracts.
            if (age > 30f) Destroy(gameObject);
        }

        void LateUpdate()
        {
            if (shape == null || mesh == null) return;
            bool visible = age >= delay;
            meshRenderer.enabled = visible;
            if (!visible) return;
            float headAlong = HeadAlong();
            float jaw = Jaw() * Mathf.Deg2Rad;
            float cos = Mathf.Cos(jaw);
            float sin = Mathf.Sin(jaw);
            // start is the arc length at the neck; head vertices lie ahead of it and body vertices
            // trail behind.
            float start = headAlong - headLength;
            // Sway fades in from 80% of emergence over 0.5 s and fades out in the first 0.2 s of
            // retraction.
            float settle = Mathf.Clamp01((age - delay - emergeTime * 0.8f) / 0.5f)
                * (retracting >= 0f ? 1f - Mathf.Clamp01(retracting / 0.2f) : 1f);
            Vector3 swayBase = swayWay * (swayReach * settle
                * Mathf.Sin((age * 1.1f + phase) * Mathf.PI * 2f));
            path.Sample(start, out Vector3 spine, out Vector3 forwardHere, out Vector3 hintHere);
            Vector3 sideHere = Vector3.Cross(hintHere, -forwardHere);
            Vector3 boundsMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 boundsMax = -boundsMin;
            int count = vertices.Length;
            for (int i = 0; i < count; i++)
            {
                float along = shape.along[i];
                float up = shape.up[i];
                // Jaw vertices rotate about the hinge in the along/up plane by the jaw angle,
                // blended by their jaw weight. A positive angle lowers points in front of the
                // hinge.
                if (shape.jaw[i] > 0f)
                {
                    float fromHingeAlong = shape.hingeAlong - along;
                    float fromHingeUp = up - shape.hingeUp;
                    float turnedAlong = fromHingeAlong * cos + fromHingeUp * sin;
                    float turnedUp = -fromHingeAlong * sin + fromHingeUp * cos;
                    float driven = shape.jaw[i];
                    along = Mathf.Lerp(along, shape.hingeAlong - turnedAlong, driven);
                    up = Mathf.Lerp(up, shape.hingeUp + turnedUp, driven);
                }
                Vector3 at;
                Vector3 forward;
                Vector3 hint;
                Vector3 side;
                float pastNeck;
                // The shape measures along backward from the snout. Vertices ahead of the neck are
                // placed rigidly along the neck tangent, so the head stays straight on curves and
                // can reach past the path's end.
                if (along < shape.neck)
                {
                    side = sideHere;
                    at = spine + forwardHere * ((shape.neck - along) * scale);
                    forward = forwardHere;
                    hint = hintHere;
                    pastNeck = 0f;
                }
                else
                {
                    pastNeck = (along - shape.neck) * scale;
                    // Body vertices follow the path behind the neck, so the body bends with it.
                    path.Sample(start - pastNeck, out at, out forward, out hint);
                    side = Vector3.Cross(hint, -forward);
                }
                // Sway is full at the neck and fades to nothing 0.9 units behind it.
                float weight = 1f - Mathf.SmoothStep(0f, 1f, pastNeck / swayLength);
                Vector3 position = at + side * (shape.side[i] * scale) + hint * (up * scale)
                    + swayBase * weight;
                vertices[i] = position;
                normals[i] = (-forward) * shape.normalAlong[i] + side * shape.normalSide[i]
                    + hint * shape.normalUp[i];
                boundsMin = Vector3.Min(boundsMin, position);
                boundsMax = Vector3.Max(boundsMax, position);
            }
            mesh.vertices = vertices;
            mesh.normals = normals;
            // Bounds are set to the box of the deformed vertices, so culling follows the moving
            // snake.
            mesh.bounds = new Bounds((boundsMin + boundsMax) * 0.5f, boundsMax - boundsMin);
        }

        void OnDestroy()
        {
            // Meshes created at runtime are not freed with their GameObject, so this one is
            // destroyed explicitly.
            if (mesh) Destroy(mesh);
        }
    }
}
