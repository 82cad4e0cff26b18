// The characters of the other mods that share the bonds library: each such mod registers its
// survivor, a copy of the game's survivor body named with the maker's prefix, and its AI master.
using System.Collections;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace KabutoExample
{
    /// <summary>
    /// Registered through Register; the game then calls LoadStaticContentAsync,
    /// GenerateContentPackAsync and FinalizeAsync in that order on one instance.
    /// </summary>
    class Partners : IContentPackProvider
    {
        /// <summary>
        /// Names are case-sensitive: Session matches spawn arguments against this list exactly, and
        /// each name becomes the Quanenia&lt;name&gt;Body and Quanenia&lt;name&gt;MonsterMaster
        /// prefab names.
        /// </summary>
        public static readonly string[] roster =
        {
            "NarutoShippuden", "NarutoSage", "NarutoSixPaths", "SasukeShippuden", "SasukeMangekyou",
            "SasukeRinnegan", "Minato", "Haku", "Zabuza", "Madara", "Hashirama",
        };

        readonly ContentPack pack = new ContentPack { identifier = "Partners" };

        public string identifier => pack.identifier;

        public static void Register()
        {
            ContentManager.collectContentPackProviders += add => add(new Partners());
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // WaitForCompletion blocks, so the whole pack is built before the single yield.
            GameObject source = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
            GameObject ai = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoMonsterMaster.prefab").WaitForCompletion();
            foreach (string name in roster)
            {
                GameObject body = PrefabAPI.InstantiateClone(source, "Quanenia" + name + "Body", true);
                // The display token is the upper-cased name plus _NAME, e.g. Minato gives
                // MINATO_NAME.
                body.GetComponent<CharacterBody>().baseNameToken = name.ToUpperInvariant() + "_NAME";
                SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
                survivor.cachedName = name;
                survivor.bodyPrefab = body;
                GameObject master = PrefabAPI.InstantiateClone(ai, "Quanenia" + name + "MonsterMaster", true);
                // Points the cloned master at the cloned body, so it spawns the partner rather
                // than the source body.
                master.GetComponent<CharacterMaster>().bodyPrefab = body;
                pack.bodyPrefabs.Add(body);
                pack.masterPrefabs.Add(master);
                pack.survivorDefs.Add(survivor);
            }
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Hands the pack filled during loading to the game's output.
            ContentPack.Copy(pack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}
