/*
 * Runs two step-by-step Warlock spell routines and patches the player's animation handling through
 * Harmony. DrainProjectilesRoutine moves every object in its projectiles dictionary along a curve
 * toward the local player, one step per call, and then hands each object off. After that it spawns
 * an explosion and applies an amount to the player that scales with how many objects there were.
 * BurningFieldRoutine sets the shared static UltimateMode flag, puts two effect objects on the
 * player, and charges the player every two accumulated units until a stop condition holds, then
 * undoes both. The patches build per-class animator override controllers once on Player.Start and
 * set animation parameters during debug flight. A transpiler splices an extra call into
 * Player.Update.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {

        #region Class

        internal partial class WARLOCK : MonoBehaviour, IClass
        {
            internal sealed partial class DrainProjectilesRoutine : IEnumerator<object>, IDisposable, IEnumerator
            {
                /// <summary>
                /// Hand-written iterator state. State 0 is the first call and starts the factor
                /// progress at 0. State 1 resumes after a yield. Any other state means the sequence
                /// has already finished.
                /// </summary>
                bool IEnumerator.MoveNext()
                {
                    // Every live branch sets state to -1 before doing any work. If a step throws,
                    // later calls fall to the default branch and return false.
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            progress = 0f;
                            break;
                        case 1:
                            state = -1;
                            // The cached player is dropped on resume and read again from
                            // Player.m_localPlayer below, so one step never uses a stale
                            // reference.
                            player = null;
                            break;
                        default:
                            return false;
                    }
                    // Each call does one step while progress is below 1 and the local player still
                    // exists. If the player disappears, the loop ends early and goes straight to
                    // the cleanup below.
                    if (progress < 1f && Context.SetParams(Player.m_localPlayer, Context.ExcludeProperty))
                    {
                        // progress grows by the value returned on each step. The number of steps
                        // therefore depends on that value, and the loop ends once progress reaches
                        // 1.
                        progress += 1f * Schema.SetParams(Schema.LoginProperty);
                        // The player is cached for this step only. Every curve calculation in the
                        // loop measures against this one reference.
                        player = Player.m_localPlayer;
                        // For every entry, the key's position is moved along a path between its
                        // stored Vector3 and the player's position, weighted by progress. The
                        // Dictionary enumerator is a struct, so it is kept in a field to survive
                        // across yields.
                        moveEnumerator = projectiles.GetEnumerator();
                        // The try/finally disposes the enumerator even when a call inside the loop
                        // throws.
                        try
                        {
                            while (moveEnumerator.MoveNext())
                            {
                                moving = moveEnumerator.Current;
                                // arcPeak is built from the entry's stored start position and the
                                // player's position, with the constants 2 and 7 fed in. It is the
                                // middle point that the two blends below pass through.
                                arcPeak = Info.SetParams(Info.SetParams(moving.Value, Iterator.SetParams(Info.SetParams(Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), moving.Value, Info.StartProperty), 2f, Iterator.PrintProperty), Info.ResolveProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 7f, Iterator.ChangeProperty), Info.ResolveProperty);
                                // Three calls share the same progress value. The first blends
                                // start with arcPeak, the second blends arcPeak with the player's
                                // position, and the third blends those two results into the
                                // position that is written.
                                firstLerp = Attribute.SetParams(moving.Value, arcPeak, progress, Attribute.DeleteProperty);
                                secondLerp = Attribute.SetParams(arcPeak, Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), progress, Attribute.DeleteProperty);
                                // The computed point is written through the key object's handle,
                                // so the dictionary's stored Vector3 keeps the original start
                                // point on every step.
                                Reponse.SetParams(Callback.SetParams(moving.Key, Callback.PopProperty), Attribute.SetParams(firstLerp, secondLerp, progress, Attribute.DeleteProperty), Reponse.InsertProperty);
                            }
                        }
                        finally
                        {
                            moveEnumerator.Dispose();
                        }
                        // Resetting the field stops it from holding onto the dictionary between
                        // yields.
                        moveEnumerator = default(Dictionary<GameObject, Vector3>.Enumerator);
                        // Each yield produces null as Current. state 1 makes the next call resume
                        // at the movement step.
                        current = null;
                        state = 1;
                        return true;
                    }
                    // This point is reached once progress reaches 1 or the player is gone. Every key
                    // object is handed to the same call, then one explosion is spawned at the
                    // player.
                    destroyEnumerator = projectiles.GetEnumerator();
                    try
                    {
                        while (destroyEnumerator.MoveNext())
                        {
                            projectile = destroyEnumerator.Current;
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), projectile.Key, Repository.SortProperty);
                        }
                    }
                    finally
                    {
                        destroyEnumerator.Dispose();
                    }
                    // The enumerator field is cleared the same way as the movement enumerator
                    // above.
                    destroyEnumerator = default(Dictionary<GameObject, Vector3>.Enumerator);
                    // A player that is gone gets no explosion and nothing applied.
                    if (!Context.SetParams(Player.m_localPlayer, Context.ExcludeProperty))
                    {
                        return false;
                    }
                    UnityEngine.Object.Instantiate<GameObject>(MagicOverhaul.WARLOCK.Warlock1ProjectilExplosion, Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Account.SetParams(Account.PatchProperty));
                    // The dictionary is not changed above, so Count still covers every handed-off
                    // entry. Example: 4 entries give 0.05 × 4 = 0.2, so a player value of 200
                    // yields 40.
                    heal = Creator.SetParams(Player.m_localPlayer, Creator.CustomizeIndexer) * (0.05f * projectiles.Count);
                    // The computed amount goes to the local player with the flag set to true.
                    DecoratorParams.SetParams(Player.m_localPlayer, heal, true, DecoratorParams.SortIndexer);
                    // The routine ends here after its single payoff. A later call returns false
                    // through the default branch.
                    return false;
                }

                /// <summary>
                /// Current is always null, because no step stores anything else.
                /// </summary>
                object IEnumerator<object>.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get { return current; }
                }

                [System.Diagnostics.DebuggerHidden]
                void IEnumerator.Reset()
                {
                    // Reset is unsupported, so running the routine again needs a new instance.
                    throw new NotSupportedException();
                }

                object IEnumerator.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get { return current; }
                }
            }

            /// <summary>
            /// Runs for as long as UltimateMode stays true and the player meets the checks. owner
            /// and index are public and must be set before the first step: owner receives
            /// DamageAround and index goes to SpellToggle.
            /// </summary>
            internal sealed class BurningFieldRoutine : IEnumerator<object>, IDisposable, IEnumerator
            {
                private int state;
                private object current;
                public int index;
                public MagicOverhaul.WARLOCK owner;
                /// <summary>
                /// elapsed collects the per-step value until it reaches 2. remaining holds the
                /// player value after a charge is taken.
                /// </summary>
                private float elapsed;
                private float remaining;

                [System.Diagnostics.DebuggerHidden]
                public BurningFieldRoutine(int state)
                {
                    RuntimeSupport.HiddenStrings.CalculateWriter();
                    RuntimeSupport.RuntimeState.AssetField();
                    // A state of 0 starts from the setup branch, and 1 skips straight to the
                    // per-step checks.
                    this.state = state;
                }

                [System.Diagnostics.DebuggerHidden]
                void IDisposable.Dispose()
                {
                }

                bool IEnumerator.MoveNext()
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            // The loop checks this static flag on every step, so clearing it
                            // anywhere stops the routine on its next call.
                            MagicOverhaul.WARLOCK.UltimateMode = true;
                            // Effects from an earlier cast are removed first, so a recast does not
                            // stack them. Slot 0 and slot 1 go through different calls.
                            if (Context.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[0], Context.ExcludeProperty))
                            {
                                Repository.SetParams(Attr.SetParams(Attr.CalculateParams), MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[0], Repository.SortProperty);
                            }
                            if (Context.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[1], Context.ExcludeProperty))
                            {
                                GlobalParams.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[1], GlobalParams.VisitIndexer);
                            }
                            // Both new effects are created with the player's handle as the second
                            // argument, and their slots are overwritten for the cleanup at the
                            // end.
                            MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[0] = UnityEngine.Object.Instantiate<GameObject>(MagicOverhaul.WARLOCK.Warlock4Effect, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                            MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[1] = UnityEngine.Object.Instantiate<GameObject>(MagicOverhaul.WARLOCK.Warlock4Field, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                            elapsed = 0f;
                            // The charge amount is read once per cast from mainData under the
                            // Warlock class name. A change to that data only takes effect on the
                            // next cast.
                            MagicOverhaul.WARLOCK.HealthMinus = MagicOverhaul.mainData[MagicOverhaul.Class.Warlock.ToString()].EXTERNALVALUE;
                            break;
                        case 1:
                            state = -1;
                            break;
                        default:
                            return false;
                    }
                    // The last check truncates the player value to int before comparing. Example:
                    // 30.9 becomes 30, so with HealthMinus at 31 the routine stops.
                    bool stop = !MagicOverhaul.WARLOCK.UltimateMode
                        || !Context.SetParams(Player.m_localPlayer, Context.ExcludeProperty)
                        || Struct.SetParams(Player.m_localPlayer, Struct.ComputeIndexer)
                        || (int)Creator.SetParams(Player.m_localPlayer, Creator.ResolveIndexer) < MagicOverhaul.WARLOCK.HealthMinus;
                    if (!stop)
                    {
                        elapsed += Schema.SetParams(Schema.LoginProperty);
                        // elapsed is reset to 0, not reduced by 2, so any overshoot is lost.
                        // Example: 1.9 plus 0.15 gives 2.05, which triggers a charge, and the 0.05
                        // is discarded.
                        if (elapsed >= 2f)
                        {
                            remaining = Creator.SetParams(Player.m_localPlayer, Creator.ResolveIndexer);
                            remaining -= MagicOverhaul.WARLOCK.HealthMinus;
                            // The value never drops below 1 here. Example: a value of 15.5 with
                            // HealthMinus 15 passes the check above (15 is not below 15), and 0.5
                            // is raised to 1.
                            if (remaining < 1f)
                            {
                                remaining = 1f;
                            }
                            Exception.SetParams(Player.m_localPlayer, remaining, Exception.WriteIndexer);
                            elapsed = 0f;
                            // After each charge, DamageAround runs at the player's current position
                            // with this spell's index.
                            owner.DamageAround(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), index);
                        }
                        // The routine yields null between steps, as the drain routine does.
                        current = null;
                        state = 1;
                        return true;
                    }
                    // This cleanup runs on every exit path once the first step has run. The
                    // null-conditional call skips SpellToggle when nothing is subscribed.
                    MagicOverhaul.WARLOCK.UltimateMode = false;
                    MagicOverhaul.SpellToggle?.Invoke(index, false);
                    // The effect slots keep their references after removal. The next cast checks
                    // them again before overwriting.
                    if (Context.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[0], Context.ExcludeProperty))
                    {
                        Repository.SetParams(Attr.SetParams(Attr.CalculateParams), MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[0], Repository.SortProperty);
                    }
                    if (Context.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[1], Context.ExcludeProperty))
                    {
                        GlobalParams.SetParams(MagicOverhaul.WARLOCK.Warlock4EffectOnPlayer[1], GlobalParams.VisitIndexer);
                    }
                    return false;
                }

                object IEnumerator<object>.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get { return current; }
                }

                [System.Diagnostics.DebuggerHidden]
                void IEnumerator.Reset()
                {
                    throw new NotSupportedException();
                }

                object IEnumerator.Current
                {
                    [System.Diagnostics.DebuggerHidden]
                    get { return current; }
                }
            }
        }

        #endregion

        /// <summary>
        /// Priority.Last makes this postfix run after other postfixes on Player.Start.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(Player), "Start")]
        private abstract class TESTPATCHPLAYERANIMS
        {
            private static void Postfix(Player __instance)
            {
                // FirstInit is static, so controllers are built only once per process, from the
                // animator of the first player that starts.
                if (!MagicOverhaul.FirstInit)
                {
                    MagicOverhaul.FirstInit = true;
                    // The loop bound is a length derived from the Class type. replacementMaps and
                    // ClassControllers each need at least that many entries.
                    for (int x = 0; x < Process.SetParams(Service.SetParams(typeof(MagicOverhaul.Class).TypeHandle, Service.ConcatParams), Process.ResetParams).Length; x++)
                    {
                        MagicOverhaul.ClassControllers[x] = MagicOverhaul.BuildOverrideController(MagicOverhaul.replacementMaps[x], ImporterParams.SetParams(__instance.m_animator, ImporterParams.ChangeIndexer));
                    }
                    MagicOverhaul.CustomDebugFly = MagicOverhaul.BuildOverrideController(MagicOverhaul.debugFly, ImporterParams.SetParams(__instance.m_animator, ImporterParams.ChangeIndexer));
                }
                // Without a local player, no controller is assigned to this instance.
                if (!Context.SetParams(Player.m_localPlayer, Context.ExcludeProperty))
                {
                    return;
                }
                // The local player gets the controller for CurrentClass. Every other player gets
                // an index read from its network data, with 0 passed as the fallback.
                if (Candidate.SetParams(__instance, Player.m_localPlayer, Candidate.CalculateProperty))
                {
                    Product.SetParams(__instance.m_animator, MagicOverhaul.ClassControllers[(int)MagicOverhaul.CurrentClass], Product.PrepareParams);
                }
                else
                {
                    int classIndex = InterpreterParams.SetParams(__instance.m_nview.m_zdo, RuntimeSupport.HiddenStrings.MoveWriter(42188), 0, InterpreterParams.InsertIndexer);
                    Product.SetParams(__instance.m_animator, MagicOverhaul.ClassControllers[classIndex], Product.PrepareParams);
                }
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateDebugFly", new Type[] { typeof(float) })]
        private abstract class DebugFlyCustomAnimationController
        {
            private static void Postfix(Character __instance)
            {
                // onGround and a forward speed of 0 are set on every call. If neither speed branch
                // below matches, the speed stays at 0.
                Error.SetParams(__instance.m_zanim, Character.onGround, true, Error.CompareProperty);
                DispatcherParams.SetParams(__instance.m_zanim, Character.forward_speed, 0f, DispatcherParams.ValidateIndexer);
                // The first matching branch wins. Speed 1 needs the first key without the second
                // key. Speed 10 needs W with the second key.
                if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41206), Definition.RunProperty) && !Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41644), Definition.RunProperty))
                {
                    DispatcherParams.SetParams(__instance.m_zanim, Character.forward_speed, 1f, DispatcherParams.ValidateIndexer);
                    return;
                }
                if (Tokenizer.SetParams(KeyCode.W, Tokenizer.TestProperty) && Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41644), Definition.RunProperty))
                {
                    DispatcherParams.SetParams(__instance.m_zanim, Character.forward_speed, 10f, DispatcherParams.ValidateIndexer);
                    return;
                }
                // Exactly one trigger is posted on each call that reaches this point. The final
                // else covers the case where none of the three keys is held.
                if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41224), Definition.RunProperty))
                {
                    Dispatcher.SetParams(__instance.m_zanim, RuntimeSupport.HiddenStrings.MoveWriter(6200), Dispatcher.PostParams);
                }
                else if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41256), Definition.RunProperty))
                {
                    Dispatcher.SetParams(__instance.m_zanim, RuntimeSupport.HiddenStrings.MoveWriter(6176), Dispatcher.PostParams);
                }
                else if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41236), Definition.RunProperty))
                {
                    Dispatcher.SetParams(__instance.m_zanim, RuntimeSupport.HiddenStrings.MoveWriter(16404), Dispatcher.PostParams);
                }
                else
                {
                    Dispatcher.SetParams(__instance.m_zanim, RuntimeSupport.HiddenStrings.MoveWriter(2768), Dispatcher.PostParams);
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        private abstract class TranspilerDebugFly
        {
            private static readonly MethodInfo method;

            static TranspilerDebugFly()
            {
                RuntimeSupport.HiddenStrings.CalculateWriter();
                RuntimeSupport.RuntimeState.AssetField();
                // The method is looked up by name on MagicOverhaul once, in the static
                // constructor, and the same MethodInfo is reused for the patch.
                method = ContainerParams.SetParams(Service.SetParams(typeof(MagicOverhaul).TypeHandle, Service.ConcatParams), RuntimeSupport.HiddenStrings.MoveWriter(42228), null, null, ContainerParams.ForgotIndexer);
            }

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                var instructionToInsert = new CodeInstruction(OpCodes.Call, method);
                var instructionList = instructions.ToList();
                // The call is inserted before the instruction at index 48, so it depends on the
                // exact instruction layout of Player.Update. A list shorter than 48 makes Insert
                // throw ArgumentOutOfRangeException.
                instructionList.Insert(48, instructionToInsert);
                return instructionList;
            }
        }

        #region Class
        internal partial class CustomClassOptions
        {
            /// <summary>
            /// Holds one Options entry per class as a public array.
            /// </summary>
            public Options[] CLASS;
        }
        #endregion
    }
}
