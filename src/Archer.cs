/*
 * Implements the Archer class's abilities for the local player and registers a set of warrior
 * prefabs with the network scene. Awake loads the prefabs and subscribes Use to SpellUse, and Use
 * then picks an ability by slot index. Slot 0 places a mine, slot 1 leaps along the camera's aim,
 * and slot 3 switches an ultimate aura on or off. The leap and the aura each run as per-frame
 * coroutine state machines that share static fields with Use: JUMParcher during a leap,
 * UltimateMode and UltimateEffectPlayer during the aura. A Harmony postfix on ZNetScene.Awake adds
 * four WARRIOR prefabs to that scene's prefab lists.
 */
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using BepInEx;
using UnityEngine;
using HarmonyLib;
using BepInEx.Configuration;
using System;
using UnityEngine.EventSystems;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class ARCHER : MonoBehaviour, MagicOverhaul.IClass
        {
            public void Use(int index)
            {
                // Every slot is ignored unless Archer is the active class, so other classes can
                // share the SpellUse event.
                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Archer)
                    return;

                Player player = Player.m_localPlayer;
                if (!player)
                    return;

                if (index == 0)
                {
                    Instantiate(Mine, player.transform.position, Quaternion.identity);
                    SpellCooldown?.Invoke(index);
                    SpellDuration?.Invoke(index, true, 12);
                }

                // The leap needs solid footing, a raycast hit within the range stored for this
                // slot in mainData, and a player who is not encumbered. Cooldown starts only on
                // success; otherwise a centre-screen message is shown.
                if (index == 1)
                {
                    if (!player.IsOnGround())
                        return;

                    // The ray starts at the camera rather than the player, so the landing point is
                    // whatever the crosshair is over.
                    Vector3 startPos = GameCamera.instance.transform.position;
                    Vector3 pitch = player.GetLookDir();
                    bool hasHit = Physics.Raycast(startPos, pitch, out RaycastHit raycastHit, mainData[Class.Archer.ToString()].values[index], Script_Layermask);
                    if (hasHit && raycastHit.collider && !player.IsEncumbered())
                    {
                        Vector3 hitPoint = raycastHit.point;
                        player.m_zanim.SetTrigger(Manger.Doer(2374));
                        StartCoroutine(Jump(player.transform.position, hitPoint));
                        SpellCooldown?.Invoke(index);
                    }
                    else
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Manger.Doer(38764));
                    }
                    return;
                }

                // Pressing slot 3 while the aura is active only clears UltimateMode. The running
                // aura routine sees this on its next step and does its own cleanup.
                if (index == 3)
                {
                    if (UltimateMode == false)
                    {
                        SpellToggle?.Invoke(index, true);
                        StartCoroutine(Ultimate(index));
                    }
                    else
                    {
                        UltimateMode = false;
                    }
                }
            }
            /// <summary>
            /// MineComponent is added to the loaded Mine prefab itself, so each mine that Use
            /// instantiates carries it.
            /// </summary>
            public void Awake()
            {
                UltimateEffect = MagicOverhaul.asset.LoadAsset<GameObject>(Manger.Doer(38782));
                Mine = MagicOverhaul.asset.LoadAsset<GameObject>(Manger.Doer(38862));
                MineExplosion = MagicOverhaul.asset.LoadAsset<GameObject>(Manger.Doer(38888));
                ArcherLand = MagicOverhaul.asset.LoadAsset<GameObject>(Manger.Doer(38930));
                Mine.AddComponent<MineComponent>();
                SpellUse += Use;
            }

            /// <summary>
            /// Runs once, before first use of the type, and builds the layer mask for the leap
            /// raycast from five layer names.
            /// </summary>
            static ARCHER()
            {
                Script_Layermask = LayerMask.GetMask(
                    Manger.Doer(39010), Manger.Doer(39028), Manger.Doer(39046), Manger.Doer(39060), Manger.Doer(39092)
                    );
            }

            /// <summary>
            /// CountSystem reports whether CancelSystem is unset, and AwakeSystem returns its
            /// current value.
            /// </summary>
            internal static bool CountSystem()
            {
                return CancelSystem == null;
            }
            internal static ARCHER AwakeSystem()
            {
                return CancelSystem;
            }

            internal static ARCHER CancelSystem;

            /// <summary>
            /// Evaluate traces an arc of 4·height·x·(1−x). It is zero at x=0 and x=1 and reaches
            /// height at x=0.5; with height 7, x=0.5 gives −7+14=7.
            /// </summary>
            internal sealed class Parabola
            {
                public float height;
                internal float Evaluate(float x)
                {
                    return -4f * this.height * x * x + 4f * this.height * x;
                }
            }
            /// <summary>
            /// Hand-written iterator that Unity steps once per frame. State 0 is the first call,
            /// state 1 is a resumed frame, and any other state means finished.
            /// </summary>
            internal sealed class JumpRoutine : IEnumerator, IEnumerator<object>, IDisposable
            {
                private int state;
                private object current;
                public Vector3 startPos;
                public Vector3 targetPos;
                public ARCHER owner;
                private float progress;
                private Vector3 peak;
                private Vector3 rising;
                private Vector3 falling;
                [DebuggerHidden]
                public JumpRoutine(int state)
                {
                    this.state = state;
                }

                [DebuggerHidden]
                void IDisposable.Dispose()
                {
                }

                bool IEnumerator.MoveNext()
                {
                    int num = this.state;

                    // First step only: spawns the landing effect at the start point, turns the
                    // player toward the target, and raises JUMParcher for the length of the leap.
                    if (num == 0)
                    {
                        this.state = -1;
                        this.progress = 0f;
                        UnityEngine.Object.Instantiate<GameObject>(ARCHER.ArcherLand, this.startPos, Quaternion.identity);

                        Vector3 direction = targetPos - startPos;
                        Player.m_localPlayer.transform.rotation = Quaternion.LookRotation(direction.normalized);
                        ARCHER.JUMParcher = true;
                    }
                    else if (num == 1)
                    {
                        this.state = -1;
                    }
                    else
                    {
                        return false;
                    }

                    // Progress rises by deltaTime each frame, so a leap lasts about one second at
                    // any frame rate.
                    if (progress < 1f)
                    {
                        // If the local player is gone mid-leap, the flag is cleared and the
                        // routine stops without the landing effect.
                        if (!Player.m_localPlayer)
                        {
                            ARCHER.JUMParcher = false;
                            return false;
                        }

                        // Zeroing velocity and the ground-touch time each frame stops physics and
                        // ground logic from pulling the player off the scripted path.
                        Player.m_localPlayer.m_body.velocity = Vector3.zero;
                        Player.m_localPlayer.m_lastGroundTouch = 0f;
                        progress += 1f * Time.deltaTime;

                        // Position is a quadratic Bézier curve built from nested lerps, with its
                        // control point 7 units above the midpoint. For start (0,0,0) and target
                        // (10,0,0) at progress 0.5: peak (5,7,0), rising (2.5,3.5,0), falling
                        // (7.5,3.5,0), player at (5,3.5,0).
                        peak = startPos + (targetPos - startPos) / 2f + Vector3.up * 7f;
                        rising = Vector3.Lerp(startPos, peak, progress);
                        falling = Vector3.Lerp(peak, targetPos, progress);
                        Player.m_localPlayer.transform.position = Vector3.Lerp(rising, falling, progress);

                        // Yielding null makes Unity resume this routine on the next frame.
                        this.current = null;
                        this.state = 1;
                        return true;
                    }

                    // Vector3.Lerp clamps t to 1, so the last frame sets the player exactly on the
                    // target before the landing effect spawns there.
                    ARCHER.JUMParcher = false;
                    UnityEngine.Object.Instantiate<GameObject>(ARCHER.ArcherLand,
                        Player.m_localPlayer.transform.position, Quaternion.identity);
                    return false;
                }

                object IEnumerator<object>.Current
                {
                    [DebuggerHidden]
                    get
                    {
                        return this.current;
                    }
                }

                [DebuggerHidden]
                void IEnumerator.Reset()
                {
                    throw new NotSupportedException();
                }
                object IEnumerator.Current
                {
                    [DebuggerHidden]
                    get
                    {
                        return this.current;
                    }
                }
            }
            /// <summary>
            /// Same frame-stepped state machine as JumpRoutine, keeping the ultimate aura alive
            /// from frame to frame.
            /// </summary>
            internal sealed class UltimateRoutine : IEnumerator, IEnumerator<object>, IDisposable
            {
                private int state;
                private object current;
                public int index;
                public ARCHER owner;
                [DebuggerHidden]
                public UltimateRoutine(int state)
                {
                    this.state = state;
                }

                [DebuggerHidden]
                void IDisposable.Dispose()
                {
                }

                bool IEnumerator.MoveNext()
                {
                    int num = this.state;
                    if (num == 0)
                    {
                        this.state = -1;
                        // Any aura left over from an earlier activation is destroyed before a new
                        // one is parented to the player's transform, so only one follows the
                        // player.
                        ARCHER.UltimateMode = true;
                        if (ARCHER.UltimateEffectPlayer)
                            ZNetScene.instance.Destroy(ARCHER.UltimateEffectPlayer);
                        MagicOverhaul.ARCHER.UltimateEffectPlayer =
                            UnityEngine.Object.Instantiate<GameObject>(MagicOverhaul.ARCHER.UltimateEffect, Player.m_localPlayer.transform);
                    }
                    else if (num == 1)
                    {
                        this.state = -1;
                    }
                    else
                    {
                        return false;
                    }

                    // The aura continues only while the value from GetEnergy stays above 3 and
                    // ultimate mode is still on; turning the mode off in Use ends it on the next
                    // frame.
                    if (MagicOverhaul.UIHandler.GetEnergy() > 3f && ARCHER.UltimateMode)
                    {
                        this.current = null;
                        this.state = 1;
                        return true;
                    }

                    // Any exit from the loop resets the mode, tells listeners through SpellToggle
                    // that this slot is off, and removes the aura.
                    ARCHER.UltimateMode = false;
                    SpellToggle?.Invoke(this.index, false);
                    if (ARCHER.UltimateEffectPlayer)
                        ZNetScene.instance.Destroy(ARCHER.UltimateEffectPlayer);
                    return false;
                }

                object IEnumerator<object>.Current
                {
                    [DebuggerHidden]
                    get
                    {
                        return this.current;
                    }
                }

                [DebuggerHidden]
                void IEnumerator.Reset()
                {
                    throw new NotSupportedException();
                }
                object IEnumerator.Current
                {
                    [DebuggerHidden]
                    get
                    {
                        return this.current;
                    }
                }
            }
        }



        /// <summary>
        /// Harmony runs this after ZNetScene.Awake. Each prefab is put in m_prefabs and keyed in
        /// m_namedPrefabs by the stable hash of its name, so the scene can resolve these objects by
        /// name hash.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class WarriorZnet
        {
            private static void Postfix(ZNetScene __instance)
            {
                // The WARRIOR prefab fields are read without null checks, so they must already be
                // loaded when the scene awakes.
                if (__instance == null)
                    return;

                __instance.m_prefabs.Add(WARRIOR.UltimateEffect);
                __instance.m_namedPrefabs.Add(WARRIOR.UltimateEffect.name.GetStableHashCode(), WARRIOR.UltimateEffect);

                __instance.m_prefabs.Add(WARRIOR.Tornado);
                __instance.m_namedPrefabs.Add(WARRIOR.Tornado.name.GetStableHashCode(), WARRIOR.Tornado);

                __instance.m_prefabs.Add(WARRIOR.Explosion);
                __instance.m_namedPrefabs.Add(WARRIOR.Explosion.name.GetStableHashCode(), WARRIOR.Explosion);

                __instance.m_prefabs.Add(WARRIOR.WarriorTeleport);
                __instance.m_namedPrefabs.Add(WARRIOR.WarriorTeleport.name.GetStableHashCode(), WARRIOR.WarriorTeleport);
            }
        }


        [HarmonyPatch(typeof(CharacterAnimEvent), "FixedUpdate")]
        private abstract partial class CharacterAnimEvent_Awake_Patch
        {
            internal static CharacterAnimEvent_Awake_Patch MovePublisher;
        }
    }
}
