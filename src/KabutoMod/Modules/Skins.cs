/*
 * Builds a SkinDef for a model root from a name, icon, renderer list and two lists of parts, the
 * first turned on and the second turned off when the skin is applied.
 */
using RoR2;
using UnityEngine;

namespace KabutoMod.Modules
{
    public static class Skins
    {
        // A skin over the model's renderers that shows one set of parts and hides another.
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos,
            GameObject root, GameObject[] shown, GameObject[] hidden, UnlockableDef unlockableDef)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = skinName;
            skin.nameToken = skinName;
            skin.icon = skinIcon;
            skin.rootObject = root;
            // A copy of the array, so later changes to the caller's array leave the skin alone.
            skin.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skin.unlockableDef = unlockableDef;

            // A null list counts as empty, e.g. two shown and one hidden part give three
            // activations, shown ones first.
            int count = (shown?.Length ?? 0) + (hidden?.Length ?? 0);
            var activations = new SkinDef.GameObjectActivation[count];
            int i = 0;
            if (shown != null)
                foreach (GameObject part in shown) activations[i++] = new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true };
            if (hidden != null)
                foreach (GameObject part in hidden) activations[i++] = new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false };
            skin.gameObjectActivations = activations;
            return skin;
        }
    }
}
