using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace KabutoMod.Modules
{
    // The body's state machines and the master that plays the body.
    public static class Prefabs
    {
        // The game's monster master that the mod's masters are copied from.
        const string monsterMaster = "RoR2/Base/Commando/CommandoMonsterMaster.prefab";

        // Removes every state machine, and every reference that the body's death, its stun and
        // its network sync keep to them.
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(machine, true);

            NetworkStateMachine network = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (network) network.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death)
            {
                death.deathStateMachine = null;
                death.idleStateMachine = new EntityStateMachine[0];
            }

            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt)
            {
                hurt.targetStateMachine = null;
                hurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        // The body's main machine: the one that dies and gets stunned.
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.deathStateMachine = machine;
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.targetStateMachine = machine;
            return machine;
        }

        // Another machine, idling until a skill runs on it; it goes idle when the body dies or
        // is stunned.
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.idleStateMachine = Append(death.idleStateMachine, machine);
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.idleStateMachine = Append(hurt.idleStateMachine, machine);
            return machine;
        }

        static EntityStateMachine NewMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            NetworkStateMachine network = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (network) network.stateMachines = Append(network.stateMachines, machine);
            return machine;
        }

        static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            return (machines ?? new EntityStateMachine[0]).Where(m => m).Append(machine).ToArray();
        }

        // A registered copy of the game's monster master that spawns this body, with no skill
        // drivers of its own: the caller adds those it wants.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject original = Asset.LoadGameAsset<GameObject>(monsterMaster);
            if (!original) return null;
            GameObject master = PrefabAPI.InstantiateClone(original, masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
                UnityEngine.Object.DestroyImmediate(driver, true);
            Content.AddMasterPrefab(master);
            return master;
        }
    }
}
