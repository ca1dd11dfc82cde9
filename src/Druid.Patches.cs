/*
 * Harmony patches and status effects for the druid class. While the static DRUID.UltimateMode flag
 * is set, two prefixes skip footstep updates and attack triggers. A Player.Awake postfix registers
 * a hide RPC and may start hiding the player's visual. ObjectDB Awake and CopyOtherDB postfixes
 * add the druid root and buff effects when they are missing.
 */
#pragma warning disable CA1050
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Object = System.Object;
using Random = System.Random;

namespace MagicOverhaul
{
	internal partial class MagicOverhaul : BaseUnityPlugin
	{
		[HarmonyPatch(typeof(FootStep), "UpdateFootstep")]
		abstract class WalkCancelRaven2
		{
			/// <summary>
			/// Harmony skips the original method when a prefix returns false, so no footstep update
			/// runs while UltimateMode is true.
			/// </summary>
			private static bool Prefix() =>
				!DRUID.UltimateMode;
		}

		[HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
		abstract class WalkCancelRaven4
		{
			/// <summary>
			/// Uses the same rule as the footstep prefix: attack triggers are skipped while
			/// UltimateMode is on.
			/// </summary>
			private static bool Prefix() =>
				!DRUID.UltimateMode;
		}

		[HarmonyPatch(typeof(Player), nameof(Player.Awake))]
		private abstract class PLAYERDRUIDHIDE
		{
			private static void Postfix(Player __instance)
			{
				bool hidden = false;

				// The handler is registered on every player's network view, so any peer's hide
				// call reaches this player's instance.
				__instance.m_nview.Register(DruidTexts
					.HideRpcName, (Action<long, bool>)RPC_Hide);

				// The pattern matches need both the network view and its ZDO to be non-null; if
				// either is null, hidden stays false and no hide is started.
				if (__instance.m_nview is { } context && context.m_zdo is { } zdo &&
				    PolicyParams.SetParams(zdo, DruidTexts
					    .StealthKey, false,
					    PolicyParams.CloneIndexer) ==
				    true)
				{
					hidden = true;
				}

				if (hidden)
				{
					Broadcaster.SetParams(_thistype, _thistype.HideVisual(__instance),
						Broadcaster.DestroyIndexer);
				}

				// Ends the method here; RPC_Hide below only runs when the RPC is received.
				return;

				// This local function captures __instance, so each player's handler acts only on
				// that player's own visual and animator.
				void RPC_Hide(long sender, bool visible)
				{
					Bridge.SetParams(__instance.m_visual, visible, Bridge.ConnectIndexer);
					GetterParams.SetParams(__instance.m_animator, DruidTexts
						.HiddenAnimatorBool, false, GetterParams.FlushIndexer);
				}
			}
		}

		internal abstract class DruidDBPatches
		{
			[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
			internal abstract class ObjectDBAwake
			{
				public static void Postfix(ObjectDB __instance)
				{
					AddDruidEffects(__instance);
				}
			}
			[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
			internal abstract class ObjectDBCopyOtherDB
			{
				public static void Postfix(ObjectDB __instance)
				{
					AddDruidEffects(__instance);
				}
			}

			private static void
				AddDruidEffects(ObjectDB objectDB)
			{
				// Both ObjectDB postfixes run this, so it can run more than once on the same
				// database.
				bool skip;

				if (Candidate.SetParams(Manager.SetParams(Manager.AssetProperty), null,
					    Candidate.CalculateProperty))
				{
					skip = true;
				}
				else if (Manager.SetParams(Manager.AssetProperty)
					         .m_items.Count == 0)
				{
					skip = true;
				}
				else
				{
					skip = Candidate.SetParams(Page.SetParams(Manager.SetParams(Manager.AssetProperty), DruidTexts
							.CheckedItemName, Page.CheckProperty), null,
						Candidate.CalculateProperty);
				}

				if (skip)
				{
					return;
				}

				// The Find lookup by effect name keeps repeated runs from adding a second root
				// effect.
				if (Context.SetParams(
					objectDB.m_StatusEffects.Find((se) =>
						Template.SetParams(Reader.SetParams(se, Reader.FindParams), DruidTexts
							.RootEffectName, Template.RevertProperty)),
					Context.ExcludeProperty) ==
				    false)
				{
					objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_DruidRoot>());
				}

				if (!Context.SetParams(
					objectDB.m_StatusEffects.Find((se) => Template.SetParams(
						Reader.SetParams(se, Reader.FindParams), DruidTexts
							.BuffEffectName, Template.RevertProperty)), Context.ExcludeProperty))
				{
					objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_DruidBuff>());
				}
			}
		}

		internal class SE_DruidRoot : SE_Frost
		{
			public SE_DruidRoot()
			{
				Dispatcher.SetParams(this, DruidTexts
					.RootEffectName, Dispatcher.CalcIndexer);
				m_tooltip = DruidTexts
					.RootTooltip;
				// Index 1 of the druid sprite array is the root icon; the buff uses index 0.
				m_icon = mainData[Class.Druid.ToString()]
					.sprite[1];
				m_name = DruidTexts
					.RootName;
				// The root lasts three seconds.
				m_ttl = 3f;
				EffectList startEffects = new EffectList();
				startEffects.m_effectPrefabs = new EffectList.EffectData[]
					{
						new()
						{
							m_attach = true, m_enabled = true, m_inheritParentRotation = true,
							m_inheritParentScale = true, m_prefab = DRUID.Druid2Effect,
							m_randomRotation = false, m_scale = true,
						},
					};
				m_startEffects = startEffects;
			}

			public override void ModifySpeed(ref float speed)
			{
				// Setting speed to zero, rather than scaling it, stops all movement for the
				// effect's lifetime.
				speed = 0;
			}
		}

		internal class SE_DruidBuff : StatusEffect
		{
			public SE_DruidBuff()
			{
				Dispatcher.SetParams(this, DruidTexts
					.BuffEffectName, Dispatcher.CalcIndexer);
				m_tooltip = DruidTexts
					.BuffText;
				m_icon = mainData[Class.Druid.ToString()]
					.sprite[0];
				m_name = DruidTexts
					.BuffText;
				// The buff lasts twenty seconds.
				m_ttl = 20f;
				EffectList startEffects = new EffectList();
				startEffects.m_effectPrefabs = new EffectList.EffectData[]
					{
						new()
						{
							m_attach = true, m_enabled = true, m_inheritParentRotation = true,
							m_inheritParentScale = true, m_prefab = DRUID.Druid1Buff,
							m_randomRotation = false, m_scale = true,
						},
					};
				m_startEffects = startEffects;
			}

			public override void ModifySpeed(ref float speed)
			{
				// Doubles movement speed, for example 5 becomes 10.
				speed = speed * 2f;
			}

			public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
			{
				// Halves jump stamina, for example a cost of 10 becomes 5.
				staminaUse = staminaUse * 0.5f;
			}

			public override void ModifyRunStaminaDrain(float baseDrain, ref float drain)
			{
				drain = drain * 0.5f;
			}
		}

		internal partial class DRUID : MonoBehaviour, IClass
		{
			private readonly Collider[] COL = new Collider[10];
			/// <summary>
			/// One static flag is shared by all DRUID instances and read by both prefixes above.
			/// </summary>
			public static bool UltimateMode;
			private static readonly int Script_Layermask = MAGE.Script_Layermask2;
			public static GameObject Druid4Raven, Druid4Explosion, Druid3Projectile,
				Druid3Impact, Druid2Projectile, Druid2Effect, Druid1Buff;
			public static int Script_Layermask2 = MAGE.Script_Layermask2;
		}
	}
}
