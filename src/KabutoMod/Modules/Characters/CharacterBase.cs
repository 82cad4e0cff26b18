/*
 * Builds a character's body prefab by copying the game's survivor body and swapping in the asset
 * bundle's model. Initialize records the subclass instance, loads the bundle and, only if it
 * loaded, runs InitializeCharacter. InitializeCharacterBodyPrefab then re-parents the model, wires
 * the renderers, hurtboxes and stats in that order, and registers the prefab. The abstract getters
 * supply names and looks, and the build writes its results into the protected-set properties that
 * subclasses and SurvivorBase read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace KabutoMod.Modules.Characters
{
    // A character: its asset bundle and its body prefab, a copy of the game's survivor body
    // wearing the bundle's model.
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        /// <summary>
        /// Because the class is generic over its own subclass, each character type gets its own
        /// static field rather than sharing one.
        /// </summary>
        public static T instance;

        // The game's survivor body that every body of the mod is copied from.
        const string baseBody = "RoR2/Base/Commando/CommandoBody.prefab";
        // What a level adds, as a share of the base stat (the game's survivors' rates).
        const float healthPerLevel = 0.3f, regenPerLevel = 0.2f, damagePerLevel = 0.2f;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        // The stats and looks the body was built with.
        protected BodyInfo builtInfo;

        // Loads the bundle from the plugin's folder and builds the character from it.
        public virtual void Initialize()
        {
            // This is assigned before the bundle loads, so instance is set even when the build
            // stops early.
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            // LoadAssetBundle has already logged the missing file, so this returns quietly and
            // bodyPrefab stays unset.
            if (!assetBundle) return;
            InitializeCharacter();
        }

        // Builds the body prefab. The state machines, skills, skins and master are each
        // character's own to set up, through the Initialize* methods below.
        public virtual void InitializeCharacter()
        {
            InitializeCharacterBodyPrefab();
            // This must come after the body build, because prefabCharacterModel only exists once
            // InitializeCharacterBodyPrefab has run.
            if (itemDisplays != null) itemDisplays.SetItemDisplays(prefabCharacterModel);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        protected void InitializeCharacterBodyPrefab()
        {
            GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(modelPrefabName);
            if (!modelPrefab)
            {
                Log.ErrorAssetBundle(modelPrefabName, assetBundle.name);
                // Unlike a missing bundle, which only stops the build, a bundle without the model
                // throws.
                throw new InvalidOperationException($"{bodyName} has no model {modelPrefabName}");
            }
            GameObject original = Asset.LoadGameAsset<GameObject>(baseBody);
            if (!original) throw new InvalidOperationException($"{bodyName} has no body to copy");

            // bodyInfo is read once and kept, so the stats here and the survivor def built later
            // use the same object.
            builtInfo = bodyInfo;
            // The clone is registered for networking (third argument true), and it takes bodyName
            // when the info gives no name of its own.
            bodyPrefab = PrefabAPI.InstantiateClone(original, builtInfo.bodyName ?? bodyName, true);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            // The game's model gives way to the bundle's, under the same model base.
            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            // The model base is the locator's own base if it has one, else the old model's parent,
            // else the prefab root.
            Transform modelBase = locator.modelBaseTransform ? locator.modelBaseTransform
                : locator.modelTransform ? locator.modelTransform.parent : bodyPrefab.transform;
            // The old model is destroyed only when it is not the base itself, because the new
            // model is parented under that base.
            if (locator.modelTransform && locator.modelTransform != modelBase)
                Object.DestroyImmediate(locator.modelTransform.gameObject, true);

            characterModelObject = PrefabAPI.InstantiateClone(modelPrefab, modelPrefabName, false);
            Transform model = characterModelObject.transform;
            // SetParent with false keeps the clone's local values, so the next two lines reset
            // them to put the model at the base's origin.
            model.SetParent(modelBase, false);
            model.localPosition = Vector3.zero;
            model.localRotation = Quaternion.identity;
            locator.modelTransform = model;
            locator.modelBaseTransform = modelBase;

            CharacterDirection direction = bodyPrefab.GetComponent<CharacterDirection>();
            if (direction)
            {
                // The body turns the model base and drives the new model's Animator instead of the
                // ones it was copied with.
                direction.targetTransform = modelBase;
                direction.modelAnimator = characterModelObject.GetComponent<Animator>();
            }

            // This ensures a ChildLocator exists, so lookups by child name find one even when the
            // bundle's model has none.
            Asset.GetOrAdd<ChildLocator>(characterModelObject);
            prefabCharacterModel = Asset.GetOrAdd<CharacterModel>(characterModelObject);
            prefabCharacterModel.body = prefabCharacterBody;
            // Renderers are set up before the hurtboxes and stats, and registration comes last,
            // after the prefab is complete.
            prefabCharacterModel.baseRendererInfos = RendererInfos(characterModelObject);
            SetupHurtBoxes();
            SetupStats(builtInfo);

            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        // The renderers of customRendererInfos, found by child name (the child locator's first,
        // else any child of that name), wearing their materials.
        protected CharacterModel.RendererInfo[] RendererInfos(GameObject model)
        {
            var infos = new List<CharacterModel.RendererInfo>();
            // An entry whose child has no renderer is logged and skipped, so the result can hold
            // fewer entries than customRendererInfos.
            foreach (CustomRendererInfo custom in customRendererInfos)
            {
                Transform child = FindChild(model, custom.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Error($"{model.name} has no renderer {custom.childName}");
                    continue;
                }
                // The material is set on the renderer's shared material; without one, the
                // renderer's existing material becomes the default.
                if (custom.material) renderer.sharedMaterial = custom.material;
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = custom.material ? custom.material : renderer.sharedMaterial,
                });
            }
            return infos.ToArray();
        }

        protected static Transform FindChild(GameObject model, string childName)
        {
            ChildLocator locator = model.GetComponent<ChildLocator>();
            Transform child = locator ? locator.FindChild(childName) : null;
            if (child) return child;
            // The fallback search includes inactive children and returns the first name match in
            // hierarchy order, or null if there is none.
            return model.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == childName);
        }

        // Every hurtbox of the model joins the model's group and answers to the body's health.
        // A model without one gets one on its MainHurtbox child, the size of the body's capsule.
        void SetupHurtBoxes()
        {
            HurtBoxGroup group = Asset.GetOrAdd<HurtBoxGroup>(characterModelObject);
            HurtBox[] boxes = characterModelObject.GetComponentsInChildren<HurtBox>(true);
            // For example, a bundle model with no HurtBox ends up with a single-element array
            // built by MainHurtBox.
            if (boxes.Length == 0) boxes = new[] { MainHurtBox() };

            HealthComponent health = bodyPrefab.GetComponent<HealthComponent>();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].healthComponent = health;
                boxes[i].hurtBoxGroup = group;
                // Every box goes on the game's precise entity layer.
                boxes[i].gameObject.layer = LayerIndex.entityPrecise.intVal;
            }
            // Only index 0 becomes the bullseye and the main hurtbox, whether the boxes came from
            // the model or from MainHurtBox.
            boxes[0].isBullseye = true;
            group.hurtBoxes = boxes;
            group.mainHurtBox = boxes[0];
        }

        HurtBox MainHurtBox()
        {
            Transform spot = FindChild(characterModelObject, "MainHurtbox");
            // A collider is added only when the spot has none, sized from the body's capsule, or
            // 0.5 by 1.8 if the body has no capsule.
            if (!spot.GetComponent<Collider>())
            {
                CapsuleCollider shape = spot.gameObject.AddComponent<CapsuleCollider>();
                CapsuleCollider capsule = bodyPrefab.GetComponent<CapsuleCollider>();
                shape.radius = capsule ? capsule.radius : 0.5f;
                shape.height = capsule ? capsule.height : 1.8f;
            }
            return Asset.GetOrAdd<HurtBox>(spot.gameObject);
        }

        void SetupStats(BodyInfo info)
        {
            CharacterBody body = prefabCharacterBody;
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body.defaultCrosshairPrefab = info.crosshair;
            body.preferredPodPrefab = info.podPrefab;

            body.baseMaxHealth = info.maxHealth;
            // The per-level gains are fractions of the base values: maxHealth 100 gives 30 per
            // level, healthRegen 1 gives 0.2, and damage 12 gives 2.4. Armor, move speed and jump
            // count get no per-level rate here.
            body.levelMaxHealth = info.maxHealth * healthPerLevel;
            body.baseRegen = info.healthRegen;
            body.levelRegen = info.healthRegen * regenPerLevel;
            body.baseArmor = info.armor;
            body.baseDamage = info.damage;
            body.levelDamage = info.damage * damagePerLevel;
            body.baseMoveSpeed = info.moveSpeed;
            body.baseJumpCount = info.jumpCount;
        }
    }
}
