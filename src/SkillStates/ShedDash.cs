/*
 * A dash that leaves a shed skin decoy behind. On the authority, facing comes from the flattened
 * aim and direction from move input, or straight backwards with no input, and the two choose one
 * of four dash clips. The authority also cancels the combo and starts flight when airborne. On the
 * server it grants brief invincibility, summons the skin at the feet and spawns dust. FixedUpdate
 * moves at a fixed speed for slitherDuration and then hands back to main. Direction, facing and
 * clip are serialized with the state, so other copies use the same values instead of the defaults.
 */
using EntityStates;
using KabutoMod.Forms;
using KabutoMod.Modules;
using KabutoMod.Survivors.Kabuto.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.SkillStates
{
  public class ShedDash : BaseSkillState, IFormState
  {
    private string clip = "SnakeDashB";
    private Vector3 direction, facing;

    public override void OnEnter()
    {
      base.OnEnter();
      if (isAuthority)
      {
        facing = GetAimRay().direction; facing.y = 0f;
        facing = facing.sqrMagnitude > 0.001f ? facing.normalized : transform.forward;
        // With no input the dash goes backwards, which ClipFor turns into SnakeDashB, since
        // forward is -1.
        direction = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f ? inputBank.moveVector : -facing;
        direction.y = 0f;
        direction = direction.sqrMagnitude > 0.001f ? direction.normalized : -facing;
        clip = ClipFor(facing, direction);
        SkillCancel.CancelCombo(gameObject);
        if (characterMotor && !characterMotor.isGrounded) LaunchFlight.Begin(characterBody, true);
      }
      Play();
      if (NetworkServer.active)
      {
        // The invincibility lasts 0.45 seconds from the start of the dash.
        characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.45f);
        Quaternion rotation = Quaternion.LookRotation(characterDirection ? characterDirection.forward : transform.forward);
        // The skin appears 0.1 units above the feet, facing the way the body faces at that moment.
        Decoys.Summon(Decoys.skinMasterPrefab, characterBody, characterBody.footPosition + Vector3.up * 0.1f, rotation);
        if (KabutoAssets.dustEffect)
          EffectManager.SpawnEffect(KabutoAssets.dustEffect, new EffectData
          {
            origin = characterBody.footPosition, scale = 1f
          }, true);
      }
    }

    private static string ClipFor(Vector3 facing, Vector3 direction)
    {
      float forward = Vector3.Dot(direction, facing);
      // Cross(up, facing) is the right-hand side. For example, facing +z with direction +x gives
      // forward 0 and side 1, so the clip is SnakeDashR. On a tie, forward or back wins.
      float side = Vector3.Dot(direction, Vector3.Cross(Vector3.up, facing));
      if (Mathf.Abs(forward) >= Mathf.Abs(side)) return forward >= 0f ? "SnakeDashF" : "SnakeDashB";
      return side >= 0f ? "SnakeDashR" : "SnakeDashL";
    }

    private void Play()
    {
      PlayCrossfade("FullBody, Override", clip, "Roll.playbackRate", 0.48f, 0.04f);
      Util.PlaySound(KabutoSounds.shed, gameObject);
      StormVoice.Say(gameObject, KabutoVoiceLines.Shed, 0.5f);
    }

    public override void FixedUpdate()
    {
      base.FixedUpdate();
      if (!isAuthority || !characterMotor) return;
      if (characterDirection && facing.sqrMagnitude > 0.01f) characterDirection.forward = facing;
      characterMotor.moveDirection = Vector3.zero;
      // The speed is constant, so the dash covers slitherDistance over slitherDuration.
      if (fixedAge < KabutoStaticValues.slitherDuration) { characterMotor.velocity = direction * (KabutoStaticValues.slitherDistance / KabutoStaticValues.slitherDuration); return; }
      // On the last tick the body keeps moving at its own move speed as the state hands back to
      // main.
      characterMotor.velocity = direction * characterBody.moveSpeed;
      outer.SetNextStateToMain();
    }

    public override void OnExit()
    {
      PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
      base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
      return InterruptPriority.PrioritySkill;
    }

    public override void OnSerialize(NetworkWriter writer)
    {
      base.OnSerialize(writer);
      writer.Write(direction); writer.Write(facing); writer.Write(clip);
    }

    public override void OnDeserialize(NetworkReader reader)
    {
      base.OnDeserialize(reader);
      direction = reader.ReadVector3(); facing = reader.ReadVector3(); clip = reader.ReadString();
    }
  }
}
