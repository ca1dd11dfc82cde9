/*
 * Registers warlock spell prefabs with ZNetScene when the scene wakes, and holds rogue spell
 * logic: Awake loads the rogue prefabs and hooks Use into SpellUse, and two hand-written coroutine
 * enumerators drive the clone and grenade spells. CloneRoutine spawns a clone at vec and runs
 * until the static IsCloneActive flag is cleared elsewhere, up to 10 units of accumulated time, or
 * until its other exit checks pass. Only the early-clear path invokes SpellCooldown and sends the
 * player back to vec. GrenadeRoutine moves a grenade forward for one unit of time, then fires five
 * explosions two units apart. Both routines instantiate prefabs loaded in Awake, so Awake must run
 * before they start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine.UI;
using HarmonyLib;
using System.Collections;
using System.Diagnostics;

namespace MagicOverhaul
{
    using Object = UnityEngine.Object;
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class warlockZnet
        {
            private static void Postfix(ZNetScene __instance)
            {
                // The prefabs are registered only when this check returns true.
                bool exists = Candidate.SetParams(__instance, null, Candidate.RemoveProperty);
                
                if (!exists) return;

                // Each prefab goes into both the list and the map keyed by its name's stable hash,
                // so it can be found either way. The static fields must already be assigned, or
                // reading .name throws NullReferenceException.
                __instance.m_prefabs.Add(WARLOCK.Warlock1Projectile);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock1Projectile.name.GetStableHashCode(), WARLOCK.Warlock1Projectile);
                
                __instance.m_prefabs.Add(WARLOCK.Warlock1ProjectilExplosion);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock1ProjectilExplosion.name.GetStableHashCode(), WARLOCK.Warlock1ProjectilExplosion);
                
                __instance.m_prefabs.Add(WARLOCK.Warlock2AOE);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock2AOE.name.GetStableHashCode(), WARLOCK.Warlock2AOE);
            
                __instance.m_prefabs.Add(WARLOCK.Warlock3AOE);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock3AOE.name.GetStableHashCode(), WARLOCK.Warlock3AOE);
                
                __instance.m_prefabs.Add(WARLOCK.Warlock4Effect);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock4Effect.name.GetStableHashCode(), WARLOCK.Warlock4Effect);

                __instance.m_prefabs.Add(WARLOCK.Warlock4Explosion);
                __instance.m_namedPrefabs.Add(WARLOCK.Warlock4Explosion.name.GetStableHashCode(), WARLOCK.Warlock4Explosion);
            }
        }

        internal partial class WARLOCK : MonoBehaviour, IClass
        {
            /// <summary>
            /// Starts false.
            /// </summary>
            public static bool UltimateMode = false;
            
            public static GameObject Warlock4Effect;
            public static GameObject Warlock4Explosion;
            public static GameObject Warlock4Field;
            public static GameObject[] Warlock4EffectOnPlayer;
            
            public static GameObject Warlock1Projectile;
            public static GameObject Warlock1ProjectilExplosion;
            
            public static GameObject Warlock2AOE;

            public static GameObject Warlock3AOE;
            
            private static float HealthMinus = 0f;

            /// <summary>
            /// Built once in the static initializer from seven strings passed through
            /// Server.SetParams.
            /// </summary>
            public static int Script_Layermask = Server.SetParams(new string[] { Structure.SetParams(179394684047260), Structure.SetParams(179394684047322), Structure.SetParams(179394684047366), Structure.SetParams(179394684047402), Structure.SetParams(179394715619357), Structure.SetParams(179394715619371), Structure.SetParams(179394715619330) }, Server.InvokeProperty);
            
            private static WARLOCK RatePolicy;
            
            /// <summary>
            /// Flies each projectile from its target back to the caster, then heals the caster for
            /// every target hit.
            /// </summary>
            private IEnumerator DrainProjectiles(Dictionary<GameObject, Vector3> projectiles)
            {
                // The dictionary is handed over by reference, so the routine sees any later
                // changes the caller makes to it.
                return new DrainProjectilesRoutine(0) { projectiles = projectiles };
            }
        }

        internal partial class ROGUE : MonoBehaviour, IClass
        {
            public void Awake()
            {
                // Loads prefabs from MagicOverhaul.asset that CloneRoutine and GrenadeRoutine
                // instantiate. A routine started before this runs would instantiate null fields.
                MarkEffect = MagicOverhaul.asset.LoadAsset<GameObject>(Structure.SetParams(179392510880736));
                
                GrenadePrefab = MagicOverhaul.asset.LoadAsset<GameObject>(Structure.SetParams(179392384577684));
                
                GrenadeExplosion = MagicOverhaul.asset.LoadAsset<GameObject>(Structure.SetParams(179393487150790));
                
                RogueClone = MagicOverhaul.asset.LoadAsset<GameObject>(Structure.SetParams(179393440266282));
                
                RogueTeleport = MagicOverhaul.asset.LoadAsset<GameObject>(Structure.SetParams(179392979099438));
                
                // Passes the current SpellUse and a new delegate for Use through Model.SetParams,
                // then casts the result back to Action<int> and stores it in SpellUse.
                MagicOverhaul.SpellUse = (System.Action<int>)Model.SetParams(MagicOverhaul.SpellUse, new System.Action<int>(Use), Model.NewProperty);
            }

            /// <summary>
            /// True while CheckHelper has not been assigned.
            /// </summary>
            internal static bool RevertHelper() => CheckHelper == null;

            /// <summary>
            /// Can return null, so callers should check RevertHelper first.
            /// </summary>
            internal static ROGUE CalcPolicy() => CheckHelper;

            internal static ROGUE CheckHelper;
            
            /// <summary>
            /// State 0 runs setup on the first MoveNext, state 1 resumes after a yield, and -1
            /// marks a step in progress or a finished routine.
            /// </summary>
            internal sealed class CloneRoutine : IEnumerator<object>, IDisposable, IEnumerator
            {
                private int state;

                private object current;

                /// <summary>
                /// Passed to SpellCooldown when the clone is cleared from outside.
                /// </summary>
                public int index;

                /// <summary>
                /// Where the clone spawns, and the position passed for the local player on the
                /// early-clear path.
                /// </summary>
                public Vector3 vec;

                public ROGUE owner;

                private float usedTime;

                private GameObject clone;
                
                [DebuggerHidden]
                public CloneRoutine(int i)
                {
                    state = i;
                }

                [DebuggerHidden]
                void IDisposable.Dispose()
                {
                }
				
                /// <summary>
                /// Any state other than 0 or 1 returns false, so calling MoveNext after the routine
                /// ends does nothing.
                /// </summary>
                bool IEnumerator.MoveNext()
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            usedTime = 0f;
                            clone = Object.Instantiate(ROGUE.RogueClone, vec, HelperParams.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), HelperParams.DefineIndexer));
                            // Set only here. Clearing it from outside before the timeout selects
                            // the branch that returns the player.
                            ROGUE.IsCloneActive = true;
                            break;
                        case 1:
                            state = -1;
                            break;
                        default:
                            return false;
                    }

                    // Adds Schema.SetParams's value on every step, including the first. For
                    // example, at 0.02 per step the 10-unit limit is reached on the 500th step.
                    usedTime += Schema.SetParams(Schema.LoginProperty);

                    // This branch is tested before the timeout, so an outside clear wins even if
                    // the time runs out on the same step.
                    if (!ROGUE.IsCloneActive)
                    {
                        // The null-conditional call lets this run when nothing is subscribed to
                        // SpellCooldown.
                        MagicOverhaul.SpellCooldown?.Invoke(index);

                        // The clone is passed to Repository.SetParams only when the Context check
                        // on it passes.
                        if (Context.SetParams(clone, Context.ExcludeProperty))
                        {
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), clone, Repository.SortProperty);
                        }

                        // RogueTeleport is spawned once before and once after the call that passes
                        // vec for the player.
                        Object.Instantiate(ROGUE.RogueTeleport, Info.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                        Reponse.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), vec, Reponse.InsertProperty);
                        // Zeroed right after the move, so values recorded before it do not carry
                        // over to the new position.
                        Player.m_localPlayer.m_maxAirAltitude = 0f;
                        Player.m_localPlayer.m_lastGroundTouch = 0f;
                        Object.Instantiate(ROGUE.RogueTeleport, Info.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                        return false;
                    }

                    // Ends without the cooldown call or the move back, but clears IsCloneActive so
                    // later code sees no active clone.
                    if (usedTime >= 10f || Struct.SetParams(Player.m_localPlayer, Struct.ComputeIndexer) || !Context.SetParams(clone, Context.ExcludeProperty))
                    {
                        if (Context.SetParams(clone, Context.ExcludeProperty))
                        {
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), clone, Repository.SortProperty);
                        }

                        ROGUE.IsCloneActive = false;
                        return false;
                    }

                    // Yields null. The next MoveNext enters case 1 and repeats the checks.
                    current = null;
                    state = 1;
                    return true;
                }

                [DebuggerHidden]
                object IEnumerator<object>.Current => current;

                [DebuggerHidden]
                void IEnumerator.Reset()
                {
                    // The routine cannot restart. A new instance must be created with state 0.
                    throw new NotSupportedException();
                }

                [DebuggerHidden]
                object IEnumerator.Current => current;
            }
            
            /// <summary>
            /// phase 0 moves the grenade and phase 1 counts down between explosions. Both use the
            /// time field.
            /// </summary>
            internal sealed class GrenadeRoutine : IEnumerator<object>, IDisposable, IEnumerator
            {
                private int state;

                private object current;

                public ROGUE owner;

                private int phase;

                private GameObject grenade;

                private float time;

                private int explosions;
                
                [DebuggerHidden]
                public GrenadeRoutine(int i)
                {
                    state = i;
                }

                [DebuggerHidden]
                void IDisposable.Dispose()
                {
                }
				
                bool IEnumerator.MoveNext()
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            phase = 0;
                            // Spawns the grenade at the player's position offset by 1.5 times the
                            // Collection.WriteProperty vector.
                            grenade = Object.Instantiate(ROGUE.GrenadePrefab, Info.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 1.5f, Iterator.ChangeProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                            time = 0f;
                            explosions = 0;
                            break;
                        case 1:
                            state = -1;
                            break;
                        default:
                            return false;
                    }

                    if (phase == 0)
                    {
                        Transform grenadeTransform = Callback.SetParams(grenade, Callback.PopProperty);
                        // Each step moves the grenade by 0.05 times the same vector from its
                        // current position.
                        Reponse.SetParams(grenadeTransform, Info.SetParams(Client.SetParams(grenadeTransform, Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 0.05f, Iterator.ChangeProperty), Info.ResolveProperty), Reponse.InsertProperty);
                        time += Schema.SetParams(Schema.LoginProperty);

                        if (time >= 1f)
                        {
                            // Setting time to 10 makes the phase 1 block below pass its 2-unit
                            // check on this same step, so the first explosion comes as the travel
                            // ends. Trace: explosions at about 1, 3, 5, 7 and 9 units, then the
                            // routine stops.
                            time = 10f;
                            phase++;
                        }
                    }

                    if (phase == 1)
                    {
                        time += Schema.SetParams(Schema.LoginProperty);

                        if (time >= 2f)
                        {
                            // Resetting to 0 spaces later explosions 2 units apart.
                            time = 0f;
                            explosions++;
                            Object.Instantiate(ROGUE.GrenadeExplosion, Client.SetParams(Callback.SetParams(grenade, Callback.PopProperty), Client.VisitProperty), Account.SetParams(Account.PatchProperty));

                            List<Character> targets = new List<Character>();
                            // Fills targets using the grenade's position and 15f. A new list is
                            // built for each explosion, so targets are not carried over.
                            Method.SetParams(Client.SetParams(Callback.SetParams(grenade, Callback.PopProperty), Client.VisitProperty), 15f, targets, Method.SetupProperty);

                            foreach (Character target in targets)
                            {
                                // Non-player characters reach the check as null through the as
                                // cast. Only targets that pass the check get Reponse.SetParams.
                                if (Candidate.SetParams(target as Player, null, Candidate.CalculateProperty))
                                {
                                    Reponse.SetParams(target, Collection.SetParams(Collection.ViewProperty), Reponse.ViewIndexer);
                                }
                            }
                        }

                        // Ends after the fifth explosion, removing the grenade if the Context
                        // check on it passes.
                        if (explosions >= 5)
                        {
                            if (Context.SetParams(grenade, Context.ExcludeProperty))
                            {
                                Repository.SetParams(Attr.SetParams(Attr.CalculateParams), grenade, Repository.SortProperty);
                            }
                            return false;
                        }
                    }

                    // Runs on every step in either phase. If the Context check on the local player
                    // fails, the grenade is removed and the routine ends early.
                    if (!Context.SetParams(Player.m_localPlayer, Context.ExcludeProperty))
                    {
                        if (Context.SetParams(grenade, Context.ExcludeProperty))
                        {
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), grenade, Repository.SortProperty);
                        }
                        return false;
                    }

                    // Yields null, so the next MoveNext resumes through case 1 with phase and time
                    // kept.
                    current = null;
                    state = 1;
                    return true;
                }
                
                [DebuggerHidden]
                object IEnumerator<object>.Current => current;

                [DebuggerHidden]
                void IEnumerator.Reset()
				{
					throw new NotSupportedException();
				}

                [DebuggerHidden]
                object IEnumerator.Current => current;
            }
        }
    }
}
