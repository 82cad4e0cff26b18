// Stand-in for the game (RoR2): CharacterMaster (spawning its body, team, lives, death), Inventory, minion ownership, deployables and MasterSummon.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    /// <summary>The persistent part of a character: it spawns and respawns the body and keeps team, items and loadout.</summary>
    public class CharacterMaster : MonoBehaviour
    {
        static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instancesList.AsReadOnly();

        public GameObject bodyPrefab;
        public bool destroyOnBodyDeath = true;
        public bool isBoss;
        public Loadout loadout = new Loadout();
        [SerializeField] TeamIndex _teamIndex = TeamIndex.None;

        GameObject bodyInstanceObject;
        float extraLifeTimer = -1f;
        Vector3 deathFootPosition;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                _teamIndex = value;
                TeamComponent team = bodyInstanceObject ? bodyInstanceObject.GetComponent<TeamComponent>() : null;
                if (team) team.teamIndex = value;
            }
        }

        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        public CharacterBody GetBody()
        {
            return bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        }

        /// <summary>Creates the body from bodyPrefab, links it to this master and puts it into its preferred initial state.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            CharacterBody old = GetBody();
            if (old && old.healthComponent && old.healthComponent.alive) DestroyBody();
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            bodyObject.name = bodyPrefab.name;
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            bodyInstanceObject = bodyObject;
            if (body)
            {
                body.masterObject = gameObject;
                TeamComponent team = bodyObject.GetComponent<TeamComponent>();
                if (team) team.teamIndex = _teamIndex;
                ApplyLoadout(body);
                EntityStateMachine machine = EntityStateMachine.FindByCustomName(bodyObject, "Body");
                EntityState initial = EntityStateCatalog.InstantiateState(body.preferredInitialStateType);
                if (machine && initial != null) machine.SetState(initial);
            }
            return body;
        }

        // The loadout's skill variants for this body replace the default skills.
        void ApplyLoadout(CharacterBody body)
        {
            GenericSkill[] skills = body.GetComponents<GenericSkill>();
            for (int i = 0; i < skills.Length; i++)
            {
                uint variant = loadout.bodyLoadoutManager.GetSkillVariant(body.bodyIndex, i);
                var family = skills[i].skillFamily;
                if (variant > 0 && family && variant < family.variants.Length) skills[i].SetBaseSkill(family.variants[variant].skillDef);
            }
        }

        /// <summary>A new body at the given foot position (the body's centre raised by half its capsule).</summary>
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            if (!bodyPrefab) return null;
            extraLifeTimer = -1f;
            DestroyBody();
            return SpawnBody(footPosition + Vector3.up * FootOffset(bodyPrefab), rotation);
        }

        internal static float FootOffset(GameObject bodyPrefab)
        {
            CapsuleCollider capsule = bodyPrefab ? bodyPrefab.GetComponent<CapsuleCollider>() : null;
            return capsule ? capsule.height * 0.5f - capsule.center.y : 0f;
        }

        public void DestroyBody()
        {
            if (bodyInstanceObject) Destroy(bodyInstanceObject);
            bodyInstanceObject = null;
        }

        /// <summary>Called when the body dies: an extra life brings it back after two seconds, otherwise the master goes if it should.</summary>
        public void OnBodyDeath(CharacterBody body)
        {
            if (!body || body.gameObject != bodyInstanceObject) return;
            deathFootPosition = body.footPosition;
            if (UseLife(RoR2Content.Items.ExtraLife, RoR2Content.Items.ExtraLifeConsumed) || UseLife(DLC1Content.Items.ExtraLifeVoid, DLC1Content.Items.ExtraLifeVoidConsumed))
                extraLifeTimer = 2f;
            else if (destroyOnBodyDeath) Destroy(gameObject, 1f);
        }

        bool UseLife(ItemDef life, ItemDef consumed)
        {
            Inventory items = inventory;
            if (!items || items.GetItemCount(life) <= 0) return false;
            items.RemoveItem(life);
            items.GiveItem(consumed);
            return true;
        }

        public bool IsDeadAndOutOfLivesServer()
        {
            CharacterBody body = GetBody();
            bool dead = !body || !body.healthComponent || !body.healthComponent.alive;
            Inventory items = inventory;
            bool lives = items && (items.GetItemCount(RoR2Content.Items.ExtraLife) > 0 || items.GetItemCount(DLC1Content.Items.ExtraLifeVoid) > 0);
            return dead && !lives && extraLifeTimer < 0f;
        }

        private void FixedUpdate()
        {
            if (extraLifeTimer < 0f) return;
            extraLifeTimer -= Time.fixedDeltaTime;
            if (extraLifeTimer < 0f)
            {
                extraLifeTimer = -1f;
                Respawn(deathFootPosition, Quaternion.identity, true);
            }
        }
    }

    /// <summary>Item stacks of a master.</summary>
    public class Inventory : MonoBehaviour
    {
        public static readonly Func<ItemIndex, bool> defaultItemCopyFilterDelegate = DefaultItemCopyFilter;

        int[] itemStacks = new int[0];

        static bool DefaultItemCopyFilter(ItemIndex itemIndex)
        {
            ItemDef def = ItemCatalog.GetItemDef(itemIndex);
            return def && !def.ContainsTag(ItemTag.CannotCopy);
        }

        public int GetItemCount(ItemIndex itemIndex)
        {
            int i = (int)itemIndex;
            return i >= 0 && i < itemStacks.Length ? itemStacks[i] : 0;
        }

        public int GetItemCount(ItemDef itemDef) => itemDef ? GetItemCount(itemDef.itemIndex) : 0;

        /// <summary>
        /// This stub raises no inventory-changed event when stacks change, unlike the game's
        /// Inventory, so nothing is told about changes made through it.
        /// </summary>
        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            int i = (int)itemIndex;
            if (i < 0 || i >= ItemCatalog.itemCount || count <= 0) return;
            if (itemStacks.Length < ItemCatalog.itemCount) Array.Resize(ref itemStacks, ItemCatalog.itemCount);
            itemStacks[i] += count;
        }

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (itemDef) GiveItem(itemDef.itemIndex, count);
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            int have = GetItemCount(itemIndex);
            if (have <= 0 || count <= 0) return;
            itemStacks[(int)itemIndex] = Math.Max(0, have - count);
        }

        public void RemoveItem(ItemDef itemDef, int count = 1)
        {
            if (itemDef) RemoveItem(itemDef.itemIndex, count);
        }

        /// <summary>Replaces the stacks of every item passing the filter with the other inventory's.</summary>
        public void CopyItemsFrom(Inventory other, Func<ItemIndex, bool> filter)
        {
            if (!other) return;
            if (itemStacks.Length < ItemCatalog.itemCount) Array.Resize(ref itemStacks, ItemCatalog.itemCount);
            for (int i = 0; i < itemStacks.Length; i++)
            {
                if (filter == null || filter((ItemIndex)i)) itemStacks[i] = other.GetItemCount((ItemIndex)i);
            }
        }
    }

    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }

        public void SetOwner(CharacterMaster newOwnerMaster)
        {
            ownerMaster = newOwnerMaster;
        }
    }

    public class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }

    /// <summary>Summons a master from a prefab with the summoner as owner, its team, a copy of the given items, then spawns its body.</summary>
    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Inventory inventoryToCopy;
        public Func<ItemIndex, bool> inventoryItemCopyFilter;
        public Action<CharacterMaster> preSpawnSetupCallback;
        public Loadout loadout;

        public CharacterMaster Perform()
        {
            // Unlike the game, this stub never checks the team's member limit and never reads
            // ignoreTeamMemberLimit. The game refuses a summon when the team is full unless that
            // flag is set. The master here is only instantiated, not spawned over the network.
            if (!masterPrefab || !masterPrefab.GetComponent<CharacterMaster>()) return null;
            CharacterBody summonerBody = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            CharacterMaster summonerMaster = summonerBody ? summonerBody.master : null;
            TeamComponent summonerTeam = summonerBodyObject ? summonerBodyObject.GetComponent<TeamComponent>() : null;
            TeamIndex team = teamIndexOverride ?? (summonerTeam ? summonerTeam.teamIndex : TeamIndex.Neutral);

            GameObject masterObject = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
            masterObject.name = masterPrefab.name;
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            if (loadout != null) loadout.Copy(master.loadout);
            if (summonerMaster && master.minionOwnership) master.minionOwnership.SetOwner(summonerMaster);
            if (inventoryToCopy && master.inventory) master.inventory.CopyItemsFrom(inventoryToCopy, inventoryItemCopyFilter ?? Inventory.defaultItemCopyFilterDelegate);
            preSpawnSetupCallback?.Invoke(master);
            master.SpawnBody(position, rotation);
            return master;
        }
    }
}
