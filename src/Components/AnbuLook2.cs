/*
 * Same behaviour as its base class, but it spawns the second prefab.
 */
using RoR2;
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
  public class AnbuLook2 : AnbuLook
  {
    protected override GameObject Prefab { get { return KabutoAssets.anbuPrefab2; } }
  }
}
