/*
 * Drives a decoy clone's short life and death, and a special that raises fighters from coffins
 * beside the caster. SkinLife holds a clone in place and, on the server, kills it once its
 * lifetime runs out; SkinBurst then hides it, plays a sound and, on the server, fires a blast at
 * its core. EdoTensei.Cast places two coffins from the flattened aim, hits around each shortly
 * after, and later raises characters from a lazily built pool or revives a fallen ally. The raised
 * get a copy of the caster's inventory minus a filtered item set that Init fills on load. Empower
 * tops up buffs or calls another mod's method for specific characters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using KabutoMod.Survivors.Kabuto.Bonds;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace KabutoMod.Survivors.Kabuto.Components {
	/// <summary>
	/// Returning Death from GetMinimumInterruptPriority means only a death-level interrupt can
	/// replace this state, so the clone is not knocked into other states while it waits out
	/// skinLifetime.
	/// </summary>
	public class SkinLife : BaseState {
		public override void OnEnter() {
			base.OnEnter();
			PlayAnimation("FullBody, Override", "BufferEmpty");
		}

		public override void FixedUpdate() {
			base.FixedUpdate();
			// Stay put, keep gravity steady: this state exists to be briefly seen, not to move.
			if (characterMotor && isAuthority) {
				characterMotor.moveDirection = Vector3.zero;
				// Only downward vertical speed survives: a y of 3 becomes 0 while -5 stays -5, so
				// the clone can fall but never rise or slide.
				characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
			}
			// Runs only on the server, and the alive check stops Suicide from being called once
			// the body has died.
			if (NetworkServer.active && fixedAge >= KabutoStaticValues.skinLifetime && healthComponent && healthComponent.alive) {
				healthComponent.Suicide();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority() {
			return InterruptPriority.Death;
		}
	}

	/// <summary>
	/// A death state with an empty PlayDeathAnimation, so no death animation plays, and
	/// shouldAutoDestroy is true.
	/// </summary>
	public class SkinBurst : GenericCharacterDeath {
		public override void OnEnter() {
			base.OnEnter();
			// Position is read before the clone is hidden, falling back to the transform when
			// there is no body.
			Vector3 position = characterBody ? characterBody.corePosition : transform.position;
			// The clone stops drawing the instant it starts dying, not a second later.
			DecoyEnd.HideAll(this);
			// Sounds that follow the entity die with the event: this one must be heard from the spot.
			Util.PlaySound(KabutoSounds.shed, gameObject);

			// Clients stop here, after hiding and sound; the effect and blast exist only on the
			// server.
			if (!NetworkServer.active) {
				return;
			}
			if (KabutoAssets.paperEffect) {
				EffectManager.SpawnEffect(KabutoAssets.paperEffect, new EffectData {
					origin = position,
					scale = 3f
				}, true);
			}
			// Without a body the team falls back to Player and damage uses a base of 12, so a
			// coefficient of 2 would give 24 in that case.
			BlastAttack blast = new BlastAttack {
				attacker = gameObject,
				inflictor = gameObject,
				teamIndex = characterBody ? characterBody.teamComponent.teamIndex : TeamIndex.Player,
				// Never hits the clone itself.
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = position,
				radius = KabutoStaticValues.skinBurstRadius,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = KabutoStaticValues.skinBurstDamage * (characterBody ? characterBody.damage : 12f),
				baseForce = 600f,
				crit = characterBody && characterBody.RollCrit(),
				damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
				procCoefficient = 1f
			};
			DamageAPI.AddModdedDamageType(blast, KabutoDamage.skin);
			blast.Fire();
		}

		public override bool shouldAutoDestroy => true;

		public override void PlayDeathAnimation(float crossfadeDuration = 0.1f) {
		}
	}

	// The reanimation: two coffins rise beside the caster and raise fighters taken from the
	// characters of other mods, or bring back a fallen ally.
	public static class EdoTensei {
		/// <summary>
		/// Pool resolves each name through Kizuna.OwnMasterPrefab, drops those not found and keeps
		/// this order.
		/// </summary>
		public static readonly string[] characters = {
			"NarutoShippudenBody", "NarutoSageBody", "NarutoSixPathsBody",
			"SasukeShippudenBody", "SasukeMangekyouBody", "SasukeRinneganBody",
			"MinatoBody", "HakuBody", "ZabuzaBody", "MadaraBody", "HashiramaBody"
		};

		// Specials counted as confirmed by name.
		static readonly HashSet<string> confirmed = new HashSet<string> {
			"MadaraTengaiShinsei"
		};

		/// <summary>
		/// False when the skill or its def is missing, or the skill name is not in the set.
		/// </summary>
		public static bool Confirmed(GenericSkill skill) {
			return skill && skill.skillDef && EdoTensei.confirmed.Contains(skill.skillDef.skillName);
		}

		// A character's own buff, the stacks it is topped up to and how long they last.
		static readonly Dictionary<string, (string name, int amount, float duration)> empowered = new Dictionary<string, (string, int, float)> {
			{ "MadaraBody", ("MadaraDance", 30, 10f) },
			{ "HashiramaBody", ("HashiramaSavia", 134, 20f) }
		};
		// A method of another mod, called with the body and an amount.
		static readonly Dictionary<string, (string name, string method, float amount)> fed = new Dictionary<string, (string, string, float)> {
			{ "SasukeShippudenBody", ("SasukeShippudenMod.Survivors.SasukeShippuden.Components.Heat", "Add", 60f) }
		};
		/// <summary>
		/// Caches lookups by "type.method", null results included, so a missing method is searched
		/// for and warned about once only.
		/// </summary>
		static readonly Dictionary<string, MethodInfo> feeders = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Server only; the feed call runs first, then buffs. The loop starts at the current stack
		/// count and adds timed stacks until it reaches the amount: 12 stacks of MadaraDance get 18
		/// more of 10 seconds each, and 30 or more gets none.
		/// </summary>
		public static void Empower(CharacterBody body) {
			string character = Kizuna.CharacterOf(body);
			if (!NetworkServer.active || character == null) {
				return;
			}
			if (fed.TryGetValue(character, out var feeding)) {
				Feed(body, feeding.name, feeding.method, feeding.amount);
			}
			if (!empowered.TryGetValue(character, out var buff)) {
				return;
			}
			BuffDef buffDef = BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(buff.name));
			if (!buffDef) {
				return;
			}
			for (int count = body.GetBuffCount(buffDef); count < buff.amount; count++) {
				body.AddTimedBuff(buffDef, buff.duration);
			}
		}

		static void Feed(CharacterBody body, string typeName, string method, float amount) {
			string key = typeName + "." + method;
			if (!feeders.TryGetValue(key, out MethodInfo feed)) {
				// Takes the first loaded assembly that has the type; GetMethod needs an exact
				// (CharacterBody, float) signature.
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
					Type type = assembly.GetType(typeName, false);
					if (type == null) {
						continue;
					}
					feed = type.GetMethod(method, new[] { typeof(CharacterBody), typeof(float) });
					break;
				}
				// Stored even when null, so later calls skip the assembly scan.
				feeders[key] = feed;
				// Named what happens, so a lost future character is something read.
				if (feed == null) {
					Log.Warning("[EdoTensei] " + key + " not found: that special comes out plain");
				}
			}
			try {
				// Invoked with a null target, so it runs as a static method.
				feed?.Invoke(null, new object[] { body, amount });
			} catch (Exception e) {
				// Invoke wraps an exception thrown inside the method, so its inner message is
				// logged when present.
				Log.Warning("[EdoTensei] " + key + ": " + (e.InnerException?.Message ?? e.Message));
			}
		}

		public static void Init() {
			On.RoR2.CharacterBody.OnBuffFirstStackGained += OnBuffFirstStackGained;
			// The item catalog is filled by now.
			RoR2Application.onLoad += () => {
				// Items that are null or not registered in the catalog are skipped.
				foreach (ItemDef item in new[] { RoR2Content.Items.ExtraLife, DLC1Content.Items.ExtraLifeVoid, RoR2Content.Items.BeetleGland, RoR2Content.Items.RoboBallBuddy }) {
					if (item && item.itemIndex != ItemIndex.None) {
						notCopied.Add(item.itemIndex);
					}
				}
				NotCopiedByName(notCopied);
			};
		}

		// Further items kept from the reanimated, looked up by name.
		internal static void NotCopiedByName(HashSet<ItemIndex> into) {
			foreach (string name in new[] { "TeleportOnLowHealth", "TeleportOnLowHealthConsumed", "HexHaunting", "SummonedEcho", "DroneWeapons", "MinorConstructOnKill", "VoidMegaCrabItem" }) {
				ItemIndex index = ItemCatalog.FindItemIndex(name);
				if (index != ItemIndex.None) {
					into.Add(index);
				}
			}
		}

		// The first stack of either buff gives the body its reanimated look.
		static void OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef) {
			// The game's own handling runs first; the look component is added at most once per
			// body.
			orig(self, buffDef);
			if (!buffDef) {
				return;
			}
			if ((buffDef == KabutoBuffs.reanimatedBuff || buffDef == KabutoBuffs.revivedBuff)
				&& self && !self.GetComponent<ReanimatedLook>()) {
				self.gameObject.AddComponent<ReanimatedLook>();
			}
		}

		/// <summary>
		/// Built on the first Pool call and kept, so prefabs that are resolved later are not added.
		/// </summary>
		static List<GameObject> pool;

		public static List<GameObject> Pool() {
			if (pool != null) {
				return pool;
			}
			pool = new List<GameObject>();
			foreach (string name in EdoTensei.characters) {
				GameObject master = Kizuna.OwnMasterPrefab(name);
				if (master) {
					pool.Add(master);
				}
			}
			Log.Info($"[EdoTensei] {pool.Count} characters to reanimate: {string.Join(", ", pool.ConvertAll(master => master.name))}");
			return pool;
		}

		// Different each use: no repeats until all have been used.
		static List<GameObject> Choose(int count) {
			// A working copy: each pick is removed, and the bag refills from the pool only when
			// empty. With a pool of 2 and a count of 3, picks are A and B, then A or B again; an
			// empty pool gives an empty list.
			List<GameObject> bag = new List<GameObject>(Pool());
			List<GameObject> picked = new List<GameObject>();
			for (int i = 0; i < count && Pool().Count > 0; i++) {
				if (bag.Count == 0) {
					bag.AddRange(Pool());
				}
				int index = UnityEngine.Random.Range(0, bag.Count);
				picked.Add(bag[index]);
				bag.RemoveAt(index);
			}
			return picked;
		}

		// A slot can be held to one character, and to one of its two forms.
		static bool Fixed(string test, out GameObject master, out int variant) {
			// Returns false for null or empty, meaning the slot is chosen at random; "-" returns
			// true with a null master, leaving the slot empty.
			master = null;
			variant = -1;
			if (string.IsNullOrEmpty(test)) {
				return false;
			}
			if (test == "-") {
				return true;
			}
			string[] part = test.Split(':');
			master = Kizuna.OwnMasterPrefab(part[0]);
			// ":p" and ":s" pick the form.
			if (part.Length > 1) {
				// "MadaraBody:p" gives variant 1, ":s" gives 0, and any other suffix or none gives
				// -1; an unknown name still returns true with a null master.
				variant = part[1] == "p" ? 1 : part[1] == "s" ? 0 : -1;
			}
			return true;
		}

		public static void Cast(CharacterBody owner) {
			if (!NetworkServer.active || !owner) {
				return;
			}
			// Sacrifices are spent here and passed to every raise from this cast.
			int sacrifices = Passive.SpendSacrifices(owner);
			Vector3 forward = owner.inputBank ? owner.inputBank.aimDirection : owner.transform.forward;
			forward.y = 0f;
			// Aim is flattened; looking nearly straight up or down leaves almost no length, so the
			// body's forward is used.
			forward = forward.sqrMagnitude > 0.001f ? forward.normalized : owner.transform.forward;
			bool leftFixed = Fixed(testLeft, out GameObject leftMaster, out int leftVariant);
			bool rightFixed = Fixed(testRight, out GameObject rightMaster, out int rightVariant);
			bool mirror = KabutoKizuna.MirrorFor(owner, out Vector3 mirrorSpot, out CharacterBody mirrorBody);
			// If either test slot is set, both come from the tests and no random choice is made,
			// so an unset slot raises no one; the mirror asks for a third fighter.
			List<GameObject> masters = leftFixed || rightFixed
				? new List<GameObject> { leftMaster, rightMaster }
				: Choose(mirror ? 3 : 2);
			int[] variants = { leftVariant, rightVariant };
			// Cross of up and forward points to the caster's right, so sign -1 is the left coffin
			// and +1 the right one.
			Vector3 side = Vector3.Cross(Vector3.up, forward);
			bool kunai = KabutoKizuna.KunaiFor(owner, out Vector3 kunaiSpot, out CharacterBody kunaiBody);
			CharacterMaster fallen = KabutoGift.Fallen(owner);
			int slot = 0;
			foreach (float sign in new[] { -1f, 1f }) {
				Vector3 way = Quaternion.AngleAxis(sign * KabutoStaticValues.coffinAngle, Vector3.up) * forward;
				// Each coffin sits coffinAngle off the aim at coffinDistance, snapped to ground.
				Vector3 spot = Targets.Ground(owner.footPosition + way * KabutoStaticValues.coffinDistance, 8f);
				Vector3 opens = side * sign;
				// A kunai moves the right coffin to its spot, facing away from the caster; within
				// 0.1 units horizontally it falls back to forward.
				if (kunai && sign > 0f) {
					spot = Targets.Ground(kunaiSpot, 6f);
					Vector3 toOwner = owner.footPosition - spot;
					toOwner.y = 0f;
					way = toOwner.sqrMagnitude > 0.01f ? -toOwner.normalized : forward;
					opens = Vector3.Cross(Vector3.up, way);
					KabutoKizuna.KunaiCoffin(owner, kunaiBody, spot);
				}
				Quaternion coffinRotation = Quaternion.LookRotation(opens);
				if (KabutoAssets.coffinEffect) {
					EffectManager.SpawnEffect(KabutoAssets.coffinEffect, new EffectData {
						origin = spot,
						rotation = coffinRotation
					}, true);
				}
				// Every coffin hits after 0.21 seconds, whether or not anyone is raised from it.
				Later.Do(0.21f, () => CoffinHit(owner, spot));
				// Masters can hold fewer than two entries when the pool is small, hence the null;
				// variants always has two.
				GameObject master = slot < masters.Count ? masters[slot] : null;
				int variant = variants[slot];
				slot++;
				// A fallen ally takes the left coffin in place of a raised fighter; fighters step
				// out 1.2 units along the side the coffin opens.
				if (fallen && sign < 0f) {
					Vector3 at = spot + opens * 1.2f;
					Quaternion turn = Quaternion.LookRotation(way);
					Later.Do(KabutoStaticValues.reanimatedOutTime, () => KabutoGift.Revive(owner, fallen, at, turn));
				} else if (master) {
					Later.Do(KabutoStaticValues.reanimatedOutTime, () => Raise(owner, master, spot + opens * 1.2f, Quaternion.LookRotation(way), sacrifices, variant));
				}
			}
			// The mirror fighter needs a third entry, which only the random choice gives, so fixed
			// tests never raise one.
			if (mirror && masters.Count > 2 && masters[2]) {
				GameObject third = masters[2];
				Vector3 outOfMirror = Targets.Ground(mirrorSpot, 8f);
				Quaternion turn = Quaternion.LookRotation(forward);
				KabutoKizuna.MirrorOpens(owner, mirrorBody, mirrorSpot);
				Later.Do(KabutoStaticValues.reanimatedOutTime, () => Raise(owner, third, outOfMirror, turn, sacrifices, -1));
			}
			Util.PlaySound(KabutoSounds.coffin, owner.gameObject);
		}

		// The raised body wears the caster's chosen loadout for it, in its default skin.
		static void Equip(CharacterBody owner, CharacterMaster minion, GameObject masterPrefab) {
			// The loadout is keyed by the prefab body's index; without a body prefab nothing
			// changes.
			CharacterMaster prefabMaster = masterPrefab.GetComponent<CharacterMaster>();
			CharacterBody body = prefabMaster && prefabMaster.bodyPrefab ? prefabMaster.bodyPrefab.GetComponent<CharacterBody>() : null;
			if (!body) {
				return;
			}
			BodyIndex bodyIndex = body.bodyIndex;
			PlayerCharacterMasterController player = owner.master ? owner.master.playerCharacterMasterController : null;
			NetworkUser user = player ? player.networkUser : null;
			// Only a player caster's loadout is copied whole into the minion, then its skin is
			// reset to 0 for that body.
			if (user && user.networkLoadout) {
				Loadout loadout = new Loadout();
				user.networkLoadout.CopyLoadout(loadout);
				loadout.Copy(minion.loadout);
				minion.loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, 0u);
			}
			if (!string.IsNullOrEmpty(testSkill)) {
				string[] part = testSkill.Split(':');
				SkillLocator skills = body.GetComponent<SkillLocator>();
				// Any first part other than "special" selects the secondary; the slot is that
				// skill's index among the body's GenericSkill components.
				GenericSkill skill = part[0] == "special" ? skills.special : skills.secondary;
				int skillSlot = Array.IndexOf(body.GetComponents<GenericSkill>(), skill);
				if (skillSlot >= 0 && part.Length > 1 && uint.TryParse(part[1], out uint skillVariant)) {
					minion.loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, skillSlot, skillVariant);
				}
			}
		}

		static void CoffinHit(CharacterBody owner, Vector3 spot) {
			// The check is made when the delay ends: a dead or destroyed caster gives no dust and
			// no blast.
			if (!owner || !owner.healthComponent || !owner.healthComponent.alive) {
				return;
			}
			if (KabutoAssets.dustEffect) {
				EffectManager.SpawnEffect(KabutoAssets.dustEffect, new EffectData {
					origin = spot,
					scale = 3f
				}, true);
			}
			BlastAttack blast = new BlastAttack {
				attacker = owner.gameObject,
				inflictor = owner.gameObject,
				teamIndex = owner.teamComponent.teamIndex,
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = spot + Vector3.up,
				radius = KabutoStaticValues.coffinRadius,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = KabutoStaticValues.coffinDamage * owner.damage,
				baseForce = 0f,
				bonusForce = Vector3.up * 1500f,
				crit = owner.RollCrit(),
				damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special),
				procCoefficient = 1f
			};
			DamageAPI.AddModdedDamageType(blast, KabutoDamage.coffin);
			blast.Fire();
		}

		static void Raise(CharacterBody owner, GameObject masterPrefab, Vector3 position, Quaternion rotation, int sacrifices, int variant) {
			// Also checked when the delay ends, so a caster who died meanwhile raises no one.
			if (!owner || !owner.healthComponent || !owner.healthComponent.alive || !owner.master) {
				return;
			}
			new MasterSummon {
				masterPrefab = masterPrefab,
				position = position,
				rotation = rotation,
				summonerBodyObject = owner.gameObject,
				ignoreTeamMemberLimit = true,
				teamIndexOverride = owner.teamComponent.teamIndex,
				inventoryToCopy = owner.inventory,
				inventoryItemCopyFilter = item => Inventory.defaultItemCopyFilterDelegate(item) && !notCopied.Contains(item),
				preSpawnSetupCallback = master => {
					// The AI is turned off before the body spawns; the puppet is given the owner,
					// sacrifices, facing and spot.
					foreach (BaseAI ai in master.GetComponents<BaseAI>()) {
						ai.enabled = false;
					}
					Equip(owner, master, masterPrefab);
					ReanimatedPuppet puppet = master.gameObject.AddComponent<ReanimatedPuppet>();
					puppet.owner = owner;
					puppet.sacrifices = sacrifices;
					// A variant of -1 leaves the puppet's special choice at its own default.
					if (variant >= 0) {
						puppet.special = variant == 1;
					}
					puppet.facing = rotation * Vector3.forward;
					puppet.spot = position;
				}
			}.Perform();
		}

		// Items the reanimated never get a copy of: extra lives and items that bring allies of
		// their own.
		static readonly HashSet<ItemIndex> notCopied = new HashSet<ItemIndex>();
		// Three test variables, so a behaviour in the game can be chased one setting at a
		// time. "-" is empty.
		public static string testLeft = "";
		public static string testRight = "";
		/// <summary>
		/// Read as "special:N" or another word then ":N"; N must parse as an unsigned integer or no
		/// skill variant is set.
		/// </summary>
		public static string testSkill = "";

	}
}
