/*
 * Creates the survivor's eight buff definitions with icons from the asset bundle and shared tint
 * colours, and stores each in a static field. The reanimated and revived buffs share the
 * special-skill icon. Tag in the damage helpers checks reanimatedBuff, so this must run before
 * those checks mean anything.
 */
using KabutoMod.Modules;
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto
{
    public static class KabutoBuffs
    {
        /// <summary>
        /// Shared tint colours: paper is used by four buffs, snakeEye by two and sage by one;
        /// petrified uses its own grey.
        /// </summary>
        public static readonly Color paper = new Color(0.9f, 0.86f, 0.76f);
        public static readonly Color snakeEye = new Color(1.0f, 0.82f, 0.25f);
        public static readonly Color sage = new Color(0.75f, 0.9f, 0.55f);

        public static BuffDef sacrificeBuff;
        public static BuffDef markBuff;
        public static BuffDef reanimatedBuff;
        public static BuffDef rootBuff;
        public static BuffDef guardRushBuff;
        public static BuffDef energyBuff;
        public static BuffDef petrifiedBuff;
        public static BuffDef revivedBuff;

        /// <summary>
        /// Icons are looked up by name in the given bundle; the two booleans after each colour are
        /// passed through unchanged to Content.CreateAndAddBuff.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            sacrificeBuff = Content.CreateAndAddBuff("KabutoSacrifice",
                assetBundle.LoadAsset<Sprite>("texKabutoPassiveIcon"), paper, true, false);
            markBuff = Content.CreateAndAddBuff("KabutoMark",
                assetBundle.LoadAsset<Sprite>("texKabutoPrimaryIcon"), snakeEye, false, true);
            reanimatedBuff = Content.CreateAndAddBuff("KabutoReanimated",
                assetBundle.LoadAsset<Sprite>("texKabutoSpecialIcon"), paper, true, false);
            rootBuff = Content.CreateAndAddBuff("KabutoSnakeHold",
                assetBundle.LoadAsset<Sprite>("texKabutoSecondaryIcon"), snakeEye, false, true);
            guardRushBuff = Content.CreateAndAddBuff("KabutoGuardRush",
                assetBundle.LoadAsset<Sprite>("texKabutoUtilityIcon"), paper, false, false);
            energyBuff = Content.CreateAndAddBuff("KabutoRyuchiEnergy",
                assetBundle.LoadAsset<Sprite>("texKabutoSnakePassiveIcon"), sage, true, false);
            petrifiedBuff = Content.CreateAndAddBuff("KabutoPetrified",
                assetBundle.LoadAsset<Sprite>("texKabutoTransformIcon"), new Color(0.5f, 0.5f, 0.5f), false, false);
            revivedBuff = Content.CreateAndAddBuff("KabutoRevived",
                assetBundle.LoadAsset<Sprite>("texKabutoSpecialIcon"), paper, false, true);
        }
    }
}
