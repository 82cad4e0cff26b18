// Stand-in for the game's effects: EffectManager spawning registered prefabs (EffectCatalog, EffectDef) with their EffectData, plus VFXAttributes, DestroyOnTimer, ShakeEmitter.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex
    {
        Invalid = -1
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Vector3 start;
        public float genericFloat;
        public uint genericUInt;
        public GameObject rootObject;
        private GameObject networkedObject;

        public void SetNetworkedObjectReference(GameObject networkedObject)
        {
            this.networkedObject = networkedObject;
        }

        public GameObject ResolveNetworkedObjectReference()
        {
            return networkedObject;
        }

        public EffectData Clone()
        {
            return (EffectData)MemberwiseClone();
        }
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;

        public EffectDef()
        {
        }

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public static class EffectCatalog
    {
        private static EffectDef[] entries = new EffectDef[0];
        private static readonly Dictionary<GameObject, EffectIndex> byPrefab = new Dictionary<GameObject, EffectIndex>();

        /// <summary>Stand-in entry: the host fills the catalog with the content packs' effect defs at boot.</summary>
        public static void SetEntries(EffectDef[] newEntries)
        {
            entries = newEntries ?? new EffectDef[0];
            byPrefab.Clear();
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].index = (EffectIndex)i;
                if (entries[i].prefab) byPrefab[entries[i].prefab] = (EffectIndex)i;
            }
        }

        public static EffectDef GetEffectDef(EffectIndex effectIndex)
        {
            return effectIndex >= 0 && (int)effectIndex < entries.Length ? entries[(int)effectIndex] : null;
        }

        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            return effectPrefab && byPrefab.TryGetValue(effectPrefab, out EffectIndex index) ? index : EffectIndex.Invalid;
        }
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            EffectIndex index = EffectCatalog.FindEffectIndexFromPrefab(effectPrefab);
            if (index == EffectIndex.Invalid)
            {
                if (effectPrefab) Debug.LogError("EffectManager.SpawnEffect: the prefab \"" + effectPrefab.name + "\" is not a registered effect.");
                return;
            }
            SpawnEffect(index, effectData, transmit);
        }

        /// <summary>A live copy of the registered prefab at the data's origin and rotation, carrying a copy of the data.</summary>
        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            EffectDef def = EffectCatalog.GetEffectDef(effectIndex);
            // The transmit argument is ignored in this stub, so the effect is only made locally;
            // in the game a transmitted effect is also sent to the other clients.
            if (def == null || !def.prefab || effectData == null) return;
            GameObject effect = Object.Instantiate(def.prefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
                if (component.parentToReferencedTransform && effectData.rootObject) effect.transform.SetParent(effectData.rootObject.transform, true);
            }
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public string soundName;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    [System.Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    /// <summary>A camera shake source as plain data kept for the mod to set (nothing shakes here); it is destroyed once its duration has passed.</summary>
    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        public bool scaleShakeRadiusWithLocalScale;
        private float age;

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var emitter = new GameObject("ShakeEmitter").AddComponent<ShakeEmitter>();
            emitter.transform.position = position;
            emitter.wave = wave;
            emitter.duration = duration;
            emitter.radius = radius;
            emitter.scaleShakeRadiusWithLocalScale = scaleShakeRadiusWithLocalScale;
            return emitter;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }
}
