// Stand-in for the game (RoR2): the application object (onLoad after the catalogs, onFixedUpdate every fixed step), the run and the stage.
using System;
using UnityEngine;

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; private set; }

        public static event Action onLoad;
        public static event Action onFixedUpdate;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        private void FixedUpdate()
        {
            onFixedUpdate?.Invoke();
        }

        internal static void Ensure()
        {
            if (instance) return;
            var go = new GameObject("RoR2Application");
            DontDestroyOnLoad(go);
            go.AddComponent<RoR2Application>();
            go.AddComponent<Console>();
        }

        internal static void FinishLoad()
        {
            onLoad?.Invoke();
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunDestroyGlobal;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
            onRunDestroyGlobal?.Invoke(this);
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        public static event Action<Stage> onServerStageBegin;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        // The stage begins on the server: listeners first, then the players are spawned by the host.
        internal void Begin()
        {
            onServerStageBegin?.Invoke(this);
        }
    }
}
