/*
 * Runs a coroutine that lowers the local player below the height returned by the Connection query,
 * moves them along under it while NinjutsuHide stays true, then raises them and restores what it
 * changed. Two Harmony postfixes sit beside it. The coroutine shares the NinjutsuHide and IsDiving
 * flags with the rest of NINJA, and it reads UIHandler.GetEnergy each frame in its first two
 * stages. One postfix adds the DRUID prefabs to a ZNetScene as it wakes, each under a key taken
 * from the prefab. The other acts on the local player's body and current velocity after each
 * Character.FixedUpdate while DRUID.UltimateMode is set.
 */
using BepInEx;
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class NINJA : MonoBehaviour
        {
            /// <summary>
            /// Each pass of the while loop runs one stage and then yields null to wait a frame,
            /// except where a stage change uses continue to start the next stage in the same frame.
            /// Only stage 3 leaves the loop, with yield break, so once started the coroutine runs
            /// until the rise has finished.
            /// </summary>
            IEnumerator NinjutsuDive()
            {
                // Both flags are set before the first yield, so anything polling them sees the
                // dive from its first frame; NinjutsuHide is re-read in stages 1 and 2 to decide
                // when they end.
                NinjutsuHide = true;
                IsDiving = true;
                Player player = Player.m_localPlayer;
                // Stage 1 works from position, rotation and groundHeight as captured here; after
                // this, position changes only through its own arithmetic and is not re-read each
                // frame.
                Vector3 position = Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty);
                Quaternion rotation = HelperParams.SetParams(Callback.SetParams(player, Callback.LogoutParams), HelperParams.DefineIndexer);
                // groundHeight is the reference for the depth checks: stage 1 stops 2 below it and
                // stage 3 stops at or above it.
                float groundHeight = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.PostIndexer);

                // The collider gets false here and true again in stage 3 just before the dive
                // ends, so the two calls bracket the whole dive.
                Bridge.SetParams(Player.m_localPlayer.GetComponent<Collider>(), false, Bridge.CreateProperty);
                Instantiate(NinjutsuEffect1, Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 0.3f, Iterator.ChangeProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                // Only this second effect is kept, because stage 2 moves it with the player each
                // frame and stage 3 hands its ZNetView to Algo when the dive ends.
                GameObject effect = Instantiate(NinjutsuEffect2, Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 0.3f, Iterator.ChangeProperty), Info.StartProperty), Account.SetParams(Account.PatchProperty));
                // stage holds 1, 2 or 3, and stage 1 can jump straight to 3 without visiting 2.
                int stage = 1;

                while (true)
                {
                    if (stage == 1)
                    {
                        // sinking into the ground
                        position.y -= Schema.SetParams(Schema.LoginProperty) * 2.2f;
                        // m_swimTimer is reset to 2 on every frame of every stage.
                        player.m_swimTimer = 2f;
                        Reponse.SetParams(Callback.SetParams(player, Callback.LogoutParams), position, Reponse.InsertProperty);
                        Filter.SetParams(Callback.SetParams(player, Callback.LogoutParams), rotation, Filter.CollectProperty);
                        // The body gets the Collection.ViewProperty value on each frame of every
                        // stage, the same call the raven postfix below makes.
                        Reponse.SetParams(player.m_body, Collection.SetParams(Collection.ViewProperty), Reponse.ListProperty);

                        // Example: sinking 2.2 per unit that Schema returns, the check passes once
                        // the total drop reaches 2, about 0.91 Schema units in all. Ghost mode is
                        // then set, the eye is shifted by 2 along the Collection value, and
                        // continue enters stage 2 in the same frame.
                        if (position.y - groundHeight <= -2f)
                        {
                            player.m_ghostMode = true;
                            Transform eye = player.m_eye;
                            Reponse.SetParams(eye, Info.SetParams(Client.SetParams(eye, Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 2f, Iterator.ChangeProperty), Info.ResolveProperty), Reponse.InsertProperty);
                            stage++;
                            continue;
                        }

                        // When GetEnergy returns 5 or less, the hide ends. The same check
                        // repeats in stage 2.
                        if (MagicOverhaul.UIHandler.GetEnergy() <= 5f) NinjutsuHide = false;

                        // This early exit skips stage 2, so ghost mode was never set and the eye
                        // never moved; position and groundHeight are re-read at the player's
                        // current spot so stage 3 rises from there.
                        if (!NinjutsuHide || Struct.SetParams(player, Struct.ComputeIndexer))
                        {
                            position = Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty);
                            groundHeight = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.PostIndexer);
                            stage = 3;
                            continue;
                        }

                        yield return null;
                    }
                    else if (stage == 2)
                    {
                        // moving hidden under the ground
                        Error.SetParams(player.m_zanim, Character.inWater, false, Error.CompareProperty);
                        // These two values are written to m_zanim on every frame of stage 2, one
                        // false and one true.
                        Error.SetParams(player.m_zanim, Character.onGround, true, Error.CompareProperty);
                        player.m_swimTimer = 2f;

                        // Example: if Schema returns 0.02, speed is 0.12 per frame, or 0.24 while
                        // the LeftShift test is true.
                        float speed = Schema.SetParams(Schema.LoginProperty) * 6f;
                        if (Tokenizer.SetParams(KeyCode.LeftShift, Tokenizer.TestProperty)) speed *= 2f;

                        Vector3 target = Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty);
                        // target and probe both start at the player's current position, and each
                        // of the four checks below can add an offset, so two checks passing in one
                        // frame add both.
                        Vector3 probe = Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty);

                        // Each branch moves target by speed times a vector taken from Strategy. It
                        // passes the same vector to probe with 0.3 and then 14 in place of speed,
                        // so probe's offset does not depend on speed or the LeftShift check.
                        if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41206), Definition.RunProperty))
                        {
                            target = Info.SetParams(target, Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.CancelProperty), speed, Iterator.ChangeProperty), Info.ResolveProperty);
                            probe = Info.SetParams(probe, Iterator.SetParams(Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.CancelProperty), 0.3f, Iterator.ChangeProperty), 14f, Iterator.ChangeProperty), Info.ResolveProperty);
                        }

                        // Same as above with the EnableIndexer vector and the sign flipped: -speed
                        // and -0.3.
                        if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41224), Definition.RunProperty))
                        {
                            target = Info.SetParams(target, Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.EnableIndexer), -speed, Iterator.ChangeProperty), Info.ResolveProperty);
                            probe = Info.SetParams(probe, Iterator.SetParams(Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.EnableIndexer), -0.3f, Iterator.ChangeProperty), 14f, Iterator.ChangeProperty), Info.ResolveProperty);
                        }

                        // CancelProperty vector again, with the sign opposite to the first branch.
                        if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41236), Definition.RunProperty))
                        {
                            target = Info.SetParams(target, Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.CancelProperty), -speed, Iterator.ChangeProperty), Info.ResolveProperty);
                            probe = Info.SetParams(probe, Iterator.SetParams(Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.CancelProperty), -0.3f, Iterator.ChangeProperty), 14f, Iterator.ChangeProperty), Info.ResolveProperty);
                        }

                        // EnableIndexer vector with positive signs, the opposite of the second
                        // branch.
                        if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41256), Definition.RunProperty))
                        {
                            target = Info.SetParams(target, Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.EnableIndexer), speed, Iterator.ChangeProperty), Info.ResolveProperty);
                            probe = Info.SetParams(probe, Iterator.SetParams(Iterator.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.EnableIndexer), 0.3f, Iterator.ChangeProperty), 14f, Iterator.ChangeProperty), Info.ResolveProperty);
                        }

                        // groundHeight now follows the height at target rather than the start
                        // point.
                        groundHeight = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), target, Connection.PostIndexer);
                        // If the height at probe is above 28, the player goes to target at 2 below
                        // its height. Otherwise they keep their current x and z and only their
                        // height becomes 1.7 below the height at target, so sideways travel stops
                        // for that frame. Example: probe height 30 moves them; probe height 20
                        // leaves x and z unchanged.
                        if (Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), probe, Connection.PostIndexer) > 28f)
                        {
                            Reponse.SetParams(Callback.SetParams(player, Callback.LogoutParams), new Vector3(target.x, groundHeight - 2f, target.z), Reponse.InsertProperty);
                        }
                        else
                        {
                            Reponse.SetParams(Callback.SetParams(player, Callback.LogoutParams), new Vector3(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty).x, groundHeight - 1.7f, Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty).z), Reponse.InsertProperty);
                        }

                        // The kept effect is placed 1.8 along the Collection value from the player
                        // each frame, so it follows them while they travel.
                        Reponse.SetParams(Callback.SetParams(effect, Callback.PopProperty), Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 1.8f, Iterator.ChangeProperty), Info.ResolveProperty), Reponse.InsertProperty);
                        Reponse.SetParams(player.m_body, Collection.SetParams(Collection.ViewProperty), Reponse.ListProperty);
                        // m_lastGroundTouch is zeroed on every frame of this stage and once more
                        // when the dive ends.
                        player.m_lastGroundTouch = 0f;

                        if (MagicOverhaul.UIHandler.GetEnergy() <= 5f) NinjutsuHide = false;

                        // While hiding continues, the stage waits a frame and loops. Once the flag
                        // is false, the exit below runs once, in the same frame.
                        if (NinjutsuHide)
                        {
                            yield return null;
                            continue;
                        }

                        Transform eye = player.m_eye;
                        // The exit shifts the eye by the same 2 as stage 1 but through
                        // Info.StartProperty, where stage 1 used Info.ResolveProperty.
                        Reponse.SetParams(eye, Info.SetParams(Client.SetParams(eye, Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 2f, Iterator.ChangeProperty), Info.StartProperty), Reponse.InsertProperty);
                        stage++;
                        // rotation, position and groundHeight are re-read so stage 3 rises from
                        // where travel ended, not from where the dive began.
                        rotation = HelperParams.SetParams(Callback.SetParams(player, Callback.LogoutParams), HelperParams.DefineIndexer);
                        position = Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty);
                        groundHeight = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.PostIndexer);
                        Instantiate(NinjutsuEffect1, Info.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(Collection.SetParams(Collection.WriteProperty), 2.3f, Iterator.ChangeProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                    }
                    else if (stage == 3)
                    {
                        // rising back out of the ground
                        player.m_swimTimer = 2f;
                        // Rising uses 2.4 per Schema unit, slightly more than the 2.2 used for
                        // sinking.
                        position.y += Schema.SetParams(Schema.LoginProperty) * 2.4f;
                        Reponse.SetParams(Callback.SetParams(player, Callback.LogoutParams), position, Reponse.InsertProperty);
                        Filter.SetParams(Callback.SetParams(player, Callback.LogoutParams), rotation, Filter.CollectProperty);
                        Reponse.SetParams(player.m_body, Collection.SetParams(Collection.ViewProperty), Reponse.ListProperty);

                        // Example: after travel the player sits about 1.7 to 2 below groundHeight,
                        // so the rise ends after about 0.71 to 0.83 Schema units in total; a true
                        // Struct check ends it sooner.
                        if (position.y - groundHeight >= 0f || Struct.SetParams(player, Struct.ComputeIndexer))
                        {
                            // Cleanup runs once, in this order, before yield break: fall-tracking
                            // values zeroed, the effect's ZNetView passed to Algo, the hide flag
                            // cleared, collider and ghost mode restored, and SpellToggle, if set,
                            // called with 3 and false.
                            player.m_maxAirAltitude = 0f;
                            player.m_lastGroundTouch = 0f;
                            Algo.SetParams(effect.GetComponent<ZNetView>(), Algo.GetIndexer);
                            NinjutsuHide = false;
                            Bridge.SetParams(player.GetComponent<Collider>(), true, Bridge.CreateProperty);
                            player.m_ghostMode = false;
                            if (SpellToggle != null) SpellToggle(3, false);
                            // IsDiving stays true until this point, so it marks the whole dive
                            // as running, including the rise.
                            IsDiving = false;
                            yield break;
                        }

                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Postfix to ZNetScene.Awake; the Candidate check of the instance against null decides
        /// whether any prefab is added.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class DruidZnet
        {
            static void Postfix(ZNetScene __instance)
            {
                if (Candidate.SetParams(__instance, null, Candidate.RemoveProperty))
                {
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid1Buff);
                    // Each of the seven DRUID prefabs goes into m_prefabs and into m_namedPrefabs,
                    // under a key that Reader and then Invocation derive from the prefab itself.
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid1Buff, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid1Buff);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid2Projectile);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid2Projectile, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid2Projectile);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid2Effect);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid2Effect, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid2Effect);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid4Explosion);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid4Explosion, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid4Explosion);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid4Raven);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid4Raven, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid4Raven);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid3Projectile);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid3Projectile, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid3Projectile);
                    __instance.m_prefabs.Add(MagicOverhaul.DRUID.Druid3Impact);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MagicOverhaul.DRUID.Druid3Impact, Reader.FindParams), Invocation.PrepareProperty), MagicOverhaul.DRUID.Druid3Impact);
                }
            }
        }

        /// <summary>
        /// Postfix to every Character.FixedUpdate; it acts only when the Candidate check matches
        /// the instance with Player.m_localPlayer and DRUID.UltimateMode is true.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.FixedUpdate))]
        abstract class WalkCancelRaven
        {
            static void Postfix(Character __instance)
            {
                if (Candidate.SetParams(__instance, Player.m_localPlayer, Candidate.CalculateProperty))
                {
                    bool ultimateModeActive = DRUID.UltimateMode;
                    if (ultimateModeActive)
                    {
                        // On each physics step the body gets Bridge false, then the Collection
                        // value through two Reponse calls, with m_currentVel set to that same
                        // value between them. Because this runs after FixedUpdate, whatever
                        // velocity the step left is replaced.
                        Bridge.SetParams(__instance.m_body, false, Bridge.SearchIndexer);
                        Reponse.SetParams(__instance.m_body, Collection.SetParams(Collection.ViewProperty), Reponse.ListProperty);
                        __instance.m_currentVel = Collection.SetParams(Collection.ViewProperty);
                        Reponse.SetParams(__instance.m_body, Collection.SetParams(Collection.ViewProperty), Reponse.ReflectIndexer);
                    }
                }
            }
        }
    }
}
