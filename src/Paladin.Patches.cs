/*
 * Sets up mage assets and a water-walking routine, and holds Harmony patches that change combat
 * while the Paladin class is selected. The patches scale player body armor, halve damage whose
 * attacker is the local player, and add damage the local player takes while DurationUse[3] is set
 * to a running total shown as text. Other patches register Paladin effect prefabs with ZNetScene
 * and add a status effect that zeroes speed to ObjectDB. The two ObjectDB patches share one
 * helper, which runs after both Awake and CopyOtherDB, so the effect is present either way.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class MAGE : MonoBehaviour, IClass
        {
            /// <summary>
            /// Loads every prefab from the asset bundle by name. Components added to Portal and
            /// Mage3AOE here are on the loaded prefab itself, so copies instantiated from it carry
            /// them. Each call to Awake subscribes Use to SpellUse once more.
            /// </summary>
            public void Awake()
            {
                PortalStart = asset.LoadAsset<GameObject>("PortalStart");
                Portal = asset.LoadAsset<GameObject>("Portal");
                Portal.AddComponent<PortalMechanics>();
                PortalUse = asset.LoadAsset<GameObject>("PortalUse");
                WaterWalkEffect = asset.LoadAsset<GameObject>("WaterWalkEffect");

                Mage2Projectile = asset.LoadAsset<GameObject>("Mage2Projectile");
                Mage2AOE = asset.LoadAsset<GameObject>("Mage2AOE");
                Mage3AOE = asset.LoadAsset<GameObject>("Mage3AOE");
                Mage3AOE.AddComponent<Mage3AoeMechanics>();
                Mage3Effect = asset.LoadAsset<GameObject>("Mage3effect");

                SpellUse += Use;
            }

            /// <summary>
            /// Runs once before the type is first used, so both layer masks are set before any
            /// instance method reads them.
            /// </summary>
            static MAGE()
            {
                Script_Layermask = LayerMask.GetMask("character");
                Script_Layermask2 = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "character");
            }

            /// <summary>
            /// A hand-written iterator state machine. State 0 means not yet started, 1 means
            /// waiting to re-check, and -1 means finished, after which MoveNext returns false.
            /// </summary>
            internal sealed class WaterWalkRoutine : IEnumerator<object>, IDisposable, IEnumerator
            {
                [System.Diagnostics.DebuggerHidden]
                public WaterWalkRoutine(int initialState)
                {
                    this.state = initialState;
                }

                [System.Diagnostics.DebuggerHidden]
                void IDisposable.Dispose()
                {
                }

                /// <summary>
                /// The first call starts the effect, and every call, the first included, then
                /// checks whether to stop. If energy is already 3 or lower on the first call, the
                /// effect is created and torn down in that same call.
                /// </summary>
                bool IEnumerator.MoveNext()
                {
                    switch (this.state)
                    {
                        case 0:
                            this.state = -1;
                            WaterWalk = true;
                            // Destroys any earlier effect instance so that only one is parented to
                            // the player at a time.
                            if (WaterWalkPlayer)
                            {
                                ZNetScene.instance.Destroy(WaterWalkPlayer);
                            }
                            WaterWalkPlayer = UnityEngine.Object.Instantiate<GameObject>(WaterWalkEffect, Player.m_localPlayer.transform);
                            break;
                        case 1:
                            this.state = -1;
                            break;
                        default:
                            return false;
                    }

                    // Ends once the value from UIHandler.GetEnergy() falls to 3 or below, or
                    // once WaterWalk is cleared elsewhere; either way the cleanup below runs a
                    // single time.
                    bool finished = UIHandler.GetEnergy() <= 3f || !WaterWalk;
                    if (!finished)
                    {
                        // Returning true with null as Current asks the caller to step the routine
                        // again, which re-runs the check below.
                        this.current = null;
                        this.state = 1;
                        return true;
                    }

                    // Cleanup turns flying off, clears the shared flag, and reports the spell at
                    // index as toggled off.
                    Player.m_localPlayer.m_flying = false;
                    WaterWalk = false;
                    SpellToggle?.Invoke(this.index, false);
                    if (WaterWalkPlayer)
                    {
                        ZNetScene.instance.Destroy(WaterWalkPlayer);
                    }
                    return false;
                }

                object System.Collections.Generic.IEnumerator<object>.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get
                    {
                        return current;
                    }
                }

                [System.Diagnostics.DebuggerHidden]
                void System.Collections.IEnumerator.Reset()
                {
                    // The routine cannot be restarted; a new instance is needed to run it again.
                    throw new NotSupportedException();
                }

                object System.Collections.IEnumerator.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get
                    {
                        return current;
                    }
                }

                private int state;

                private object current;

                /// <summary>
                /// Set by the creator; passed to SpellToggle when the routine ends.
                /// </summary>
                public int index;

                public MAGE owner;
            }
        }

		[HarmonyPatch(typeof(Character), "Awake")]
		internal abstract partial class PaladinSkill1SZNV
		{
			internal static PaladinSkill1SZNV ListDecorator;

			internal sealed partial class Locals
			{
				public Character __instance;
				private static Locals ResolveDecorator;
			}
		}

		// add damage back to ultimate for tracking
		[HarmonyPatch(typeof(Character), "RPC_Damage")]
		private abstract class ADDDAMAGE
		{
			internal static ADDDAMAGE DestroyDecorator;
			/// <summary>
			/// Postfix, so it sees the hit after RPC_Damage has run. The displayed text is the
			/// total truncated to an int, so 10.7 shows as 10.
			/// </summary>
			private static void Postfix(Character __instance, ref HitData hit)
			{
				if (MagicOverhaul.CurrentClass == MagicOverhaul.Class.Paladin && __instance == Player.m_localPlayer && MagicOverhaul.UIHandler.DurationUse[3])
				{
					float num = MagicOverhaul.mainData[MagicOverhaul.Class.Paladin.ToString()].values[3];
					// Example: 40 total damage with a factor of 0.25 from SlotValue adds 10 to the
					// running total.
					PALADIN.Skill4Damage += hit.GetTotalDamage() * MagicOverhaul.SlotValue(num, 3);
					Text component = PALADIN.PaladinPlayerText.GetComponentInChildren<Text>();
					int val = (int)PALADIN.Skill4Damage;
					component.text = val.ToString();
				}
			}
		}

		// scales body armor for the paladin
		[HarmonyPatch(typeof(Player), "GetBodyArmor")]
		private abstract class PaladinArmorGet
		{
			private static PaladinArmorGet InvokeDecorator;
			/// <summary>
			/// Runs for any Player instance, not only the local one, whenever the local class is
			/// Paladin. Example: 50 armor with a values[2] of 1.2 becomes 60.
			/// </summary>
			private static void Postfix(ref float __result)
			{
				if (MagicOverhaul.CurrentClass == MagicOverhaul.Class.Paladin)
				{
					__result = __result * MagicOverhaul.mainData[MagicOverhaul.Class.Paladin.ToString()].values[2];
				}
			}
		}

		// nerf to paladin damage
		[HarmonyPatch(typeof(Character), "Damage")]
		private abstract class PaladinDamageNerf
		{
			internal static PaladinDamageNerf SelectDecorator;
			/// <summary>
			/// As a prefix, it scales the hit before Damage processes it. The target can be any
			/// character, so a 30-damage hit from the local player becomes 15.
			/// </summary>
			private static void Prefix(Character __instance, ref HitData hit)
			{
				bool flag = MagicOverhaul.CurrentClass == MagicOverhaul.Class.Paladin;
				if (flag)
				{
					if (hit.GetAttacker() == Player.m_localPlayer)
					{
						hit.ApplyModifier(0.5f);
					}
				}
			}
		}

		// registers the paladin effect prefabs
		[HarmonyPatch(typeof(ZNetScene), "Awake")]
		internal abstract class PaladinZnet
		{
			private static PaladinZnet InstantiateDecorator;
			/// <summary>
			/// Adds each effect to the prefab list and to the name-hash map, so the scene can look
			/// them up by the stable hash of their name.
			/// </summary>
			private static void Postfix(ZNetScene __instance)
			{
				if (__instance == null)
				{
					return;
				}
				__instance.m_prefabs.Add(PALADIN.UltimateEffect);
				__instance.m_namedPrefabs.Add(PALADIN.UltimateEffect.name.GetStableHashCode(), PALADIN.UltimateEffect);
				__instance.m_prefabs.Add(PALADIN.Paladin1Explosion);
				__instance.m_namedPrefabs.Add(PALADIN.Paladin1Explosion.name.GetStableHashCode(), PALADIN.Paladin1Explosion);
				__instance.m_prefabs.Add(PALADIN.Paladin2Effect);
				__instance.m_namedPrefabs.Add(PALADIN.Paladin2Effect.name.GetStableHashCode(), PALADIN.Paladin2Effect);
				__instance.m_prefabs.Add(PALADIN.Paladin2Explosion);
				__instance.m_namedPrefabs.Add(PALADIN.Paladin2Explosion.name.GetStableHashCode(), PALADIN.Paladin2Explosion);
				__instance.m_prefabs.Add(PALADIN.Paladin4Explosion);
				__instance.m_namedPrefabs.Add(PALADIN.Paladin4Explosion.name.GetStableHashCode(), PALADIN.Paladin4Explosion);
			}
		}

		// apply skill 2 skill deal when either DB awake or copy
		internal abstract class PaladinDBPatches
        {
			internal static PaladinDBPatches VisitDecorator;
			/// <summary>
			/// Does nothing unless the global ObjectDB exists, has items, and has an item prefab
			/// named skillData.json. The name lookup keeps repeated calls from adding a second copy
			/// of the effect.
			/// </summary>
			private static void AddSkill2Effect(ObjectDB objectDB)
			{
				if (!(ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0 || ObjectDB.instance.GetItemPrefab("skillData.json") == null))
				{
					if (!objectDB.m_StatusEffects.Find((StatusEffect se) => se.name == "paladin_skill2"))
					{
						objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_PaladinSkill2>());
					}
				}
			}

			internal static bool SetupDecorator() => VisitDecorator == null;
            internal static PaladinDBPatches PushDecorator() => VisitDecorator;

            // adds the skill2 status effect
            [HarmonyPatch(typeof(ObjectDB), "Awake")]
			internal abstract class ObjectDBAwake
			{
				private static ObjectDBAwake AddDecorator;
				public static void Postfix(ObjectDB __instance)
				{
					PaladinDBPatches.AddSkill2Effect(__instance);
				}

				internal static bool ConnectDecorator() => AddDecorator == null;
				internal static ObjectDBAwake PatchDecorator() => AddDecorator;
			}

			[HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
			internal abstract class ObjectDBCopyOtherDB
			{
				internal static ObjectDBCopyOtherDB CustomizeDecorator;
				public static void Postfix(ObjectDB __instance)
				{
					PaladinDBPatches.AddSkill2Effect(__instance);
				}

				internal static bool SortDecorator() => CustomizeDecorator == null;
				internal static ObjectDBCopyOtherDB DeleteDecorator() => CustomizeDecorator;
			}
		}

		internal class SE_PaladinSkill2 : SE_Frost
		{
			/// <summary>
			/// Reads mainData and PALADIN.Paladin2Effect when it is created, so both must be loaded
			/// before AddSkill2Effect makes an instance. The effect lasts 6 seconds, and on start
			/// it attaches Paladin2Effect, following the target's rotation and scale.
			/// </summary>
			public SE_PaladinSkill2()
			{
				name = "paladin_skill2";
				m_tooltip = "$se_paladin_skill2_tooltip";
				m_icon = MagicOverhaul.mainData[MagicOverhaul.Class.Paladin.ToString()].sprite[1];
				m_name = "$se_paladin_skill2_name";
				m_ttl = 6f;
				EffectList effects = new EffectList();
				effects.m_effectPrefabs = new EffectList.EffectData[]
				{
					new EffectList.EffectData
					{
						m_attach = true,
						m_enabled = true,
						m_inheritParentRotation = true,
						m_inheritParentScale = true,
						m_prefab = PALADIN.Paladin2Effect,
						m_randomRotation = false,
						m_scale = true
					}
				};
				m_startEffects = effects;
			}

			/// <summary>
			/// Sets any speed passed through to zero, which holds the affected character in place
			/// for the effect's lifetime.
			/// </summary>
			public override void ModifySpeed(ref float speed)
			{
				speed = 0f;
			}
		}
	}
}
