// Stand-in for the game's projectiles (RoR2.Projectile): firing, controller and ghost, forward flight and lifetime, sticking, single-target impact, catalog.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    // An animation-event helper found on the base-game knife projectile; the mod strips it off, it carries no behaviour here.
    public class EventFunctions : MonoBehaviour
    {
    }
}

namespace RoR2.EntityLogic
{
    // A timed-event helper found on the base-game knife projectile; the mod strips it off, it carries no behaviour here.
    public class DelayedEvent : MonoBehaviour
    {
    }
}

namespace RoR2.Audio
{
    public class LoopSoundDef : ScriptableObject
    {
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        private float _speedOverride;

        public bool useSpeedOverride { get; private set; }

        public float speedOverride
        {
            get { return _speedOverride; }
            set
            {
                _speedOverride = value;
                useSpeedOverride = value >= 0f;
            }
        }
    }

    public static class ProjectileCatalog
    {
        private static GameObject[] prefabs = new GameObject[0];

        /// <summary>Stand-in entry: the host fills the catalog with the content packs' projectile prefabs at boot.</summary>
        public static void SetProjectilePrefabs(GameObject[] newPrefabs)
        {
            prefabs = newPrefabs ?? new GameObject[0];
            for (int i = 0; i < prefabs.Length; i++)
            {
                ProjectileController controller = prefabs[i] ? prefabs[i].GetComponent<ProjectileController>() : null;
                if (controller) controller.catalogIndex = i;
            }
        }

        public static int GetProjectileIndex(GameObject projectileObject)
        {
            return projectileObject ? System.Array.IndexOf(prefabs, projectileObject) : -1;
        }

    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>A live copy of the registered prefab, with its owner, team, damage and speed set before it starts.</summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            GameObject prefab = fireProjectileInfo.projectilePrefab;
            if (ProjectileCatalog.GetProjectileIndex(prefab) < 0)
            {
                Debug.LogError("ProjectileManager.FireProjectile: " + (prefab ? "\"" + prefab.name + "\" is not a registered projectile prefab." : "no prefab."));
                return;
            }
            // This stub always spawns the projectile locally; in the game a client's call asks the
            // server to fire, and only the server spawns the networked projectile.
            GameObject projectile = Object.Instantiate(prefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
            }
            TeamFilter teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.force = fireProjectileInfo.force;
                damage.crit = fireProjectileInfo.crit;
                damage.damageColorIndex = fireProjectileInfo.damageColorIndex;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && fireProjectileInfo.useSpeedOverride) simple.desiredForwardSpeed = fireProjectileInfo.speedOverride;
            if (controller) controller.IgnoreOwnerColliders();
        }
    }

    /// <summary>Owner, team and ghost of a projectile; hands each contact to every IProjectileImpactBehavior on it.</summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        public string startSound;
        public Audio.LoopSoundDef flightSoundLoop;
        /// <summary>
        /// This stub never reads allowPrediction; in the game it lets the firing client show a
        /// predicted projectile before the server's arrives.
        /// </summary>
        public bool allowPrediction = true;
        public int catalogIndex = -1;

        public ProjectileGhostController ghost { get; private set; }
        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        internal void IgnoreOwnerColliders()
        {
            if (!owner) return;
            Collider[] own = GetComponentsInChildren<Collider>();
            foreach (Collider ownerCollider in owner.GetComponentsInChildren<Collider>())
            {
                foreach (Collider mine in own) Physics.IgnoreCollision(mine, ownerCollider, true);
            }
        }

        private void Start()
        {
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
            if (ghostPrefab)
            {
                GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = ghostObject.GetComponent<ProjectileGhostController>();
                if (ghost) ghost.authorityTransform = transform;
            }
        }

        private bool IsOwners(Collider collider)
        {
            if (!owner || !collider) return false;
            if (collider.transform.IsChildOf(owner.transform)) return true;
            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            return hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == owner;
        }

        private void Impact(Collider collider, Vector3 point, Vector3 normal)
        {
            if (!collider || IsOwners(collider)) return;
            // Only hurtboxes and the world count as impacts; other bodies' movement colliders are passed through.
            if (!collider.GetComponent<HurtBox>() && collider.gameObject.layer != LayerIndex.world.intVal) return;
            var info = new ProjectileImpactInfo { collider = collider, estimatedPointOfImpact = point, estimatedImpactNormal = normal };
            foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>())
            {
                behavior.OnProjectileImpact(info);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            ContactPoint[] contacts = collision.contacts;
            Vector3 point = contacts.Length > 0 ? contacts[0].point : transform.position;
            Vector3 normal = contacts.Length > 0 ? contacts[0].normal : -transform.forward;
            Impact(collision.collider, point, normal);
        }

        private void OnTriggerEnter(Collider collider)
        {
            Vector3 point = collider.ClosestPoint(transform.position);
            Vector3 normal = transform.position - point;
            Impact(collider, point, normal.sqrMagnitude > 0f ? normal.normalized : -transform.forward);
        }
    }

    /// <summary>The visible part of a projectile: follows its projectile and goes away with it.</summary>
    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void LateUpdate()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    /// <summary>Flies forward at its speed (set once, or every step with updateAfterFiring) and is destroyed after its lifetime.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        /// <summary>
        /// This stub keeps enableVelocityOverLifetime and oscillate but never reads them; in the
        /// game they scale the speed along a curve over the lifetime and add a sideways sway.
        /// </summary>
        public bool enableVelocityOverLifetime;
        public bool oscillate;
        private float stopwatch;
        private Rigidbody rigidBody;

        public void SetLifetime(float newLifetime)
        {
            lifetime = newLifetime;
            stopwatch = 0f;
        }

        private void Start()
        {
            rigidBody = GetComponent<Rigidbody>();
            SetForwardSpeed();
        }

        private void SetForwardSpeed()
        {
            if (rigidBody) rigidBody.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed();
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }
    }

    /// <summary>Sticks to what it meets (the world and/or characters), held there kinematic until that goes away.</summary>
    public class ProjectileStickOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool ignoreCharacters;
        public bool ignoreWorld;
        public bool alignNormals = true;
        public bool invertNormal;
        public string stickSoundString;
        public ParticleSystem[] stickParticleSystem = new ParticleSystem[0];
        public UnityEngine.Events.UnityEvent stickEvent = new UnityEngine.Events.UnityEvent();

        public Transform stuckTransform { get; private set; }
        public bool stuck => stuckTransform;
        private bool attached;
        private Vector3 localPosition;
        private Quaternion localRotation;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (stuck || !impactInfo.collider) return;
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox ? ignoreCharacters : ignoreWorld) return;
            transform.position = impactInfo.estimatedPointOfImpact;
            if (alignNormals && impactInfo.estimatedImpactNormal != Vector3.zero)
            {
                transform.rotation = Util.QuaternionSafeLookRotation(invertNormal ? -impactInfo.estimatedImpactNormal : impactInfo.estimatedImpactNormal);
            }
            stuckTransform = impactInfo.collider.transform;
            attached = true;
            localPosition = stuckTransform.InverseTransformPoint(transform.position);
            localRotation = Quaternion.Inverse(stuckTransform.rotation) * transform.rotation;
            Rigidbody rigidBody = GetComponent<Rigidbody>();
            if (rigidBody)
            {
                rigidBody.velocity = Vector3.zero;
                rigidBody.isKinematic = true;
            }
            if (!string.IsNullOrEmpty(stickSoundString)) Util.PlaySound(stickSoundString, gameObject);
            foreach (ParticleSystem particles in stickParticleSystem)
            {
                if (particles) particles.Play();
            }
            stickEvent?.Invoke();
        }

        private void FixedUpdate()
        {
            if (!attached) return;
            if (stuckTransform)
            {
                transform.position = stuckTransform.TransformPoint(localPosition);
                transform.rotation = stuckTransform.rotation * localRotation;
            }
            else
            {
                // What it stuck to is gone: it falls free again.
                attached = false;
                stuckTransform = null;
                Rigidbody rigidBody = GetComponent<Rigidbody>();
                if (rigidBody) rigidBody.isKinematic = false;
            }
        }
    }

    /// <summary>Deals the projectile's damage to the first enemy hurtbox it meets, then is destroyed (also on the world if asked).</summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnWorld;
        public bool destroyWhenNotAlive = true;
        private bool alreadyHit;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (alreadyHit || !impactInfo.collider) return;
            ProjectileController controller = GetComponent<ProjectileController>();
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox)
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (!victim) return;
                TeamIndex team = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
                if (controller && victim.gameObject == controller.owner) return;
                if (!FriendlyFireManager.ShouldDirectHitProceed(victim, team)) return;
                if (!victim.alive)
                {
                    if (destroyWhenNotAlive) Finish(impactInfo);
                    return;
                }
                ProjectileDamage damage = GetComponent<ProjectileDamage>();
                victim.TakeDamage(new DamageInfo
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    damage = damage ? damage.damage : 0f,
                    crit = damage && damage.crit,
                    force = damage ? transform.forward * damage.force : Vector3.zero,
                    position = impactInfo.estimatedPointOfImpact,
                    procCoefficient = controller ? controller.procCoefficient : 1f,
                    damageType = damage ? damage.damageType : default(DamageTypeCombo),
                    damageColorIndex = damage ? damage.damageColorIndex : DamageColorIndex.Default
                });
                Finish(impactInfo);
            }
            else if (destroyOnWorld)
            {
                Finish(impactInfo);
            }
        }

        private void Finish(ProjectileImpactInfo impactInfo)
        {
            alreadyHit = true;
            if (impactEffect)
            {
                EffectManager.SpawnEffect(impactEffect, new EffectData
                {
                    origin = impactInfo.estimatedPointOfImpact,
                    rotation = Util.QuaternionSafeLookRotation(impactInfo.estimatedImpactNormal)
                }, true);
            }
            Destroy(gameObject);
        }
    }

    // Parts of the base-game knife projectile that the mod strips off; they carry no behaviour here.
    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
    }

    public class ProjectileDotZone : MonoBehaviour
    {
    }
}
