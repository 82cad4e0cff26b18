using HG;
using KabutoMod.Survivors.Kabuto;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    // The dragon: its rig is driven instead of animated. Each bone rides in
    // a frame of its own along the path chosen in HakugekiPath, the body
    // waving behind the head; when the path is over it bursts.

    public class HakugekiDragon : MonoBehaviour
    {
        // The wave: sinusoidal in rest-pose body lengths behind the head and in
        // time, perpendicular to the travel, tapering to the tail and
        // flattening as the figure spins up.
        private const float waveSize = 0.35f;
        /// <summary>
        /// The phase per body length behind the head is 0.5 × 2π × 0.25 = π/4 radians, so one full
        /// wave spans 8 units of rest-pose length.
        /// </summary>
        private const float waveDensity = 0.5f;
        /// <summary>
        /// Radians of phase per unit of path.age.
        /// </summary>
        private const float waveSpeed = 12f;
        // The stretch over which a bone still behind the cast point grows in.
        private const float emerge = 1.5f;

        private HakugekiPath path;
        private float clock;
        private bool burst;

        private readonly List<Bone> bones = new List<Bone>();
        private readonly List<Transform[]> whiskers = new List<Transform[]>();
        // Each whisker link's rest place under its parent, as found.
        private readonly Dictionary<Transform, Vector3> whiskerRest = new Dictionary<Transform, Vector3>();

        private Renderer orb;       // the bright core of the mesh
        private Transform orbLight; // and a point light at it

        private struct Bone
        {
            public Transform frame;
            public float behind;
            public Quaternion restInverse;
            public Vector3 restScale;
        }

        private void Start()
        {
            Vector3 origin = transform.position;
            Vector3 direction = transform.forward;
            // Without effect data the path runs from here to a point 20 units ahead.
            Vector3 hold = origin + direction * 20f;
            CharacterBody target = null;
            EffectComponent payload = GetComponent<EffectComponent>();
            if (payload && payload.effectData != null)
            {
                origin = payload.effectData.origin;
                hold = payload.effectData.start;

                direction = payload.effectData.rotation * Vector3.forward;
                // Locked on, it starts from that body.
                GameObject hit = payload.effectData.ResolveNetworkedObjectReference();
                target = hit ? hit.GetComponent<CharacterBody>() : null;
            }
            // The path takes the values read above, before the transform below is reset.
            path = new HakugekiPath(origin, direction, target, hold);

            // The effect carries this to wherever it lands.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            Transform body = transform.childCount > 0 ? transform.GetChild(0) : null;
            Animator animator = body ? body.GetComponent<Animator>() : null;
            if (animator)
            {
                // The frames now carry the bones; a running animator would write over them.
                animator.enabled = false;
            }
            if (body)
            {
                // This is set before RigBones, so the rest positions, the behind distances and
                // each frame's scale include it.
                body.localScale = Vector3.one * KabutoStaticValues.dragonScale;
            }
            LightOrb();
            FindWhiskers();

            if (body)
            {
                RigBones(body);
            }
            // The dragon is posed once here, so its first drawn frame is already on the path.
            Place();
        }

        // The orb: each _01 submesh made to glow, with a point light of its colour.
        private void LightOrb()
        {
            foreach (Renderer mesh in GetComponentsInChildren<Renderer>(true))
            {
                if (mesh.name.EndsWith("_01"))
                {
                    orb = mesh;

                    // Reading .material gives this renderer its own instance, which OnDestroy
                    // releases.
                    Material material = mesh.material;
                    Color core = new Color(0.75f, 0.45f, 1f);
                    material.SetColor("_Color", core);
                    // Components above 1 push the emission past plain white.
                    material.SetColor("_EmColor", new Color(1.4f, 0.6f, 2.4f));
                    material.SetFloat("_EmPower", 2.5f);

                    Light light = new GameObject("OrbLight").AddComponent<Light>();
                    // The light is parented to the effect, so the delayed Destroy takes it too.
                    light.transform.SetParent(transform, false);
                    light.type = LightType.Point;
                    light.color = core;
                    light.range = 5f;
                    light.intensity = 3f;
                    light.shadows = LightShadows.None;
                    orbLight = light.transform;
                }
            }
        }

        // The whisker chains, by name: six bones per side, left before right.
        private static readonly string[] whiskerSides = { "l", "r" };

        // How much of each whisker link's reach from its root is kept.
        private const float whiskerKept = 0.15f;

        private void FindWhiskers()
        {
            Transform[] all = GetComponentsInChildren<Transform>(true);
            foreach (string side in whiskerSides)
            {
                // Slot k - 1 holds the link named bone0k. A link not found stays null, and
                // LateUpdate skips it.
                Transform[] chain = new Transform[6];
                foreach (Transform candidate in all)
                {
                    // Only the text after "bone0" is parsed, so a name with anything after its
                    // digit is left out.
                    int start = candidate.name.IndexOf(
                        $"{side} mustache bone0", System.StringComparison.Ordinal);
                    if (start >= 0
                        && int.TryParse(candidate.name.Substring(start + $"{side} mustache bone0".Length), out int index)
                        && index >= 1 && index <= 6)
                    {
                        chain[index - 1] = candidate;
                    }
                }
                // A chain is kept only if its root link was found.
                if (chain[0])
                {
                    whiskers.Add(chain);
                    foreach (Transform link in chain)
                    {
                        if (link)
                        {
                            whiskerRest[link] = link.localPosition;
                        }
                    }
                }
            }
        }

        // A frame for each of the head and spine bones, each bone carried
        // in its frame at its rest pose, so the skinned mesh follows them.
        private void RigBones(Transform body)
        {
            // The head bone and the spine bones, ordered from the head to
            // the tail by how far forward they sit.
            List<Transform> rig = new List<Transform>();
            foreach (Transform bone in body.GetComponentsInChildren<Transform>(true))
            {
                if (bone.name.EndsWith("head bone01")
                    || System.Text.RegularExpressions.Regex.IsMatch(bone.name, @"spine bone\d+$"))
                {
                    rig.Add(bone);
                }
            }
            // With fewer than three bones nothing is rigged, bones stays empty, and Place moves
            // nothing.
            if (rig.Count < 3)
            {
                return;
            }
            // The sort is descending by local z, so index 0 is the head.
            rig.Sort((x, y) => transform.InverseTransformPoint(y.position).z
                .CompareTo(transform.InverseTransformPoint(x.position).z));

            // The rest pose: positions, rotations under the holder, and
            // each bone's scale down from the holder.
            List<Vector3> positions = new List<Vector3>();
            List<Quaternion> rotations = new List<Quaternion>();
            List<float> sizes = new List<float>();
            foreach (Transform bone in rig)
            {
                positions.Add(transform.InverseTransformPoint(bone.position));
                rotations.Add(Quaternion.Inverse(body.rotation) * bone.rotation);
                float size = 1f;
                // This is the bone's scale relative to the holder, excluding the holder's own
                // scale, and it uses x only. Parents at 2 and 0.5 give 1.
                for (Transform up = bone; up && up != body; up = up.parent)
                {
                    size *= up.localScale.x;
                }
                sizes.Add(size);
            }

            // A frame per bone at the holder's scale, the bone reset into it.

            float head = positions[0].z;
            for (int i = 0; i < rig.Count; i++)
            {
                // Each end bone uses itself as its missing neighbour, and coincident points fall
                // back to forward.
                Vector3 ahead = positions[Mathf.Max(0, i - 1)];
                Vector3 behind = positions[Mathf.Min(positions.Count - 1, i + 1)];
                Vector3 spineward = (ahead - behind).sqrMagnitude > 1e-4f
                    ? (ahead - behind).normalized : Vector3.forward;
                // This is the up for LookRotation. It is degenerate when the spine runs along x,
                // hence the fallback to world up.
                Vector3 flat = Vector3.Cross(spineward, Vector3.right);

                Transform frame = new GameObject("Frame" + i).transform;
                frame.SetParent(transform, false);
                // The world position is taken before the bone is reparented without keeping its
                // world pose.
                frame.position = rig[i].position;
                frame.rotation = Quaternion.identity;
                // Frame scale (1.25) times sizes[i] gives each bone the world scale it had under
                // the holder.
                frame.localScale = body.localScale;
                rig[i].SetParent(frame, false);
                rig[i].localPosition = Vector3.zero;
                // restInverse cancels the rest spine direction, so when the facing matches it, the
                // frame leaves this pose as set.
                rig[i].localRotation = rotations[i];
                rig[i].localScale = Vector3.one * sizes[i];

                bones.Add(new Bone
                {
                    frame = frame,
                    behind = head - positions[i].z,
                    // Undoes the spine's own direction at the rest pose.
                    restInverse = Quaternion.Inverse(
                        Quaternion.LookRotation(spineward,
                            flat.sqrMagnitude > 1e-4f ? flat : Vector3.up)),
                    restScale = body.localScale,
                });
            }

            // The trail and body pieces without a renderer of their own
            // follow the head.
            foreach (Transform child in body.GetComponentsInChildren<Transform>(true))
            {
                if (child.name.EndsWith("hgj00_trall") || child.name.EndsWith("hgj00_body"))
                {
                    if (!child.GetComponent<Renderer>())
                    {
                        // Passing true keeps each piece's world pose at the moment it is attached
                        // to the head frame.
                        child.SetParent(bones[0].frame, true);
                    }
                }
            }
        }

        private void Update()
        {
            // After the burst nothing more is stepped or placed. The path is null only before
            // Start.
            if (burst || path == null)
            {
                return;
            }

            // The path steps at a fixed rate of 60 a second.
            clock += Time.deltaTime;
            // At 30 fps this takes two steps a frame; any remainder carries to the next frame. No
            // more steps are taken once the path is over.
            while (clock >= HakugekiPath.dt && !path.over)
            {
                clock -= HakugekiPath.dt;
                path.Step();
            }
            // The dragon is placed in the final frame too, so the burst happens at its last pose.
            Place();

            if (!path.over)
            {
                return;
            }
            burst = true;

            if (KabutoAssets.hakugekiBurstEffect)
            {
                // The final false keeps this spawn local rather than sending it over the network.
                EffectManager.SpawnEffect(KabutoAssets.hakugekiBurstEffect, new EffectData
                {
                    origin = path.center,
                    scale = 8.25f,
                }, false);
            }

            // Everything off at once, then away.
            foreach (Renderer mesh in GetComponentsInChildren<Renderer>(true))
            {
                // Everything is hidden at once, because the Destroy below waits 0.1 s.
                mesh.enabled = false;
            }
            if (orbLight)
            {
                orbLight.gameObject.SetActive(false);
            }
            Destroy(gameObject, 0.1f);
        }

        // Each bone rides at its own distance behind the head along the
        // travel and wavers: a travelling sine perpendicular to the travel,
        // tapering to the tail, easing in while it emerges and flattening
        // as the figure spins up.

        private void Place()
        {
            float length = path.Length;
            foreach (Bone bone in bones)
            {
                // The path point that far behind the head.
                float distance = length - bone.behind;
                // The path lookup is clamped at the start. The unclamped negative distance still
                // drives the emerge taper and the grow.
                path.At(Mathf.Max(0f, distance), out Vector3 point, out Vector3 facing);

                // The wave: its own frame, whose up is as close to world up as
                // the travel allows, then a phase that advances with time.
                Vector3 across = Vector3.Cross(Vector3.up, facing);
                // A vertical facing makes the cross product nearly zero, so right is used instead.
                if (across.sqrMagnitude < 1e-4f)
                {
                    across = Vector3.right;
                }
                across.Normalize();
                Vector3 up = Vector3.Cross(facing, across).normalized;
                // The head (behind 0) never waves; a bone 2 or more back gets the full wave. A
                // SpinShare of 1/3 or more gives 0.2, since Lerp clamps.
                float taper = Mathf.Clamp01(bone.behind / 2f)   // grows to the tail
                    * Mathf.Clamp01(distance / 2f)              // flat while it emerges
                    * Mathf.Lerp(1f, 0.2f, path.SpinShare * 3f);// flat when it spins
                float phase = bone.behind * waveDensity * Mathf.PI * 2f * 0.25f - path.age * waveSpeed;
                // The wave traces an ellipse: 0.35 across and 0.14 up at full taper.
                point += (across * Mathf.Sin(phase) + up * (0.4f * Mathf.Cos(phase))) * (waveSize * taper);

                // Grown in while still behind the cast point, and shrunk
                // somewhat as it closes in.
                float grow = distance < 0f ? Mathf.Clamp01(1f + distance / emerge) : 1f;
                // A CloseShare of 1 scales the bone to 0.75.
                grow *= Mathf.Lerp(1f, 0.75f, path.CloseShare);

                bone.frame.position = point;
                // At the rest facing this frame rotation is identity, so the bone keeps its rest
                // pose.
                bone.frame.rotation = Quaternion.LookRotation(facing, up) * bone.restInverse;
                // The floor keeps the frame's scale from ever reaching zero.
                bone.frame.localScale = bone.restScale * Mathf.Max(0.02f, grow);
            }
        }

        // The whiskers: each link pulled in toward its chain's root, keeping
        // a part of its reach; then the orb light follows the orb.
        void LateUpdate()
        {
            foreach (Transform[] links in whiskers)
            {
                if (links[0] == null)
                {
                    continue;
                }

                // Each link is first put back at rest: with the animator off nothing else does,
                // and each frame would pull it in again.
                foreach (Transform link in links)
                {
                    if (link != null)
                    {
                        link.localPosition = whiskerRest[link];
                    }
                }
                Vector3 anchor = links[0].position;
                // All links are read before any is moved, so moving one link cannot change the
                // reading of a later link that hangs under it.
                Vector3[] measured = new Vector3[links.Length];
                for (int i = 1; i < links.Length; i++)
                {
                    // A missing link reads as sitting at the root.
                    measured[i] = links[i] != null
                        ? links[i].position : anchor;
                }

                for (int i = 1; i < links.Length; i++)
                {
                    Transform link = links[i];
                    if (link == null)
                    {
                        continue;
                    }
                    // A link 2 units from its root ends 0.3 away.
                    link.position = anchor + (measured[i] - anchor) * whiskerKept;
                }
            }

            if (orb && orbLight)
            {
                // The light follows the orb here, after Place has moved the bones this frame.
                orbLight.position = orb.bounds.center;
                Light light = orbLight.GetComponent<Light>();
                if (light && path != null)
                {
                    // As SpinShare goes from 0 to 1, intensity rises from 3 to 12 and range from 5
                    // to 10.
                    light.intensity = Mathf.Lerp(3f, 12f, path.SpinShare);
                    light.range = Mathf.Lerp(5f, 10f, path.SpinShare);
                }
            }
        }

        private void OnDestroy()
        {
            // Our own instance of the material.
            if (orb && orb.material)
            {
                // This releases the instance created by the .material read in LightOrb.
                Destroy(orb.material);
            }
        }
    }
}
