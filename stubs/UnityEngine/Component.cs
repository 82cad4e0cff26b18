// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (plain C#, no engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject ownerObject;
        internal bool awoken, enabledState, started;

        public GameObject gameObject => ownerObject;
        public Transform transform => ownerObject?.transform;

        public override string name
        {
            get { return ownerObject != null ? ownerObject.name : base.name; }
            set
            {
                if (ownerObject != null)
                {
                    ownerObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        // Whether lifecycle calls (OnEnable, Update...) apply: Behaviour uses its enabled flag.
        internal virtual bool LifecycleEnabled => true;

        public Component GetComponent(Type type) => ownerObject.GetComponent(type);
        public T GetComponent<T>() => ownerObject.GetComponent<T>();
        public T[] GetComponents<T>() => ownerObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => ownerObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => ownerObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => ownerObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (ownerObject != null)
                {
                    Engine.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && ownerObject != null && ownerObject.activeInHierarchy;

        internal override bool LifecycleEnabled => enabledFlag;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
