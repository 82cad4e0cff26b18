// Stand-in for R2API's PrefabAPI: named copies of prefabs kept out of the world (plain C#).
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = (GameObject)Engine.InstantiateAsset(g);
            clone.name = nameToSet;
            return clone;
        }
    }
}
