using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Bonds
{
    //  Bonus seconds of life given to a summon by a bond — kept apart from any other.
    public class SummonLife : MonoBehaviour
    {
        /// <summary>
        /// Returns 0 for a null body or for a summon never given bonus life.
        /// </summary>
        public static float Bonus(CharacterBody body)
        {
            var life = body ? body.GetComponent<SummonLife>() : null;
            return life ? life.bonus : 0f;
        }

        /// <summary>
        /// The component is added on first use, and later calls add to the same total.
        /// </summary>
        public static void Add(CharacterBody body, float seconds)
        {
            if (!body) return;
            var life = body.GetComponent<SummonLife>();
            if (!life) life = body.gameObject.AddComponent<SummonLife>();
            life.bonus += seconds;
        }

        public float bonus;
    }
}
