/*
 * A roar skill that launches a fixed number of dragons on a timer. OnEnter aims, plays the throw
 * animation, reads the energy buff count on the authority and spends energy on the server.
 * FixedUpdate launches dragon n once fixedAge reaches roarLaunchAt + n × roarLaunchGap. The first
 * launch picks up to roarDragons nearby targets and an aim point, and every launch cycles through
 * those targets. Each launch builds a flight path, sends a networked effect and creates a
 * HakugekiStrike object carrying the damage and crit roll.
 */
using System.Collections.Generic;
using EntityStates;
using KabutoMod.Forms;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
  public class Hakugeki : BaseSkillState, IFormState
  {
    private readonly List<HurtBox> targets = new List<HurtBox>();
    private int launched;
    private float energyBonus;
    private Vector3 aimedAt;

    public override void OnEnter()
    {
      base.OnEnter();
      StartAimMode(1.6f);
      PlayAnimation("Gesture, Override", "SnakeHakugeki", "ThrowBomb.playbackRate", 1.375f, 0f);
      StormVoice.Say(gameObject, KabutoVoiceLines.Roar, 1f, true);
      // The bonus from all energy stacks is split evenly across the dragons, and each dragon adds
      // its share to its damage.
      if (isAuthority) energyBonus = KabutoStaticValues.roarPerEnergy * characterBody.GetBuffCount(KabutoBuffs.energyBuff) / KabutoStaticValues.roarDragons;
      if (NetworkServer.active) Passive.SpendEnergy(characterBody);
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      // A while loop is used, so a long tick can launch several dragons at once; launched++ passes
      // each dragon its index before the count goes up.
      while (launched < KabutoStaticValues.roarDragons && fixedAge >= KabutoStaticValues.roarLaunchAt + launched * KabutoStaticValues.roarLaunchGap)
        Launch(launched++);
      if (isAuthority && fixedAge >= KabutoStaticValues.roarDuration) outer.SetNextStateToMain();
    }

    public override void OnExit()
    {
      // The gesture layer is cleared only when the state is left before the roar finishes.
      if (fixedAge < KabutoStaticValues.roarDuration) PlayCrossfade("Gesture, Override", "BufferEmpty", 0.15f);
      base.OnExit();
    }

    private void PickTargets()
    {
      aimedAt = Targets.AimPoint(gameObject, GetAimRay(), KabutoStaticValues.roarRange);
      foreach (HurtBox h in Targets.Near(GetTeam(), characterBody.corePosition, KabutoStaticValues.roarRange))
      {
        // At most roarDragons targets are kept, in the order Targets.Near returns them.
        if (targets.Count >= KabutoStaticValues.roarDragons) return;
        targets.Add(h);
      }
    }

    private void Launch(int index)
    {
      if (index == 0) Util.PlaySound(KabutoSounds.dragons, gameObject);
      // Every peer plays the sound, but only the authority picks targets and creates strikes, so
      // the targets list stays empty elsewhere.
      if (!isAuthority) return;
      if (index == 0) PickTargets();
      // Targets are reused in turn. For example, 3 dragons and 2 targets give targets 0, 1, 0;
      // with no targets each dragon heads for its hold point.
      HurtBox target = targets.Count > 0 ? targets[index % targets.Count] : null;
      CharacterBody body = target && target.healthComponent ? target.healthComponent.body : null;
      Transform hand = FindModelChild("SnakeHandR");
      if (!hand) hand = FindModelChild("HandR");
      Vector3 spawnPoint = hand ? hand.position : characterBody.corePosition;
      const float HoldDistance = 30f;
      Quaternion spread = Quaternion.AngleAxis(index * 120f + 45f, Vector3.up);
      // The first dragon holds exactly at the aim point; the others hold 1.5 units away from it at
      // 165° and 285°.
      Vector3 hold = aimedAt + spread * Vector3.forward * (index == 0 ? 0f : 1.5f);
      Vector3 into = (body ? body.corePosition : hold) - spawnPoint;
      Vector3 aimed = HakugekiPath.LaunchHeading(into.sqrMagnitude > 0.01f ? into : GetAimRay().direction, index);
      if (into.sqrMagnitude > 0.01f)
        aimed = Vector3.Slerp(aimed, into.normalized, Mathf.Clamp01(1f - into.magnitude / HoldDistance));
      if (KabutoAssets.dragonEffect)
      {
        var effectData = new EffectData
        {
          origin = spawnPoint, start = hold,
          rotation = Quaternion.LookRotation(aimed), genericUInt = (uint)index
        };
        if (body) effectData.SetNetworkedObjectReference(body.gameObject);
        EffectManager.SpawnEffect(KabutoAssets.dragonEffect, effectData, true);
      }

      var strike = new GameObject("KabutoHakugekiStrike").AddComponent<HakugekiStrike>();
      strike.path = new HakugekiPath(spawnPoint, aimed, body, hold);
      strike.attacker = gameObject;
      strike.team = GetTeam();
      strike.damage = (KabutoStaticValues.roarDamage + energyBonus) * damageStat;
      strike.crit = RollCrit();
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
      // Until every dragon has launched, only priority skills can interrupt.
      return launched < KabutoStaticValues.roarDragons ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
    }
  }
}
