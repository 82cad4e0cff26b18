/*
 * Start finds the body's model and animator and applies the shed-skin look once. LateUpdate then
 * reapplies it each frame during a short settle period and stops the animator after a brief delay.
 * Each material it makes is tracked in a list and destroyed together with the component.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace KabutoMod.Survivors.Kabuto.Components
{
  /// <summary>
  /// Shows the shed skin: the snake renderers come out, the cloak ones are hidden, each body
  /// material is swapped for a copy of the molt material keeping its texture, and the
  /// animation is frozen shortly after the skin appears.
  /// </summary>
  public class SkinLook : MonoBehaviour
  {
    private const float settleFor = 0.6f, freezeAt = 0.12f;
    private Transform model;
    private Animator animator;
    private float age;
    private readonly System.Collections.Generic.List<Material> copies = new System.Collections.Generic.List<Material>();

    private void Start()
    {
      RoR2.CharacterBody body = GetComponent<RoR2.CharacterBody>();
      model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
      animator = model ? model.GetComponent<Animator>() : null;
      Apply();
    }

    private void LateUpdate()
    {
      age += Time.deltaTime;
      // Apply repeats each frame for the first 0.6 seconds. Materials already swapped in are
      // skipped, so a repeat only replaces materials that were set back to something else.
      if (age < settleFor) Apply();
      // At 0.12 seconds the animator speed is set to 0 and is never restored, so the skin holds
      // that pose.
      if (animator && animator.speed > 0f && age >= freezeAt) animator.speed = 0f;
    }

    private void Apply()
    {
      if (!model) return;
      ChildLocator shells = model.GetComponent<ChildLocator>();
      if (shells)
      {
        foreach (string name in KabutoSkins.snakeRenderers)
          SetActive(shells, name, true);
        foreach (string name in KabutoSkins.cloakRenderers)
          SetActive(shells, name, false);
      }

      if (animator) animator.SetFloat("Snake", 1f);

      CharacterModel rendering = model.GetComponent<CharacterModel>();
      // If there is no molt material, the shed-skin material is used; with neither, only the
      // renderer toggles apply.
      Material sheen = KabutoAssets.moltMaterial ? KabutoAssets.moltMaterial : KabutoAssets.shedSkinMaterial;
      if (!rendering || !sheen) return;
      for (int i = 0; i < rendering.baseRendererInfos.Length; i++)
      {
        Material theirs = rendering.baseRendererInfos[i].defaultMaterial;
        // A slot already holding one of the copies is left alone, which stops the copies from
        // piling up across repeats.
        if (theirs && copies.Contains(theirs)) continue;
        var copy = new Material(sheen);
        if (theirs && theirs.HasProperty("_MainTex") && copy.HasProperty("_MainTex"))
          copy.SetTexture("_MainTex", theirs.GetTexture("_MainTex"));
        copies.Add(copy);
        rendering.baseRendererInfos[i].defaultMaterial = copy;
        // Shadows are switched off on every swapped renderer.
        rendering.baseRendererInfos[i].defaultShadowCastingMode = ShadowCastingMode.Off;
      }
    }

    private void OnDestroy()
    {
      // The copies belong only to this component, so they are destroyed along with it.
      foreach (Material m in copies)
        if (m) UnityEngine.Object.Destroy(m);
    }

    private static void SetActive(ChildLocator children, string name, bool active)
    {
      Transform t = children.FindChild(name);
      if (t) t.gameObject.SetActive(active);
    }
  }
}
