/*
 * Loads the survivor's custom prefabs, materials, effects and projectiles from the mod's asset
 * bundle and publishes them as static fields for the rest of the mod. Init must run first, since
 * every loader reads the bundle it stores. Init then runs three stages in a fixed order: prefabs,
 * effects, projectiles. The effect stage clones the coffin and big-snake prefabs made in the
 * prefab stage, and the dart projectile takes the dart hit effect made in the effect stage. Any
 * asset that fails to load leaves its field null, and the later steps that depend on it are
 * skipped.
 */
using System.Linq;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.Components;
using R2API;
using RoR2;
using RoR2.EntityLogic;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace KabutoMod.Survivors.Kabuto
{
    public static class KabutoAssets
    {
        // Custom prefabs
        public static GameObject coffinPrefab;
        public static GameObject bigSnakePrefab;
        public static GameObject anbuPrefab;
        public static GameObject anbuPrefab2;
        public static GameObject markPrefab;
        public static GameObject trapLookPrefab;
        public static GameObject poseSnakePrefab;

        public static Material edoMaterial;
        public static Material shedSkinMaterial;
        public static Material moltMaterial;

        // Particle effects
        public static GameObject nestEffect;
        public static GameObject dragonEffect;
        public static GameObject hakugekiBurstEffect;
        public static GameObject whipEffect;
        public static GameObject paperEffect;
        public static GameObject dustEffect;
        public static GameObject plantEffect;
        public static GameObject smokePuffEffect;
        public static GameObject smokeTrailPrefab;
        public static GameObject dartHitEffect;
        public static GameObject hakugekiEffect;
        public static GameObject transformEffect;
        public static GameObject biteHitEffect;
        public static GameObject biteTracer;
        public static GameObject coffinEffect;
        public static GameObject snakeStrikeEffect;

        // Projectiles
        public static GameObject dartProjectile;
        public static GameObject trapProjectile;

        public static NetworkSounds biteSound;

        /// <summary>
        /// Set only by Init; every loader below reads it, so none of them may be called before
        /// Init.
        /// </summary>
        internal static AssetBundle bundle;

        public static void Init(AssetBundle assetBundle)
        {
            bundle = assetBundle;

            biteSound = Content.CreateAndAddNetworkSounds(KabutoSounds.bite);

            edoMaterial = LoadMaterial("matKabutoEdo");
            shedSkinMaterial = LoadMaterial("matKabutoShedSkin");
            moltMaterial = LoadMaterial("matKabutoMolt");

            // Order matters: CreateEffects clones coffinPrefab and bigSnakePrefab, and
            // CreateProjectiles wires dartHitEffect into the dart, so reordering these calls would
            // leave those references null.
            CreatePrefabs();
            CreateEffects();
            CreateProjectiles();
        }

        private static void CreatePrefabs()
        {
            coffinPrefab = ConvertedPrefab("KabutoCoffin");
            bigSnakePrefab = ConvertedPrefab("KabutoBigSnake");
            anbuPrefab = ConvertedPrefab("KabutoAnbu");
            anbuPrefab2 = ConvertedPrefab("KabutoAnbu2");
            markPrefab = LoadPrefab("KabutoMark");
            trapLookPrefab = LoadPrefab("KabutoTrap");
            poseSnakePrefab = LoadPrefab("KabutoPoseSnake");
        }

        // Load an asset and run its Hopoo material pass, like the body itself gets.
        private static GameObject ConvertedPrefab(string name)
        {
            GameObject prefab = LoadPrefab(name);
            if (!prefab) return null;

            // Particle renderers are left alone: the converter bakes a _Color tint into the
            // material, which drops the vertex colors the puff and water shots depend on.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                if (renderer is not ParticleSystemRenderer && renderer is not TrailRenderer)
                    renderer.sharedMaterials = renderer.sharedMaterials
                        .Select(m => m ? Materials.ConvertDefaultShaderToHopoo(m) : m).ToArray();

            // Only the coffin gets this extra pass; it matches by material name, so it touches
            // every renderer on the prefab that uses that material.
            if (name == "KabutoCoffin")
            {
                foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                    foreach (Material m in renderer.sharedMaterials)
                        if (m && m.name == "matKabutoCoffin")
                        {
                            // Copies the main texture into the emission slot with a warm tint at
                            // power 1 and then blacks out the diffuse colour, so the lid's look
                            // comes from emission rather than from scene lighting.
                            m.SetTexture("_EmTex", m.GetTexture("_MainTex"));
                            m.SetColor("_EmColor", new Color(0.83f, 0.76f, 0.66f));
                            m.SetFloat("_EmPower", 1.0f);

                            // The lid's specular, rim and fresnel terms are zeroed and its diffuse tint is killed.
                            m.SetColor("_Color", Color.black);
                            // Each property is checked with HasProperty first, so a shader that
                            // lacks one of them is left alone rather than given a value it cannot
                            // use.
                            foreach (string property in new[]
                                     { "_SpecularStrength", "_RimStrength", "_FresnelBoost", "_ForceSpecOn" })
                                if (m.HasProperty(property))
                                    m.SetFloat(property, 0.0f);
                            if (m.HasProperty("_RimColor"))
                                m.SetColor("_RimColor", Color.black);
                        }
            }

            return prefab;
        }

        private static void CreateEffects()
        {
            // The empty string is the sound argument, so these effects play no sound of their own;
            // the float is the lifetime that LoadEffect writes to DestroyOnTimer.
            paperEffect = LoadScaledEffect("KabutoPaper", 2.0f, "");
            dustEffect = LoadScaledEffect("KabutoDust", 1.5f, "");
            plantEffect = LoadScaledEffect("KabutoPlant", 1.2f, "");
            smokePuffEffect = LoadScaledEffect("KabutoSmokePuff", 1.2f, "");
            smokeTrailPrefab = LoadPrefab("KabutoSmokeTrail");
            dartHitEffect = LoadEffect("KabutoDartHit", 0.6f, false, KabutoSounds.bite);
            hakugekiEffect = LoadScaledEffect("KabutoHakugeki", 1.0f, "");
            // Called only when the effect loaded; passes 0.6 for the light on the hakugeki effect.
            if (hakugekiEffect) LightFade.AddTo(hakugekiEffect, 0.6f);
            transformEffect = LoadScaledEffect("KabutoTransform", 1.6f, "");
            biteHitEffect = LoadEffect("KabutoBiteHit", 0.6f, false, KabutoSounds.fang);

            // Builds a code-only effect: the object is made inactive before WhipLook is added, so
            // Unity defers the component's Awake. The clone is switched on as the template, and
            // the inactive original is then destroyed. The nest effect below follows the same
            // steps.
            var whip = new GameObject("KabutoWhipEffect");
            whip.SetActive(false);
            Object.DontDestroyOnLoad(whip);
            whip.AddComponent<WhipLook>();
            var whipTemplate = PrefabAPI.InstantiateClone(whip, "KabutoWhipEffectReady", false);
            whipTemplate.SetActive(true);
            Object.Destroy(whip);
            whipEffect = Asset.RegisterEffect(whipTemplate, 1.2f);
            biteTracer = Asset.CloneTracer("TracerHuntressSnipe", "KabutoBiteTracer");

            // Skipped when the coffin prefab failed to load, which leaves coffinEffect null; the
            // same holds for the snake strike below.
            if (coffinPrefab)
            {
                var coffin = PrefabAPI.InstantiateClone(coffinPrefab, "KabutoCoffinEffect", false);
                coffin.AddComponent<CoffinRise>();
                coffinEffect = Asset.RegisterEffect(coffin, 2.35f);
            }

            if (bigSnakePrefab)
            {
                var snake = PrefabAPI.InstantiateClone(bigSnakePrefab, "KabutoSnakeStrikeEffect", false);
                snake.AddComponent<SnakeStrikeLook>();
                snakeStrikeEffect = Asset.RegisterEffect(snake, 1.0f);
            }

            hakugekiBurstEffect = LoadScaledEffect("KabutoHakugekiBurst", 1.2f, KabutoSounds.flash);
            if (hakugekiBurstEffect) LightFade.AddTo(hakugekiBurstEffect, 0.5f);

            var nest = new GameObject("KabutoNestEffect");
            nest.SetActive(false);
            Object.DontDestroyOnLoad(nest);
            nest.AddComponent<NestLook>();
            var nestTemplate = PrefabAPI.InstantiateClone(nest, "KabutoNestEffectReady", false);
            nestTemplate.SetActive(true);
            Object.Destroy(nest);
            nestEffect = Asset.RegisterEffect(nestTemplate, 2.0f);

            // The dragon goes through the same material conversion as the body prefabs. It is then
            // cloned, so HakugekiDragon is added to the registered effect and not to the prefab
            // loaded from the bundle.
            var dragon = ConvertedPrefab("KabutoDragon");
            if (dragon)
            {
                dragon = PrefabAPI.InstantiateClone(dragon, "KabutoHakugekiDragonEffect", false);
                dragon.AddComponent<HakugekiDragon>();
                dragonEffect = Asset.RegisterEffect(dragon, 5.0f);
            }
        }

        private static void CreateProjectiles()
        {
            // The dart ghost is enlarged on every axis, less so along its length. Its trails get
            // three times the width and two and a half times the duration; for example, a trail
            // 0.5 wide lasting 0.2 seconds becomes 1.5 wide lasting 0.5 seconds.
            var ghost = ConvertedPrefab("KabutoDartGhost");
            if (ghost)
            {
                ghost = PrefabAPI.InstantiateClone(ghost, "KabutoDartGhostReady", false);
                ghost.AddComponent<ProjectileGhostController>();
                ghost.transform.localScale = new Vector3(3.2f, 3.2f, 2.4f);
                ghost.AddComponent<SnakeSlither>();
                foreach (TrailRenderer swoosh in ghost.GetComponentsInChildren<TrailRenderer>(true))
                {
                    swoosh.widthMultiplier *= 3.0f;
                    swoosh.time *= 2.5f;
                }
            }

            dartProjectile = FlyingProjectile("KabutoDartProjectile", ghost);

            // The trap ghost is cloned from the finished dart ghost, so it inherits
            // ProjectileGhostController, SnakeSlither and the widened trails, and is then scaled
            // up further. If the dart ghost failed to load, this stays null and the trap has no
            // ghost.
            GameObject groundGhost = null;
            if (ghost)
            {
                groundGhost = PrefabAPI.InstantiateClone(ghost, "KabutoTrapGhostReady", false);
                groundGhost.transform.localScale = new Vector3(3.6f, 3.6f, 3.0f);
            }

            // FlyingProjectile registers its own prefab, but ThrownSnake does not, so the trap is
            // registered here after BuriedSnake is attached.
            trapProjectile = ThrownSnake("KabutoTrapProjectile", groundGhost);
            if (trapProjectile)
            {
                trapProjectile.AddComponent<BuriedSnake>();
                Content.AddProjectilePrefab(trapProjectile);
            }
        }

        /// <summary>
        /// Turns a clone of the game's Bandit2 shiv projectile into a straight-flying, single-hit
        /// dart. Sticking, steering, target finding, trails, particles, lights and renderers are
        /// all stripped, so only the movement, impact and networking parts remain.
        /// </summary>
        private static GameObject FlyingProjectile(string name, GameObject ghost)
        {
            var source = LoadVanillaAsset<GameObject>(RoR2BepInExPack.GameAssetPathsBetter
                .RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab);
            // The true argument to InstantiateClone asks PrefabAPI for a networked clone; if the
            // source asset is missing, nothing is built and the dart field stays null.
            if (!source) return null;

            var prefab = PrefabAPI.InstantiateClone(source, name, true);
            DestroyAll<ProjectileStickOnImpact>(prefab);
            DestroyAll<ProjectileSteerTowardTarget>(prefab);
            DestroyAll<ProjectileDirectionalTargetFinder>(prefab);
            DestroyAll<TrailRenderer>(prefab);
            DestroyAll<ParticleSystem>(prefab);
            DestroyAll<Light>(prefab);

            // The dart's own look comes from the ghost prefab, not from renderers baked into the projectile.
            foreach (Renderer old in prefab.GetComponentsInChildren<Renderer>(true))
                Object.DestroyImmediate(old, true);

            var rigidbody = prefab.GetComponent<Rigidbody>();
            // With gravity off, the dart keeps a straight line for its whole flight.
            if (rigidbody) rigidbody.useGravity = false;

            var simple = prefab.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.desiredForwardSpeed = KabutoStaticValues.dartSpeed;
                // ProjectileSimple destroys the projectile after this many seconds, so the dart's
                // reach is dartSpeed multiplied by this value.
                simple.lifetime = 0.54444444f;
            }

            var single = prefab.GetComponent<ProjectileSingleTargetImpact>();
            // Reuses an impact component from the source if there is one and adds one otherwise.
            // It ends the dart on its first hit, on contact with the world, or when the projectile
            // is no longer alive.
            if (!single) single = prefab.AddComponent<ProjectileSingleTargetImpact>();
            single.impactEffect = dartHitEffect;
            single.destroyOnWorld = true;
            single.destroyWhenNotAlive = true;
            prefab.AddComponent<DartMark>();

            var controller = prefab.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.ghostPrefab = ghost;
                // Looks up whichever of the two field names ProjectileController declares and
                // writes a new empty reference into it. If neither field exists, the
                // null-conditional call skips the write, and the ghostPrefab assigned just above
                // stays in place.
                var prefabField = typeof(ProjectileController).GetField("ghostPrefabAddress")
                                  ?? typeof(ProjectileController).GetField("ghostPrefabReference");
                prefabField?.SetValue(controller, new AssetReferenceT<GameObject>(string.Empty));
                controller.procCoefficient = KabutoStaticValues.dartProc;
                controller.startSound = "";
            }

            var damage = prefab.GetComponent<ProjectileDamage>();
            if (damage)
                damage.damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic,
                    DamageSource.Primary);

            Content.AddProjectilePrefab(prefab);
            return prefab;
        }

        /// <summary>
        /// Turns the same shiv clone into a physics-driven thrown snake. It is launched once, falls
        /// under gravity, and sticks to world surfaces; it ignores characters and deals no proc.
        /// </summary>
        private static GameObject ThrownSnake(string name, GameObject ghost)
        {
            var source = LoadVanillaAsset<GameObject>(RoR2BepInExPack.GameAssetPathsBetter
                .RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab);
            if (!source) return null;

            var prefab = PrefabAPI.InstantiateClone(source, name, true);
            // Resets the scale on the root so the clone does not carry over the source's scale;
            // the trap's size comes from the ghost and the collider radius.
            prefab.transform.localScale = Vector3.one;
            DestroyAll<ProjectileSingleTargetImpact>(prefab);
            DestroyAll<ProjectileImpactExplosion>(prefab);
            DestroyAll<ProjectileDotZone>(prefab);
            DestroyAll<ProjectileSteerTowardTarget>(prefab);
            DestroyAll<ProjectileDirectionalTargetFinder>(prefab);
            DestroyAll<TrailRenderer>(prefab);
            DestroyAll<ParticleSystem>(prefab);
            DestroyAll<Light>(prefab);
            foreach (Renderer old in prefab.GetComponentsInChildren<Renderer>(true))
                Object.DestroyImmediate(old, true);

            var rigidbody = prefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
                rigidbody.freezeRotation = true;
                // Continuous collision detection keeps a fast throw from passing through thin
                // ground between physics steps, and the frozen rotation keeps it from tumbling
                // while it flies.
                rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }

            var shapeCollider = prefab.GetComponentInChildren<Collider>(true);
            // The collider is made solid so the rigidbody lands on surfaces. Its radius is set
            // only when it is a sphere.
            if (shapeCollider) shapeCollider.isTrigger = false;
            if (shapeCollider is SphereCollider sphere) sphere.radius = KabutoStaticValues.trapThrowRadius;

            var simple = prefab.GetComponent<ProjectileSimple>();
            if (!simple) simple = prefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = KabutoStaticValues.trapThrowSpeed;
            // With updateAfterFiring off, the launch speed is applied once and gravity shapes the
            // arc from then on.
            simple.updateAfterFiring = false;
            simple.enableVelocityOverLifetime = false;
            simple.oscillate = false;
            simple.lifetime = KabutoStaticValues.trapFlightLifetime;

            DestroyAll<DelayedEvent>(prefab);
            DestroyAll<EventFunctions>(prefab);
            // The children are copied into an array first, because destroying them while
            // enumerating the transform would change the collection being walked.
            foreach (Transform child in prefab.transform.Cast<Transform>().ToArray())
                Object.DestroyImmediate(child.gameObject, true);

            var stick = prefab.GetComponent<ProjectileStickOnImpact>();
            if (!stick) stick = prefab.AddComponent<ProjectileStickOnImpact>();
            // A fresh event and an empty particle array replace whatever the source had, so
            // sticking triggers nothing inherited. The normal is not inverted, so the snake aligns
            // with the surface it lands on.
            stick.stickEvent = new UnityEngine.Events.UnityEvent();
            stick.stickSoundString = "";
            stick.stickParticleSystem = new ParticleSystem[0];
            stick.ignoreCharacters = true;
            stick.ignoreWorld = false;
            stick.alignNormals = true;
            stick.invertNormal = false;

            var controller = prefab.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.ghostPrefab = ghost;
                var prefabField = typeof(ProjectileController).GetField("ghostPrefabAddress")
                                  ?? typeof(ProjectileController).GetField("ghostPrefabReference");
                prefabField?.SetValue(controller, new AssetReferenceT<GameObject>(string.Empty));
                // A proc coefficient of 0 means the thrown snake triggers no on-hit item effects.
                // With prediction off, clients do not simulate its flight locally.
                controller.procCoefficient = 0f;
                controller.startSound = "";
                controller.flightSoundLoop = null;
                controller.allowPrediction = false;
            }

            return prefab;
        }

        /// <summary>
        /// includeInactive is true, so disabled children are cleared as well. DestroyImmediate with
        /// allowDestroyingAssets set is needed because these objects are prefabs, not scene
        /// instances.
        /// </summary>
        private static void DestroyAll<T>(GameObject prefab) where T : Component
        {
            foreach (T item in prefab.GetComponentsInChildren<T>(true))
                Object.DestroyImmediate(item, true);
        }

        /// <summary>
        /// On a missing name this logs the asset and bundle names and returns null; callers check
        /// the result before using it.
        /// </summary>
        internal static GameObject LoadPrefab(string name)
        {
            GameObject prefab = bundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, bundle.name);

            return prefab;
        }

        internal static Material LoadMaterial(string name)
        {
            Material material = bundle.LoadAsset<Material>(name);
            if (!material) Log.ErrorAssetBundle(name, bundle.name);

            return material;
        }

        /// <summary>
        /// Sets the DestroyOnTimer duration to the given lifetime and turns off pooling through
        /// VFXAttributes, so each spawn creates a fresh instance.
        /// </summary>
        internal static GameObject LoadEffect(string name, float lifetime, bool parentToTransform = false,
                                              string sound = "")
        {
            var effect = Asset.LoadEffect(bundle, name, sound, parentToTransform);
            if (effect)
            {
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }

            return effect;
        }

        /// <summary>
        /// With applyScale set, the effect takes the scale passed in its EffectData when spawned,
        /// so one asset can be shown at different sizes.
        /// </summary>
        internal static GameObject LoadScaledEffect(string name, float lifetime, string sound = "")
        {
            var effect = LoadEffect(name, lifetime, false, sound);
            if (effect) effect.GetComponent<EffectComponent>().applyScale = true;

            return effect;
        }

        public static T LoadVanillaAsset<T>(string guid) where T : Object
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the asset is ready
            // as soon as this returns. A failed load is logged and returns null.
            T asset = Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
            if (!asset) Log.Error($"Could not load vanilla asset {guid} as {typeof(T).Name}");

            return asset;
        }
    }
}
