// Stand-in for the game (RoR2): the stand-in-only host entry that boots the game, shows character select, runs a stage with the local player and spawns characters.
using System;
using System.Collections.Generic;
using RoR2.ContentManagement;
using RoR2.SurvivorMannequins;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    /// <summary>Stand-in only: what the real game's boot, lobby and stage do for the local player.</summary>
    public static class Host
    {
        public class PlayerInput
        {
            public Vector3 move;
            public Vector3 aimDirection = Vector3.forward;
            public bool skill1, skill2, skill3, skill4, jump, sprint;
        }

        public static CharacterMaster player { get; private set; }
        public static PlayerInput input = new PlayerInput();
        public static NetworkUser localUser { get; private set; }
        public static CameraRigController cameraRig { get; private set; }
        public static HUD hud { get; private set; }

        static bool booted;
        static SurvivorMannequinSlotController slot;
        static HashSet<GameObject> beforeRun;

        /// <summary>Registers the base assets, loads the plugins, collects every content pack into the catalogs, then runs RoR2Application.onLoad (once).</summary>
        public static void Boot(Action loadPlugins)
        {
            RoR2Application.Ensure();
            if (booted) return;
            booted = true;
            Physics.gravity = new Vector3(0f, -30f, 0f);
            var baseContent = new BaseAssets();
            loadPlugins?.Invoke();
            ContentManager.LoadAll(baseContent);
            RoR2Application.FinishLoad();
        }

        static NetworkUser EnsureLocalUser()
        {
            if (localUser) return localUser;
            var go = new GameObject("NetworkUser");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<NetworkLoadout>();
            localUser = go.AddComponent<NetworkUser>();
            localUser.localUser = LocalUserManager.GetFirstLocalUser();
            localUser.localUser.currentNetworkUser = localUser;
            return localUser;
        }

        static SurvivorDef Survivor(string bodyName)
        {
            GameObject body = BodyCatalog.FindBodyPrefab(bodyName);
            return body ? SurvivorCatalog.FindSurvivorDefFromBody(body) : null;
        }

        /// <summary>The lobby's mannequin slot showing that survivor's display prefab; returns the shown object.</summary>
        public static GameObject ShowCharacterSelect(string bodyName)
        {
            RoR2Application.Ensure();
            NetworkUser user = EnsureLocalUser();
            if (!slot)
            {
                slot = new GameObject("SurvivorMannequinSlot").AddComponent<SurvivorMannequinSlotController>();
                slot.networkUser = user;
            }
            slot.currentSurvivorDef = Survivor(bodyName);
            return slot.mannequinInstanceTransform ? slot.mannequinInstanceTransform.gameObject : null;
        }

        /// <summary>A run and its stage, then the local player's master and body, camera rig and HUD.</summary>
        public static CharacterMaster StartRun(string bodyName)
        {
            RoR2Application.Ensure();
            if (Run.instance) EndRun();
            if (slot) UnityEngine.Object.DestroyImmediate(slot.gameObject);
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab) throw new ArgumentException("No body named " + bodyName);
            NetworkUser user = EnsureLocalUser();
            beforeRun = new HashSet<GameObject>();
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) beforeRun.Add(go.transform.root.gameObject);
            input = new PlayerInput();

            new GameObject("Run").AddComponent<Run>();
            var ground = new GameObject("Ground");
            ground.layer = LayerIndex.world.intVal;
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
            // One wall, its face 20 m to the side of the start and 10 m high.
            var wall = new GameObject("Wall");
            wall.layer = LayerIndex.world.intVal;
            wall.transform.position = new Vector3(30f, 5f, 0f);
            wall.AddComponent<BoxCollider>().size = new Vector3(20f, 10f, 20f);
            Stage stage = new GameObject("Stage").AddComponent<Stage>();
            stage.Begin();

            GameObject masterObject = UnityEngine.Object.Instantiate(BaseAssets.playerMaster);
            masterObject.name = "CommandoMaster";
            player = masterObject.GetComponent<CharacterMaster>();
            player.bodyPrefab = bodyPrefab;
            player.teamIndex = TeamIndex.Player;
            user.networkLoadout.CopyLoadout(player.loadout);
            player.playerCharacterMasterController.networkUser = user;
            user.master = player;
            player.SpawnBody(Vector3.up * CharacterMaster.FootOffset(bodyPrefab), Quaternion.identity);

            new GameObject("FadeToBlackManager").AddComponent<FadeToBlackManager>();
            FadeToBlackManager.CoverScreen();
            var rigObject = new GameObject("Main Camera");
            rigObject.AddComponent<Camera>();
            cameraRig = rigObject.AddComponent<CameraRigController>();
            cameraRig.viewer = user;
            cameraRig.target = player.GetBody() ? player.GetBody().gameObject : null;
            user.localUser.cameraRigController = cameraRig;
            var hudObject = new GameObject("HUDSimple", typeof(RectTransform));
            hud = hudObject.AddComponent<HUD>();
            hud.cameraRigController = cameraRig;
            return player;
        }

        /// <summary>The run's next stage: a new stage begun, then the player's body placed at the start.</summary>
        public static void NextStage()
        {
            if (Stage.instance) UnityEngine.Object.DestroyImmediate(Stage.instance.gameObject);
            new GameObject("Stage").AddComponent<Stage>().Begin();
            CharacterBody body = player ? player.GetBody() : null;
            if (!body) return;
            body.transform.position = Vector3.up * CharacterMaster.FootOffset(player.bodyPrefab);
            if (body.characterMotor) body.characterMotor.velocity = Vector3.zero;
        }

        /// <summary>Ends the run: Run.onRunDestroyGlobal, then everything the run created is destroyed.</summary>
        public static void EndRun()
        {
            if (Run.instance) UnityEngine.Object.DestroyImmediate(Run.instance.gameObject);
            if (beforeRun != null)
            {
                foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                {
                    GameObject root = go.transform.root.gameObject;
                    if (root && !beforeRun.Contains(root)) UnityEngine.Object.DestroyImmediate(root);
                }
            }
            beforeRun = null;
            player = null;
            cameraRig = null;
            hud = null;
            if (localUser) localUser.master = null;
        }

        static CharacterMaster Spawn(GameObject masterPrefab, GameObject bodyPrefab, Vector3 footPosition, TeamIndex team)
        {
            GameObject masterObject = UnityEngine.Object.Instantiate(masterPrefab);
            masterObject.name = masterPrefab.name;
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            master.SpawnBody(footPosition + Vector3.up * CharacterMaster.FootOffset(bodyPrefab), Quaternion.identity);
            return master;
        }

        /// <summary>A monster of the given kind ("normal", "elite", "boss") standing at the position.</summary>
        public static CharacterMaster SpawnMonster(string kind, Vector3 position)
        {
            GameObject prefab = kind == "boss" ? BaseAssets.bossMaster : kind == "elite" ? BaseAssets.eliteMaster : kind == "normal" ? BaseAssets.normalMaster : null;
            if (!prefab) throw new ArgumentException("No monster kind " + kind);
            CharacterMaster master = Spawn(prefab, prefab.GetComponent<CharacterMaster>().bodyPrefab, position, TeamIndex.Monster);
            if (kind == "elite" && master.GetBody()) master.GetBody().AddBuff(RoR2Content.Buffs.AffixRed);
            return master;
        }

        /// <summary>An AI character with the named body (its own AI master when one is registered) standing at the position.</summary>
        public static CharacterMaster SpawnBody(string bodyName, Vector3 position, TeamIndex team)
        {
            BodyIndex index = BodyCatalog.FindBodyIndex(bodyName);
            GameObject bodyPrefab = BodyCatalog.GetBodyPrefab(index);
            if (!bodyPrefab) throw new ArgumentException("No body named " + bodyName);
            GameObject masterPrefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindAiMasterIndexForBody(index));
            return Spawn(masterPrefab ? masterPrefab : BaseAssets.genericAiMaster, bodyPrefab, position, team);
        }

        public static void Advance(float seconds)
        {
            Engine.Advance(seconds);
        }
    }
}
