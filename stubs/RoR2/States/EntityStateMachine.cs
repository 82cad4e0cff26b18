// Stand-in for the game (RoR2): entity state machines, state types and interrupt priorities (plain C#).
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    // A state class kept by its name, so prefabs and their copies carry it as plain data.
    [Serializable]
    public struct SerializableEntityStateType
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();

        string _typeName;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = null;
            this.stateType = stateType;
        }

        public Type stateType
        {
            // Resolves a name only if this property's setter stored it earlier in the same
            // process, through the shared locked table, so a name filled in any other way gives
            // null; the game's struct resolves its stored name with Type.GetType instead.
            get
            {
                lock (known)
                {
                    return _typeName != null && known.TryGetValue(_typeName, out Type type) ? type : null;
                }
            }
            set
            {
                _typeName = value != null && value.IsSubclassOf(typeof(EntityState)) ? value.AssemblyQualifiedName : null;
                if (_typeName != null)
                {
                    lock (known)
                    {
                        known[_typeName] = value;
                    }
                }
            }
        }

        internal EntityState Instantiate()
        {
            Type type = stateType;
            return type != null && !type.IsAbstract ? (EntityState)Activator.CreateInstance(type) : null;
        }
    }
}

namespace RoR2
{
    // Runs one state at a time: OnEnter/OnExit on changes, FixedUpdate/Update each tick.
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName = "";
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        [NonSerialized]
        EntityState current;
        [NonSerialized]
        EntityState pending;
        [NonSerialized]
        bool started;

        public EntityState state
        {
            get { return current; }
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject)
            {
                return null;
            }
            foreach (var machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine && machine.customName == customName)
                {
                    return machine;
                }
            }
            return null;
        }

        void Awake()
        {
            current = new Uninitialized { outer = this };
            pending = null;
            started = false;
        }

        void Start()
        {
            started = true;
            if (pending != null)
            {
                SetState(pending);
            }
            else if (current == null || current is Uninitialized)
            {
                EntityState first = initialStateType.Instantiate() ?? mainStateType.Instantiate();
                SetState(first ?? new Idle());
            }
        }

        public void SetState(EntityState newState)
        {
            if (newState == null)
            {
                return;
            }
            pending = null;
            newState.outer = this;
            EntityState old = current;
            current = newState;
            if (old != null)
            {
                old.OnExit();
            }
            if (current == newState)
            {
                newState.OnEnter();
            }
        }

        // Applied at the next tick of the machine.
        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null)
            {
                return;
            }
            newNextState.outer = this;
            pending = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(mainStateType.Instantiate() ?? new Idle());
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState target = pending ?? current;
            return target == null || target.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState()
        {
            return pending != null;
        }

        public bool IsInMainState()
        {
            return current != null && current.GetType() == mainStateType.stateType;
        }

        void FixedUpdate()
        {
            if (!started)
            {
                return;
            }
            if (pending != null)
            {
                SetState(pending);
            }
            if (current != null)
            {
                current.FixedUpdate();
            }
        }

        void Update()
        {
            if (started && current != null)
            {
                current.Update();
            }
        }

        void OnDestroy()
        {
            EntityState old = current;
            current = null;
            pending = null;
            if (old != null)
            {
                old.OnExit();
            }
        }
    }

    // Lists the machines of a body that the network would carry (one host here, so nothing is sent).
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }
}
