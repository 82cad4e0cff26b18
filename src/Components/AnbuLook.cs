/*
 * Replaces the body's visible model with an instance of a prefab. On start it raises the character
 * model's invisibility count so the original model is hidden, then parents the prefab instance
 * under the model base at zero offset and the shared model scale. Leap and Strike crossfade to
 * their clip and set a hold time, after which Update crossfades back to Stand. Destroying the
 * component also destroys the instance.
 */
using UnityEngine;

namespace KabutoMod.Survivors.Kabuto.Components
{
  public class AnbuLook : MonoBehaviour
  {
    private UnityEngine.Animator animator;
    private GameObject anbu;
    private float holdUntil;

    /// <summary>
    /// Subclasses override this to spawn another prefab; if it is null, the body stays hidden and
    /// nothing is shown in its place.
    /// </summary>
    protected virtual GameObject Prefab { get { return KabutoAssets.anbuPrefab; } }

    private void Start()
    {
      RoR2.CharacterBody body = GetComponent<RoR2.CharacterBody>();
      Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
      RoR2.CharacterModel rendering = model ? model.GetComponent<RoR2.CharacterModel>() : null;
      if (rendering) ++rendering.invisibilityCount;

      Transform anchor = body && body.modelLocator ? body.modelLocator.modelBaseTransform : transform;
      if (Prefab == null || anchor == null) return;
      anbu = UnityEngine.Object.Instantiate<GameObject>(Prefab, anchor);
      anbu.transform.localPosition = Vector3.zero;
      anbu.transform.localRotation = Quaternion.identity;
      anbu.transform.localScale = Vector3.one * KabutoStaticValues.modelScale;
      animator = anbu.GetComponentInChildren<UnityEngine.Animator>();
    }

    public void Leap(float duration)
    {
      holdUntil = Time.time + duration;
      if (animator) animator.CrossFadeInFixedTime("Leap", 0.05f);
    }

    public void Strike(float duration)
    {
      holdUntil = Time.time + duration;
      if (animator) animator.CrossFadeInFixedTime("Strike", 0.05f);
    }

    private void Update()
    {
      // A holdUntil of zero means nothing is being held, so Stand is crossfaded only once after
      // each Leap or Strike runs out.
      if (!animator || !(holdUntil > 0f) || Time.time <= holdUntil) return;
      holdUntil = 0f;
      animator.CrossFadeInFixedTime("Stand", 0.15f);
    }

    private void OnDestroy()
    {
      if (anbu) UnityEngine.Object.Destroy(anbu);
    }
  }
}
