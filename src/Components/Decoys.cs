/*
 * Builds three decoy body and master prefab pairs from the main body at setup time, and spawns
 * them for an owner at runtime. Init clones the body for each of the two guard looks and the shed
 * skin. Each clone has its form controller and voice removed, gets a look component, scaled
 * health, and a life state used as initial, main and preferred state, plus a death state. The body
 * indexes and the set of items that must not be copied are only known after the catalog loads, so
 * IsDecoy, IsGuard and the Summon item filter depend on that load callback. GuardLife, the guard's
 * life state, taunts, leaps and slashes on timers, and DecoyEnd hides the model when the decoy
 * dies.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using KabutoMod.Forms;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.Bonds;
using KabutoMod.Survivors.Kabuto.SkillStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace KabutoMod.Survivors.Kabuto.Components
{
  /// <summary>
  /// Builds and summons the decoy bodies: two guard copies and a shed skin, each cloned from
  /// the main body with its forms and voice stripped and its own life and death states.
  /// </summary>
  public static class Decoys
  {
    public static GameObject guardBodyPrefab, guardMasterPrefab;
    public static GameObject guardBody2Prefab, guardMaster2Prefab;
    public static GameObject skinBodyPrefab, skinMasterPrefab;
    /// <summary>
    /// These stay BodyIndex.None until the onLoad callback fills them in.
    /// </summary>
    private static BodyIndex guardIndex = BodyIndex.None, guard2Index = BodyIndex.None, skinIndex = BodyIndex.None;

    /// <summary>
    /// Items left out when a decoy copies its owner's inventory; it is empty until the catalog has
    /// loaded.
    /// </summary>
    private static readonly HashSet<ItemIndex> notCopied = new HashSet<ItemIndex>();

    public static void Init(GameObject kabutoBodyPrefab)
    {
      guardBodyPrefab = MakeBody(kabutoBodyPrefab, "QuaneniaKabutoAnbuGuardBody", "GUARD_NAME",
        typeof(GuardLife), typeof(DecoyEnd), typeof(AnbuLook), KabutoStaticValues.guardHealthShare);
      guardMasterPrefab = MakeMaster(guardBodyPrefab, "QuaneniaKabutoAnbuGuardMaster");
      guardBody2Prefab = MakeBody(kabutoBodyPrefab, "QuaneniaKabutoAnbuGuard2Body", "GUARD_NAME",
        typeof(GuardLife), typeof(DecoyEnd), typeof(AnbuLook2), KabutoStaticValues.guardHealthShare);
      guardMaster2Prefab = MakeMaster(guardBody2Prefab, "QuaneniaKabutoAnbuGuard2Master");
      skinBodyPrefab = MakeBody(kabutoBodyPrefab, "QuaneniaKabutoShedSkinBody", "SKIN_NAME",
        typeof(SkinLife), typeof(SkinBurst), typeof(SkinLook), 1f);
      skinMasterPrefab = MakeMaster(skinBodyPrefab, "QuaneniaKabutoShedSkinMaster");
      // Body indexes only exist once the body catalog is built, so the lookups wait for
      // application load.
      RoR2Application.onLoad += () =>
      {
        guardIndex = BodyCatalog.FindBodyIndex(guardBodyPrefab);
        guard2Index = BodyCatalog.FindBodyIndex(guardBody2Prefab);
        skinIndex = BodyCatalog.FindBodyIndex(skinBodyPrefab);
        // Items that are missing, or that have no index, are skipped rather than added as None.
        foreach (ItemDef item in new[]
                   { RoR2Content.Items.ExtraLife, DLC1Content.Items.ExtraLifeVoid, RoR2Content.Items.BeetleGland, RoR2Content.Items.RoboBallBuddy })
          if (item && item.itemIndex != ItemIndex.None) notCopied.Add(item.itemIndex);
        // Further exclusions are added by name to the same set, so every decoy summon uses them.
        EdoTensei.NotCopiedByName(notCopied);
      };
    }

    private static GameObject MakeBody(GameObject source, string name, string token, Type life, Type end, Type look,
      float healthShare)
    {
      // The final true registers the clone for networking, so summoned copies can spawn on
      // clients.
      GameObject body = PrefabAPI.InstantiateClone(source, name, true);
      foreach (Type t in new[] { typeof(FormController), typeof(KabutoVoice) })
        foreach (Component c in body.GetComponents(t)) UnityEngine.Object.DestroyImmediate(c, true);
      body.AddComponent(look);
      CharacterBody characterBody = body.GetComponent<CharacterBody>();
      characterBody.baseNameToken = KabutoSurvivor.KABUTO_PREFIX + token;
      // Base and per-level health are both scaled, so the share holds at every level; the skin
      // passes 1 and keeps full health.
      characterBody.baseMaxHealth *= healthShare;
      characterBody.levelMaxHealth *= healthShare;
      // The life state is set as preferred, initial and main state, so returning the Body machine
      // to main puts the decoy back into it rather than the player's main state.
      characterBody.preferredInitialStateType = new SerializableEntityStateType(life);
      SkillLocator skills = body.GetComponent<SkillLocator>();
      if (skills) skills.passiveSkill.enabled = false;
      // The Body state machine is assumed to exist on the source prefab; a missing one would throw
      // here.
      EntityStateMachine sm = EntityStateMachine.FindByCustomName(body, "Body");
      sm.initialStateType = new SerializableEntityStateType(life);
      sm.mainStateType = new SerializableEntityStateType(life);
      body.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(end);
      Content.AddCharacterBodyPrefab(body);
      return body;
    }

    private static GameObject MakeMaster(GameObject bodyPrefab, string name)
    {
      GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, name);
      // The master is removed with its body, so decoys that die leave no master behind.
      master.GetComponent<CharacterMaster>().destroyOnBodyDeath = true;
      // All skill drivers are removed, so the AI never picks skills and the life state alone
      // decides what the body does.
      foreach (AISkillDriver d in master.GetComponents<AISkillDriver>())
        UnityEngine.Object.DestroyImmediate(d, true);
      return master;
    }

    public static bool IsDecoy(CharacterBody body)
    {
      // The None check matters before load: every stored index is still None then, and a body
      // without an index would otherwise count as a decoy.
      return body && body.bodyIndex != BodyIndex.None &&
             (body.bodyIndex == guardIndex || body.bodyIndex == guard2Index || body.bodyIndex == skinIndex);
    }

    /// <summary>Either copy of the guard.</summary>
    public static bool IsGuard(CharacterBody body)
    {
      return body && body.bodyIndex != BodyIndex.None && (body.bodyIndex == guardIndex || body.bodyIndex == guard2Index);
    }

    /// <summary>The first guard master for an even side, the second for an odd one.</summary>
    public static GameObject GuardMaster(int side)
    {
      // For example, side 4 gives the first master and side 3 the second; a negative odd side such
      // as -1 has remainder -1, so it also gives the second.
      return side % 2 == 0 ? guardMasterPrefab : guardMaster2Prefab;
    }

    public static CharacterBody Summon(GameObject masterPrefab, CharacterBody owner, Vector3 position,
      Quaternion rotation)
    {
      // Summoning only runs on the server and needs a living owner with a master; otherwise it
      // returns null.
      if (!NetworkServer.active || !owner || !owner.master || !masterPrefab) return null;
      CharacterMaster master = new MasterSummon
      {
        masterPrefab = masterPrefab,
        position = position,
        rotation = rotation,
        summonerBodyObject = owner.gameObject,
        ignoreTeamMemberLimit = true,
        inventoryToCopy = owner.inventory,
        inventoryItemCopyFilter = item => Inventory.defaultItemCopyFilterDelegate(item) && !notCopied.Contains(item)
      }.Perform();
      // If Perform fails it returns no master, and the caller gets null instead of a body.
      return master ? master.GetBody() : null;
    }
  }

  /// <summary>
  /// The summoned guard: draws nearby enemies onto itself, leaps at targets out of reach,
  /// slashes those in range and dies once its lifetime is over.
  /// </summary>
  public class GuardLife : BaseState
  {
    // While a leap is in the air the guard neither brakes nor slashes.
    private const float leapUp = 8f, leapAirTime = 0.5f, leapSpeedCap = 45f, leapRest = 0.30f;
    /// <summary>
    /// tauntTimer starts at zero, so the first taunt happens on the first server tick.
    /// </summary>
    private float tauntTimer, leapReadyAt, leapEnd;
    /// <summary>
    /// The first slash attempt comes 0.35 seconds after the guard appears.
    /// </summary>
    private float slashTimer = 0.35f;

    public override void OnEnter()
    {
      base.OnEnter();
      Util.PlaySound(KabutoSounds.summon, gameObject);
      if (NetworkServer.active && KabutoAssets.paperEffect)
        EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData
        {
          origin = characterBody.corePosition, scale = 1.2f
        }, true);
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      // A leap lasts until leapEnd. During a leap the guard is neither braked nor ticking toward a
      // slash.
      bool leaping = Time.fixedTime < leapEnd;
      if (characterMotor && isAuthority)
      {
        characterMotor.moveDirection = Vector3.zero;
        if (!leaping)
          characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
      }

      if (!leaping)
      {
        slashTimer -= Time.fixedDeltaTime;
        // When Act neither leaps nor slashes, for example with no target or with a leap still
        // resting, slashTimer stays at or below zero and Act is tried again every tick.
        if (slashTimer <= 0f) Act();
      }

      if (NetworkServer.active)
      {
        tauntTimer -= Time.fixedDeltaTime;
        if (tauntTimer <= 0f)
        {
          tauntTimer = KabutoStaticValues.guardTauntGap;
          Taunt();
        }
      }

      // The life ends at guardLifetime plus the SummonLife bonus for this body. The alive check
      // means SummonGone is reported once, just before the suicide, and not again after death.
      if (NetworkServer.active && fixedAge >= KabutoStaticValues.guardLifetime + SummonLife.Bonus(characterBody) && healthComponent && healthComponent.alive)
      {
        KabutoKizuna.SummonGone(Passive.Owner(characterBody), characterBody.corePosition);
        healthComponent.Suicide(null, null);
      }
    }

    /// <summary>
    /// Every living enemy within range has each of its AIs pointed at the guard's body,
    /// with attention topped up.
    /// </summary>
    private void Taunt()
    {
      if (!characterBody || !healthComponent || !healthComponent.alive) return;
      TeamIndex team = GetTeam();
      Vector3 mine = characterBody.corePosition;
      // Distances are compared squared, which avoids a square root for each master.
      const float tauntRangeSqr = KabutoStaticValues.guardTauntRadius * KabutoStaticValues.guardTauntRadius;
      foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
      {
        // Allies and masters with no team are never taunted.
        if (!master || master.teamIndex == team || master.teamIndex == TeamIndex.None) continue;
        CharacterBody body = master.GetBody();
        if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
        if ((body.corePosition - mine).sqrMagnitude > tauntRangeSqr) continue;
        foreach (BaseAI ai in master.GetComponents<BaseAI>())
        {
          ai.currentEnemy.gameObject = characterBody.gameObject;
          ai.currentEnemy.bestHurtBox = characterBody.mainHurtBox;
          // Attention is reset to its full duration at each taunt, so the redirect holds as long
          // as taunts keep coming within that time.
          ai.enemyAttention = ai.enemyAttentionDuration;
        }
      }
    }

    private void Act()
    {
      HurtBox target = Command.Pick(GetTeam(), characterBody.corePosition, KabutoStaticValues.guardSearch);
      if (!target) return;
      Vector3 to = target.transform.position - transform.position;
      to.y = 0f;
      float dist = to.magnitude;
      Vector3 dir = dist > 0.1f ? to / dist : transform.forward;
      if (characterDirection) characterDirection.forward = dir;
      CharacterBody targetBody = target.healthComponent ? target.healthComponent.body : null;
      // Distance is measured to the target's edge. For example, 6 units to a body of radius 1.5
      // gives 4.5, which is beyond the 3.9 reach, so the guard leaps.
      dist = Mathf.Max(0f, dist - (targetBody ? targetBody.radius : 0f));
      if (dist > 3.9f)
      {
        if (Time.fixedTime >= leapReadyAt) Leap(dir, dist);
        return;
      }
      slashTimer = KabutoStaticValues.guardSlashGap;
      Slash(target, dir);
    }

    private void Leap(Vector3 direction, float distance)
    {
      // Speed is chosen to land about 2.1 units short within the air time. For example, distance
      // 10 gives a gap of 7.9 and speed 15.8; distance 30 gives 55.8, which is capped to 45.
      float gap = Mathf.Max(0f, distance - 2.1f);
      float speed = Mathf.Min(leapSpeedCap, gap / leapAirTime);
      leapEnd = Time.fixedTime + leapAirTime;
      // The next leap can come 0.5 + 0.30 = 0.8 seconds after this one starts.
      leapReadyAt = leapEnd + leapRest;
      // slashTimer only ticks after landing, so the first slash comes 0.6 seconds after touchdown.
      slashTimer = 0.6f;
      if (characterMotor && isAuthority)
      {
        characterMotor.Motor.ForceUnground();
        characterMotor.velocity = direction * speed + Vector3.up * leapUp;
      }
      AnbuLook look = GetComponent<AnbuLook>();
      if (look) look.Leap(leapAirTime);
      Util.PlaySound(KabutoSounds.leap, gameObject);
    }

    private void Slash(HurtBox target, Vector3 direction)
    {
      AnbuLook look = GetComponent<AnbuLook>();
      if (look) look.Strike(0.5f);
      Util.PlaySound(KabutoSounds.slash, gameObject);
      // The look and sound play on every peer, but damage is only dealt on the server.
      if (!NetworkServer.active) return;
      Vector3 toTarget = target.transform.position - transform.position;
      toTarget.y = 0f;
      float range = toTarget.magnitude;
      // Targets farther than 3 units flat are hit at their own position; nearer ones at a point
      // 1.8 units in front of the guard.
      Vector3 center = range > 3f ? target.transform.position : characterBody.corePosition + direction * 1.8f;
      var strike = new BlastAttack
      {
        attacker = gameObject,
        inflictor = gameObject,
        teamIndex = GetTeam(),
        attackerFiltering = AttackerFiltering.NeverHitSelf,
        position = center,
        radius = KabutoStaticValues.guardSlashRadius,
        falloffModel = BlastAttack.FalloffModel.None,
        baseDamage = KabutoStaticValues.guardSlashDamage * damageStat,
        baseForce = 200f,
        crit = RollCrit(),
        damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
        procCoefficient = 0.7f
      };
      // The modded damage type tags these hits as the guard's own.
      DamageAPI.AddModdedDamageType(strike, KabutoDamage.guard);
      if (strike.Fire().hitCount > 0) Util.PlaySound(KabutoSounds.cut, gameObject);
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
      // Only a death can interrupt the guard's life state.
      return InterruptPriority.Death;
    }
  }

  /// <summary>
  /// A decoy's death: the model is hidden, the guard look removed and a paper effect left behind.
  /// </summary>
  public class DecoyEnd : GenericCharacterDeath
  {
    public override void OnEnter()
    {
      base.OnEnter();
      // The position is read before hiding, so the paper effect appears where the decoy stood.
      Vector3 at = characterBody ? characterBody.corePosition : transform.position;
      HideAll(this);
      Util.PlaySound(KabutoSounds.paper, gameObject);
      if (NetworkServer.active && KabutoAssets.paperEffect)
        EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData
        {
          origin = at, scale = 1.2f
        }, true);
    }

    public static void HideAll(EntityState state)
    {
      ModelLocator locator = state.outer ? state.outer.GetComponent<ModelLocator>() : null;
      Transform model = locator ? locator.modelTransform : null;
      CharacterModel rendering = model ? model.GetComponent<CharacterModel>() : null;
      if (rendering) ++rendering.invisibilityCount;
      AnbuLook anbu = state.outer ? state.outer.GetComponent<AnbuLook>() : null;
      if (anbu) UnityEngine.Object.Destroy(anbu);
    }

    public override bool shouldAutoDestroy
    {
      get { return true; }
    }

    /// <summary>
    /// Left empty so no death animation plays on the hidden model.
    /// </summary>
    public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
    {
    }
  }
}
