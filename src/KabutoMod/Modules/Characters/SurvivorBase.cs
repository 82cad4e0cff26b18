using R2API;
using RoR2;
using UnityEngine;

namespace KabutoMod.Modules.Characters
{
    // A character the player can pick: besides its body, the model shown on the select screen
    // and the survivor def with its tokens and place in the list.
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>
    {
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();
            InitializeDisplayPrefab();
            InitializeSurvivor();
        }

        // The bundle's display model, kept as an asset and wearing the same materials; without
        // it displayPrefab stays null.
        protected void InitializeDisplayPrefab()
        {
            GameObject source = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (!source)
            {
                Log.ErrorAssetBundle(displayPrefabName, assetBundle.name);
                return;
            }
            displayPrefab = PrefabAPI.InstantiateClone(source, displayPrefabName, false);
            CharacterModel model = Asset.GetOrAdd<CharacterModel>(displayPrefab);
            model.body = null;
            model.baseRendererInfos = RendererInfos(displayPrefab);
        }

        protected void InitializeSurvivor()
        {
            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = bodyName;
            survivor.cachedName = bodyName;
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.primaryColor = builtInfo.bodyColor;
            survivor.displayNameToken = survivorTokenPrefix + "NAME";
            survivor.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivor.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivor.desiredSortPosition = builtInfo.sortPosition;
            survivor.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivor);
            if (characterUnlockableDef) Content.AddUnlockableDef(characterUnlockableDef);
        }
    }
}
