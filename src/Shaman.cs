/*
 * Two coroutines drive the shaman's spell effects frame by frame. Storm keeps one instantiated
 * storm object alive, moves it each frame when two checks pass, and, for each second of
 * accumulated time, damages the non-player Characters gathered around it. LightningBolt moves a
 * projectile for up to 2.2 seconds of accumulated time and scans the shared COL field each frame;
 * the first qualifying character it finds is damaged, and the bolt then either hands off to
 * ChainLightning or ends. Both read base values from mainData keyed by the Shaman class name and
 * pass them through SlotValue, slot 3 for the storm and slot 1 for the bolt. Storm sets
 * UltimateMode when it starts and clears it when it ends, so a caller can stop it through that
 * flag.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace MagicOverhaul {
    internal partial class MagicOverhaul : BaseUnityPlugin {
        #region Skills
        internal partial class SHAMAN : MonoBehaviour, IClass {
            /// <summary>
            /// Runs the ultimate storm once per frame until the caller clears UltimateMode, the
            /// storm object is gone, the fourth check on the local player passes or the value from
            /// UIHandler.GetEnergy drops to 3 or below; whichever ends it, the toggle and
            /// cooldown for index fire once afterwards.
            /// </summary>
            internal IEnumerator Storm(int index, Vector3 pos) {
                Player localPlayer = Player.m_localPlayer;
                // ult is the single instance that every later step moves, samples around and hands
                // to cleanup.
                GameObject ult = UnityEngine.Object.Instantiate(UltimateEffect, pos, Account.SetParams(Account.PatchProperty));
                UltimateMode = true;
                // timer adds the same per-frame value used for movement, and a hit tick fires when
                // the total reaches 1. If each frame adds 0.0167, a tick lands about every 60
                // frames.
                float timer = 0f;
                while (true) {
                    RaycastHit raycastHit = default(RaycastHit);
                    // Both conditions must pass before the storm moves. raycastHit is filled by
                    // reference here, with a limit of 50 and Script_Layermask2, and is read again
                    // just below.
                    if (Watcher.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.VisitProperty), Client.SetParams(localPlayer, Client.GetProperty), ref raycastHit, 50f, Script_Layermask2, Watcher.SearchProperty)
                        && Context.SetParams(Stub.SetParams(ref raycastHit, Stub.ReflectProperty), Context.ExcludeProperty)) {
                        Vector3 target = Utils.SetParams(ref raycastHit, Utils.DestroyProperty);
                        // The step is 5 times the per-frame value, so it scales with that value
                        // rather than with frame count. A value of 0.02 gives a step of 0.1.
                        Vector3 position = Attribute.SetParams(Client.SetParams(Callback.SetParams(ult, Callback.PopProperty), Client.VisitProperty), target, 5f * Schema.SetParams(Schema.LoginProperty), Attribute.MoveIndexer);
                        // Only the y component is replaced, using a call that receives the
                        // computed position, before the result is written back to the storm.
                        position.y = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.ReadIndexer);
                        Reponse.SetParams(Callback.SetParams(ult, Callback.PopProperty), position, Reponse.InsertProperty);
                    }
                    timer += Schema.SetParams(Schema.LoginProperty);
                    if (timer >= 1f) {
                        // Resetting to 0 instead of subtracting 1 drops any overshoot. A frame
                        // that brings the total to 1.01 loses the extra 0.01.
                        timer = 0f;
                        // A new list on each tick means characters gathered on an earlier tick are
                        // not carried over. The gathering call uses 10 around the storm's current
                        // position.
                        List<Character> allCharacters = new List<Character>();
                        Method.SetParams(Client.SetParams(Callback.SetParams(ult, Callback.PopProperty), Client.VisitProperty), 10f, allCharacters, Method.SetupProperty);
                        if (allCharacters.Count > 0) {
                            HitData hitData = new HitData();
                            // The base value is read on every tick, so a change to mainData shows
                            // up on the next tick.
                            float num = mainData[Class.Shaman.ToString()].values[3];
                            hitData.m_damage.m_damage = SlotValue(num, 3);
                            foreach (Character item in allCharacters) {
                                // Players are skipped, the caster among them.
                                if (!Context.SetParams(item as Player, Context.ExcludeProperty)) {
                                    Role.SetParams(item, hitData, Role.ConnectProperty);
                                }
                            }
                            // The impact effect spawns on any tick that gathered at least one
                            // character, even if all of them were players and none took damage.
                            UnityEngine.Object.Instantiate(UltimateImpact, Client.SetParams(Callback.SetParams(ult, Callback.PopProperty), Client.VisitProperty), Account.SetParams(Account.PatchProperty));
                        }
                    }
                    // This exit test runs after the tick, so the final frame can still deal
                    // damage. An energy of exactly 3 stops the storm, while 3.1 lets it continue.
                    if (UIHandler.GetEnergy() <= 3f || !UltimateMode || Struct.SetParams(localPlayer, Struct.ComputeIndexer) || !Context.SetParams(ult, Context.ExcludeProperty)) {
                        break;
                    }
                    yield return null;
                }
                // Every exit from the loop reaches this point, so the flag is cleared even when
                // the caller already cleared it.
                UltimateMode = false;
                // Cleanup runs only while the storm object still passes the check.
                if (Context.SetParams(ult, Context.ExcludeProperty)) {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), ult, Repository.SortProperty);
                }
                // Both delegates are invoked null-conditionally, so ending the storm with no
                // subscribers does nothing more.
                SpellToggle?.Invoke(index, false);
                SpellCooldown?.Invoke(index);
            }

            /// <summary>
            /// Moves a projectile from startPos and stops at the first non-player character it
            /// touches; that hit either starts ChainLightning or ends the bolt. Before the loop,
            /// rot is replaced with a value derived from itself and the projectile's transform.
            /// </summary>
            internal IEnumerator LightningBolt(Vector3 startPos,Vector3 rot) {
                float timer = 0f;
                GameObject shamanProjectile = UnityEngine.Object.Instantiate(Shaman2Projectile, startPos, Account.SetParams(Account.PatchProperty));
                Vector3 eulerAngles = Info.SetParams(rot, Client.SetParams(Callback.SetParams(shamanProjectile, Callback.PopProperty), Client.VisitProperty), Info.StartProperty);
                rot = Issuer.SetParams(ref eulerAngles, Issuer.ManageProperty);

                // The test uses <=, so a timer of exactly 2.2 still runs one more frame.
                while (timer <= 2.2f) {
                    // If the projectile is gone or the local-player check passes, the bolt ends
                    // without dealing damage. Cleanup runs only if the projectile still exists.
                    if (!Context.SetParams(shamanProjectile, Context.ExcludeProperty) || Struct.SetParams(Player.m_localPlayer, Struct.ComputeIndexer)) {
                        if (Context.SetParams(shamanProjectile, Context.ExcludeProperty)) {
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), shamanProjectile, Repository.SortProperty);
                        }
                        yield break;
                    }
                    Transform projectileTransform = Callback.SetParams(shamanProjectile, Callback.PopProperty);
                    // Each frame, a value built from rot, 15 and the per-frame value is combined
                    // with the projectile's current position, and the result becomes its new
                    // position.
                    Reponse.SetParams(projectileTransform, Info.SetParams(Client.SetParams(projectileTransform, Client.VisitProperty), Iterator.SetParams(Iterator.SetParams(rot, 15f, Iterator.ChangeProperty), Schema.SetParams(Schema.LoginProperty), Iterator.ChangeProperty), Info.ResolveProperty), Reponse.InsertProperty);
                    // COL is a field reused every frame instead of a new array. It is processed
                    // over its full range here, then passed with 0.5 and Script_Layermask2 to the
                    // next call.
                    Base.SetParams(COL, 0, COL.Length, Base.TestIndexer);
                    Tag.SetParams(Client.SetParams(Callback.SetParams(shamanProjectile, Callback.PopProperty), Client.VisitProperty), 0.5f, COL, Script_Layermask2, Tag.RateIndexer);

                    Collider[] colliderList = COL;
                    for (int colCount = 0; colCount < colliderList.Length; colCount++) {
                        Collider col = colliderList[colCount];
                        // Entries that fail either check on the collider or on its parent
                        // Character are skipped.
                        if (!(Context.SetParams(col, Context.ExcludeProperty) && Candidate.SetParams(col.GetComponentInParent<Character>(), null, Candidate.RemoveProperty))) {
                            continue;
                        }
                        Character characterByCollider = col.GetComponentInParent<Character>();
                        // A second test is made on the same character cast to Player, and entries
                        // that fail it are skipped.
                        if (!Candidate.SetParams(characterByCollider as Player, null, Candidate.CalculateProperty)) {
                            continue;
                        }
                        HitData hitData = new HitData();
                        // The bolt uses slot 1's base value and writes it as lightning damage,
                        // while the storm uses slot 3 as plain damage.
                        float num = mainData[Class.Shaman.ToString()].values[1];
                        hitData.m_damage.m_lightning = SlotValue(num, 1);
                        Role.SetParams(characterByCollider, hitData, Role.ConnectProperty);
                        UnityEngine.Object.Instantiate(Shaman2Impact, Info.SetParams(Client.SetParams(Callback.SetParams(characterByCollider, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                        // Find returns the first character that is not a player, is within 15 of
                        // the projectile, fails the Struct check and passes a comparison against
                        // the character just hit.
                        Character relevantCharacter = Writer.SetParams(Writer.PublishIndexer).Find(delegate (Character m) {
                            if (Context.SetParams(m as Player, Context.ExcludeProperty)) {
                                return false;
                            }
                            if (!(Ref.SetParams(Client.SetParams(Callback.SetParams(m, Callback.LogoutParams), Client.VisitProperty), Client.SetParams(Callback.SetParams(shamanProjectile, Callback.PopProperty), Client.VisitProperty), Ref.RegisterProperty) <= 15f)) {
                                return false;
                            }
                            if (Struct.SetParams(m, Struct.ComputeIndexer)) {
                                return false;
                            }
                            return Candidate.SetParams(m, characterByCollider, Candidate.RemoveProperty);
                        });
                        // The struck character is already in the list when the projectile is
                        // handed to ChainLightning. That coroutine takes over the projectile, so
                        // this one exits without cleaning it up.
                        if (Context.SetParams(relevantCharacter, Context.ExcludeProperty)) {
                            List<Character> list = new List<Character>();
                            list.Add(characterByCollider);
                            float speed = 2f;
                            Broadcaster.SetParams(this, ChainLightning(shamanProjectile, list, Client.SetParams(Callback.SetParams(shamanProjectile, Callback.PopProperty), Client.VisitProperty), relevantCharacter, speed), Broadcaster.PublishProperty);
                            yield break;
                        }
                        if (Context.SetParams(shamanProjectile, Context.ExcludeProperty)) {
                            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), shamanProjectile, Repository.SortProperty);
                        }
                        // Every path after a hit leaves the coroutine, so at most one collider is
                        // ever handled.
                        yield break;
                    }
                    timer += Schema.SetParams(Schema.LoginProperty);
                    yield return null;
                }
                // This is reached when the timer passes 2.2 with no hit, and the projectile is
                // cleaned up if it still exists.
                if (Context.SetParams(shamanProjectile, Context.ExcludeProperty)) {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), shamanProjectile, Repository.SortProperty);
                }
            }
        }
        #endregion
    }
}
