// Stand-in for the game (RoR2): the camera rig (a follow camera, or an override provider asked for its state each frame, blended), camera state and the fade to black.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;

        public static CameraState Lerp(ref CameraState a, ref CameraState b, float t)
        {
            return new CameraState
            {
                position = Vector3.Lerp(a.position, b.position, t),
                rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
                fov = Mathf.Lerp(a.fov, b.fov, t)
            };
        }
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    /// <summary>Follows its target from behind along the aim, unless an override provider gives the state; a change of provider blends over its duration.</summary>
    public class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        public GameObject target;
        public NetworkUser viewer;
        public Camera sceneCam;
        public bool enableFading = true;
        public CameraState currentCameraState = new CameraState { rotation = Quaternion.identity, fov = 60f };

        CameraState lerpCameraState;
        ICameraStateProvider overrideCam;
        float overrideCamLerpDuration;
        float overrideCamLerpTimer;

        public bool hasOverride => OverrideAlive();
        public bool isControlAllowed => !OverrideAlive() || overrideCam.IsUserControlAllowed(this);
        public bool isHudAllowed => target && (!OverrideAlive() || overrideCam.IsHudAllowed(this));

        private void Awake()
        {
            sceneCam = GetComponent<Camera>();
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        bool OverrideAlive()
        {
            if (overrideCam is Object o && !o) overrideCam = null;
            return overrideCam != null;
        }

        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            if (newOverrideCam == overrideCam) return;
            overrideCam = newOverrideCam;
            lerpCameraState = currentCameraState;
            overrideCamLerpDuration = lerpDuration;
            overrideCamLerpTimer = 0f;
        }

        public bool IsOverrideCam(ICameraStateProvider testOverrideCam)
        {
            return OverrideAlive() && overrideCam == testOverrideCam;
        }

        private void LateUpdate()
        {
            if (!target && viewer && viewer.GetCurrentBody()) target = viewer.GetCurrentBody().gameObject;
            CameraState desired = currentCameraState;
            if (OverrideAlive()) overrideCam.GetCameraState(this, ref desired);
            else if (target) desired = Follow();
            overrideCamLerpTimer += Time.deltaTime;
            float t = overrideCamLerpDuration > 0f ? Mathf.Clamp01(overrideCamLerpTimer / overrideCamLerpDuration) : 1f;
            currentCameraState = t < 1f ? CameraState.Lerp(ref lerpCameraState, ref desired, t) : desired;
            transform.position = currentCameraState.position;
            transform.rotation = currentCameraState.rotation;
            if (sceneCam) sceneCam.fieldOfView = currentCameraState.fov;
        }

        // Behind and above the target, looking along its aim.
        CameraState Follow()
        {
            CharacterBody body = target.GetComponent<CharacterBody>();
            InputBankTest bank = target.GetComponent<InputBankTest>();
            Vector3 pivot = (body ? body.corePosition : target.transform.position) + Vector3.up * 1.5f;
            Vector3 aim = bank && bank.aimDirection.sqrMagnitude > 0.0001f ? bank.aimDirection.normalized : target.transform.forward;
            // The camera sits six units behind a pivot 1.5 above the body's core, along its aim,
            // with no check against level geometry. The game's camera rig pulls in when walls
            // block the view.
            Vector3 position = pivot - aim * 6f;
            return new CameraState { position = position, rotation = Quaternion.LookRotation(aim), fov = 60f };
        }
    }

    /// <summary>The screen's cover: opaque while any fade is requested, clearing otherwise.</summary>
    public class FadeToBlackManager : MonoBehaviour
    {
        public static int fadeCount;
        static float alpha;
        const float fadeSpeed = 2f;

        internal static void CoverScreen()
        {
            alpha = 1f;
        }

        private void Update()
        {
            float goal = fadeCount > 0 ? 1f : 0f;
            alpha = Mathf.MoveTowards(alpha, goal, Time.unscaledDeltaTime * fadeSpeed);
        }
    }
}
