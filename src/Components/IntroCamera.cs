using System.Reflection;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// A short scripted shot that takes over the local player's camera while
    /// they spawn.
    /// </summary>
    /// <remarks>
    /// Giving the rig an override state leaves every other camera decision to
    /// the game; this only substitutes where it puts the camera, framed
    /// around the character's feet.
    /// </remarks>
    public class IntroCamera
    {
        /// <summary>One camera setup; the camera eases from one to the next by time.</summary>
        public struct Shot
        {
            public float time;
            public float yaw;
            public float distance;
            public float height;
            public float look;
            public float fov;

            // Offsets of the framed point, along and across the facing.
            public float ahead;
            public float aside;

            public Shot(float time, float yaw, float distance, float height, float look, float fov = 60f, float ahead = 0f, float aside = 0f)
            {
                this.time = time;
                this.yaw = yaw;
                this.distance = distance;
                this.height = height;
                this.look = look;
                this.fov = fov;
                this.ahead = ahead;
                this.aside = aside;
            }
        }

        private readonly GameObject body;
        private readonly Vector3 feet;
        private readonly Vector3 forward;
        private readonly Shot[] shots;
        private RoR2.CameraRigController rig;
        private Stand stand;
        private bool released;
        private float time;
        private readonly float scale;

        /// <summary>
        /// Between these two distances the framing moves from the model's scale to 1; see
        /// GetCameraState.
        /// </summary>
        private const float scaledUpTo = 4f;
        private const float unscaledFrom = 10f;

        // The fade manager's own alpha, read as well as fadeCount. If the
        // field is missing the check falls back to fadeCount on its own.
        private static readonly FieldInfo fadeAlpha =
            typeof(FadeToBlackManager).GetField("alpha",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        // The rig's own blend source, re-seated on release.
        private static readonly FieldInfo lerpCameraState =
            typeof(RoR2.CameraRigController).GetField("lerpCameraState",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        // Clear enough, rather than exactly 0.
        private const float clearEnough = 0.6f;

        /// <summary>
        /// True once nothing is covering the screen.
        /// </summary>
        public static bool ScreenClear()
        {
            // Any open fade counts as covered, and alpha at or below 0.6 counts as clear. Without
            // the alpha field, fadeCount alone decides.
            if (FadeToBlackManager.fadeCount > 0)
            {
                return false;
            }
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        /// <summary>
        /// A point the camera is eased towards looking at, by trackWeight.
        /// </summary>
        public Vector3 track;
        public float trackWeight;
        public bool unscaled;

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots)
        {
            this.body = body;
            this.feet = feet;
            Vector3 flat = new Vector3(forward.x, 0f, forward.z);
            // The facing is flattened onto the ground plane. A near-vertical facing falls back to
            // world forward so the shot stays defined.
            this.forward = flat.sqrMagnitude > 0.001f ? flat.normalized : Vector3.forward;
            this.shots = shots;
            ModelLocator locator = body ? body.GetComponent<ModelLocator>() : null;
            // The model's height scale, or 1 without a model. It enlarges close framing for bigger
            // models.
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        /// <summary>
        /// Advances the shot time and, until a rig is taken, looks for the
        /// local rig watching this body that has no override yet.
        /// </summary>
        public void Update(float time)
        {
            this.time = time;
            // Once a rig is taken, or after Release, no rig is searched for again.
            if (rig || released)
            {
                return;
            }
            foreach (RoR2.CameraRigController candidate in RoR2.CameraRigController.readOnlyInstancesList)
            {
                // Only a rig aimed at this body, with no override yet, whose viewer currently
                // controls this body, so it is that player's own view.
                if (candidate && candidate.target == body && !candidate.hasOverride && Own(candidate))
                {
                    rig = candidate;
                    // Fading is off for the shot and turned back on in Release.
                    rig.enableFading = false;
                    stand = Stand.Create(this, body);
                    // A zero blend cuts straight to the shot.
                    rig.SetOverrideCam(stand, 0f);
                    return;
                }
            }
        }

        private bool Own(RoR2.CameraRigController candidate)
        {
            CharacterBody viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        public void Release(float blend)
        {
            // Set first so a later Update cannot take a rig again.
            released = true;
            if (rig)
            {
                rig.enableFading = true;
            }

            if (rig && stand && rig.IsOverrideCam(stand))
            {
                // Hand the camera back from the shot's last state, briefly
                // pointed along the facing while the override is cleared, and
                // make that last state the rig's blend source.
                CameraState last = rig.currentCameraState;

                // The seat differs from the last state only in rotation.
                CameraState seat = last;
                seat.rotation = Quaternion.LookRotation(forward);
                rig.currentCameraState = seat;

                rig.SetOverrideCam(null, blend);
                if (lerpCameraState != null)
                {
                    // Written after the override is cleared, so the blend starts from the shot's
                    // last state. If the field is missing, this step is skipped.
                    lerpCameraState.SetValue(rig, last);
                }
                // Restores the last state after the seat rotation was used for clearing.
                rig.currentCameraState = last;
            }
            rig = null;

            // The stand is destroyed even when the rig no longer holds it.
            if (stand)
            {
                Object.Destroy(stand.gameObject);
            }
            stand = null;
        }

        private void GetCameraState(ref CameraState cameraState)
        {
            Shot shot = Sample(time);
            // Close shots scale with the model and wide ones do not. With model scale 2, a
            // distance of 4 or less gives k 2, 10 or more gives 1, and 7 gives 1.5.
            float k = unscaled
                ? 1f
                : Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f, (shot.distance - scaledUpTo) / (unscaledFrom - scaledUpTo)));

            // Cross(up, forward) points to the character's right, so a positive aside moves the
            // framed point right and a positive ahead moves it forward.
            Vector3 lookAt = feet + (forward * shot.ahead + Vector3.Cross(Vector3.up, forward) * shot.aside) * k;
            Vector3 target = lookAt + Vector3.up * shot.look * k;
            // At yaw 0 the camera sits in front of the character, looking back at it. Yaw turns it
            // around the vertical, in degrees.
            Vector3 camera = lookAt + (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height) * k;

            // A sphere cast from the aimed point out to where the camera wants
            // to sit, holding it in front of any world geometry in the way.
            Vector3 line = camera - target;
            float length = line.magnitude;
            if (length > 0.01f && Physics.SphereCast(target, 0.3f, line / length, out RaycastHit blocked, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // The camera is never closer than 0.8 to the aimed point, even when geometry is
                // nearer.
                camera = target + line / length * Mathf.Max(0.8f, blocked.distance);
            }

            // The aimed point eases towards the tracked point.
            if (trackWeight > 0f)
            {
                // Tracking is applied after the wall check, so the camera's position ignores the
                // tracked point.
                target = Vector3.Lerp(target, track, Mathf.Clamp01(trackWeight));
            }

            cameraState.position = camera;
            cameraState.rotation = Quaternion.LookRotation(target - camera);
            cameraState.fov = shot.fov;
        }

        private Shot Sample(float t)
        {
            if (shots.Length == 0)
            {
                // A fixed framing when no shots were given.
                return new Shot(0f, 0f, 6f, 1.2f, 1f);
            }
            // Before the first shot its setup holds, and after the last the last one holds. Shots
            // must be in ascending time order, because the first later shot found is the one
            // blended to.
            if (t <= shots[0].time)
            {
                return shots[0];
            }
            for (int i = 1; i < shots.Length; i++)
            {
                // Smoothstepped, so a change between shots eases in and out.
                if (t < shots[i].time)
                {
                    Shot a = shots[i - 1];
                    Shot b = shots[i];
                    // The 0.001 floor avoids dividing by zero when two shots share a time. Between
                    // shots at 1 and 3, t = 2 gives k 0.5.
                    float k = Mathf.SmoothStep(0f, 1f, (t - a.time) / Mathf.Max(0.001f, b.time - a.time));
                    return new Shot(
                        t,
                        Mathf.Lerp(a.yaw, b.yaw, k),
                        Mathf.Lerp(a.distance, b.distance, k),
                        Mathf.Lerp(a.height, b.height, k),
                        Mathf.Lerp(a.look, b.look, k),
                        Mathf.Lerp(a.fov, b.fov, k),
                        Mathf.Lerp(a.ahead, b.ahead, k),
                        Mathf.Lerp(a.aside, b.aside, k));
                }
            }
            return shots[shots.Length - 1];
        }

        /// <summary>
        /// The override camera provider the rig is given while the shot runs.
        /// It removes itself once the body is gone.
        /// </summary>
        private class Stand : MonoBehaviour, RoR2.ICameraStateProvider
        {
            private IntroCamera owner;
            private GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body)
            {
                // A new root object, not parented to the body.
                Stand stand = new GameObject("IntroCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            private void Update()
            {
                if (!body)
                {
                    // The stand cleans itself up when the body is gone, and Release accepts a
                    // stand that is already destroyed.
                    Destroy(gameObject);
                }
            }

            public void GetCameraState(RoR2.CameraRigController cameraRigController, ref CameraState cameraState)
            {
                owner.GetCameraState(ref cameraState);
            }

            // No looking around and no HUD during the shot; control stays allowed.
            public bool IsUserLookAllowed(RoR2.CameraRigController cameraRigController) { return false; }
            public bool IsUserControlAllowed(RoR2.CameraRigController cameraRigController) { return true; }
            public bool IsHudAllowed(RoR2.CameraRigController cameraRigController) { return false; }
        }
    }
}
