/*
 * Adds spell mechanics to the game through Unity coroutines and Harmony postfix patches. A shaman
 * chain-lightning coroutine flies a bolt from target to target, damaging each one and recording it
 * in a shared list. Patches on the scene and object database register the mage prefabs and a slow
 * status effect when those databases start. Two patches on character water and flight updates let
 * the local player walk on water: the water patch keeps the shared MAGE.IsInWaterWalk flag, and
 * the flight patch reads it to pick the grounded animation.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Security;
using System.Security.Permissions;
using UnityEngine;


#pragma warning disable IDE0051 

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class SHAMAN : MonoBehaviour, IClass
        {
            /// <summary>
            /// Each pass of the outer loop flies the bolt to one target, hits it, then picks the
            /// next; every exit path destroys the bolt, so the caller hands over its ownership.
            /// </summary>
            IEnumerator<object> ChainLightning(GameObject bolt, List<Character> list, Vector3 startPos, Character target, float speed)
            {
                float progress = 0f;
                while (true)
                {
                    while (progress <= 1f)
                    {
                        // Stops mid-flight if the target is gone or dead, or the local player has
                        // died.
                        bool flag = !target
                            || target.IsDead()
                            || Player.m_localPlayer.IsDead();
                        if (flag)
                        {
                            if (bolt)
                                ZNetScene.instance.Destroy(bolt);
                            yield break;
                        }
                        // The end point is read again every frame, so the bolt follows a moving
                        // target, aimed 1.2 units above its origin.
                        Vector3 end = target.transform.position + Vector3.up * 1.2f;
                        Vector3 control = startPos + (end - startPos) / 2f;
                        Vector3 vector2 = Vector3.Lerp(startPos, control, progress);
                        Vector3 vector = Vector3.Lerp(control, end, progress);
                        // Because the control point is the midpoint, the nested lerps reduce to a
                        // straight line: at progress 0.5 the bolt is halfway from startPos to end.
                        bolt.transform.position = Vector3.Lerp(vector2, vector, progress);
                        // Progress passes 1 after about 1/speed seconds, so at speed 2 a hop takes
                        // half a second whatever the frame rate.
                        progress += Time.deltaTime * speed;
                        yield return null;
                    }

                    if (!target)
                    {
                        if (bolt)
                            ZNetScene.instance.Destroy(bolt);
                        yield break;
                    }

                    HitData hit = new HitData();
                    // The Shaman entry's second value is the base lightning damage, adjusted by
                    // SlotValue before the hit.
                    float damage = mainData[Class.Shaman.ToString()].values[1];
                    hit.m_damage.m_lightning = SlotValue(damage, 1);
                    target.Damage(hit);
                    UnityEngine.Object.Instantiate(Shaman2Impact, target.transform.position + Vector3.up, Quaternion.identity);
                    // Below 4 the speed rises by 0.5 per hop, otherwise it is set to 4, so 2.5
                    // becomes 3.0, 3.5, 4.0 and then stays at 4.0.
                    speed = speed < 4.0f ? speed + 0.5f : 4.0f;
                    // Recording the hit target keeps the search below from picking it again.
                    list.Add(target);

                    // Find returns the first qualifying non-player in the character list order,
                    // not necessarily the nearest, and only within 10 units of where the bolt now
                    // is.
                    Character next = Character.GetAllCharacters().Find(delegate (Character x)
                    {
                        return !(x is null)
                        && !x.IsDead()
                        && !x.IsPlayer()
                        && !list.Contains(x)
                        && Vector3.Distance(x.transform.position, bolt.transform.position) < 10f;
                    });
                    int maxTargets = Mathf.RoundToInt(SlotValue(10f, 1));
                    // The list count includes every target hit so far plus anything the caller
                    // passed in, so the chain ends once it reaches maxTargets or no next target
                    // exists.
                    if (!(next && list.Count < maxTargets))
                    {
                        if (bolt)
                            ZNetScene.instance.Destroy(bolt);
                        yield break;
                    }

                    // The next hop starts where this one ended.
                    progress = 0f;
                    target = next;
                    startPos = bolt.transform.position;
                }
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class MageZnet
        {
            /// <summary>
            /// Each prefab goes into the prefab list and the named map keyed by the stable hash of
            /// its name, so the scene can find it when it is looked up by that hash.
            /// </summary>
            private static void Postfix(ZNetScene __instance)
            {
                if (__instance == null)
                    return;

                __instance.m_prefabs.Add(MAGE.Portal);

                __instance.m_namedPrefabs.Add(MAGE.Portal.name.GetStableHashCode(), MAGE.Portal);

                __instance.m_prefabs.Add(MAGE.PortalStart);

                __instance.m_namedPrefabs.Add(MAGE.PortalStart.name.GetStableHashCode(), MAGE.PortalStart);

                __instance.m_prefabs.Add(MAGE.PortalUse);

                __instance.m_namedPrefabs.Add(MAGE.PortalUse.name.GetStableHashCode(), MAGE.PortalUse);

                __instance.m_prefabs.Add(MAGE.WaterWalkEffect);

                __instance.m_namedPrefabs.Add(MAGE.WaterWalkEffect.name.GetStableHashCode(), MAGE.WaterWalkEffect);

                __instance.m_prefabs.Add(MAGE.Mage2Projectile);

                __instance.m_namedPrefabs.Add(MAGE.Mage2Projectile.name.GetStableHashCode(), MAGE.Mage2Projectile);

                __instance.m_prefabs.Add(MAGE.Mage2AOE);

                __instance.m_namedPrefabs.Add(MAGE.Mage2AOE.name.GetStableHashCode(), MAGE.Mage2AOE);

                __instance.m_prefabs.Add(MAGE.Mage3AOE);

                __instance.m_namedPrefabs.Add(MAGE.Mage3AOE.name.GetStableHashCode(), MAGE.Mage3AOE);

                __instance.m_prefabs.Add(MAGE.Mage3Effect);

                __instance.m_namedPrefabs.Add(MAGE.Mage3Effect.name.GetStableHashCode(), MAGE.Mage3Effect);
            }
        }

        internal abstract class MageDBPatches
        {
            /// <summary>
            /// Runs after both ObjectDB.Awake and CopyOtherDB; the early return waits until the
            /// global instance has items loaded and contains the named prefab.
            /// </summary>
            private static void AddSlowEffect(ObjectDB objectDB)
            {
                if (ObjectDB.instance == null
                    || ObjectDB.instance.m_items.Count == 0
                    || ObjectDB.instance.GetItemPrefab("PrefabName") == null)
                    return;

                // The name check keeps the effect from being added twice when both patched methods
                // run.
                StatusEffect statusEffect = objectDB.m_StatusEffects.Find((StatusEffect se)
                                             => se.name == "SE_MageSlow");

                if (statusEffect == null)
                {
                    objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_MageSlow>());
                }

            }

            [HarmonyPatch(typeof(ObjectDB), "Awake")]
            internal abstract class ObjectDBAwake
            {
                public static void Postfix(ObjectDB __instance) => AddSlowEffect(__instance);
            }

            [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
            internal abstract class ObjectDBCopyOtherDB
            {
                public static void Postfix(ObjectDB __instance) => AddSlowEffect(__instance);
            }
        }

        /// <summary>
        /// Frost-based status effect whose only change is the speed factor, named so AddSlowEffect
        /// can find it.
        /// </summary>
        internal class SE_MageSlow : SE_Frost
        {
            public SE_MageSlow()
            {
                name = "SE_MageSlow";
            }

            /// <summary>
            /// Halves movement speed, so a speed of 6 becomes 3.
            /// </summary>
            public override void ModifySpeed(ref float speed) => speed *= 0.5f;
        }

        [HarmonyPatch(typeof(Character), "UpdateWater")]
        internal abstract class Swim_Patch
        {
            /// <summary>
            /// Runs only for the local, living player in water with water walk enabled.
            /// </summary>
            private static void Postfix(Character __instance, ZSyncAnimation ___m_zanim, Rigidbody ___m_body, float ___m_waterLevel, Vector3 ___m_moveDir)
            {
                if (!MAGE.WaterWalk || !__instance.InWater() || Player.m_localPlayer != __instance || __instance.IsDead())
                {
                    // Water walk switched off, or the body off the water's surface, ends a walk
                    // in progress, so the player does not stay flying.
                    if (MAGE.IsInWaterWalk && Player.m_localPlayer == __instance && (!MAGE.WaterWalk || !(___m_waterLevel + 0.08f > __instance.transform.position.y)))
                    {
                        MAGE.IsInWaterWalk = false;
                        __instance.m_flying = false;
                    }
                    return;
                }

                // The walk holds while the water level plus 0.08 is above the body's height: with
                // the water at 30, a height of 30.05 keeps walking, and 30.1 ends it.
                if (!(___m_waterLevel + 0.08f > __instance.transform.position.y))
                {
                    MAGE.IsInWaterWalk = false;
                    __instance.m_flying = false;
                    return;
                }

                // Setting the character as flying, together with the height snap below, holds it
                // on the surface.
                MAGE.IsInWaterWalk = true;
                __instance.m_flying = true;

                float _x = __instance.transform.position.x;
                float _z = __instance.transform.position.z;

                __instance.transform.position = new Vector3(_x, ___m_waterLevel, _z);

                // Only turns to face the move direction when there is real input, so the facing is
                // kept while standing still.
                if (___m_moveDir.magnitude > 0.1f)
                    __instance.transform.rotation = Quaternion.LookRotation(__instance.GetMoveDir());

                // A jump leaves the walk: the body is lifted 0.2 above the water and the last
                // ground touch is reset before Jump is called.
                if (ZInput.GetButtonDown("ButtonName") && MAGE.IsInWaterWalk)
                {
                    MAGE.IsInWaterWalk = false;
                    __instance.m_flying = false;
                    __instance.transform.position = new Vector3(_x, ___m_waterLevel + 0.2f, _z);
                    Player.m_localPlayer.m_lastGroundTouch = 0;
                    Player.m_localPlayer.Jump();
                }
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateFlying")]
        internal abstract class UpdateFlying_Patch
        {
            /// <summary>
            /// Reads the flag that Swim_Patch maintains.
            /// </summary>
            private static void Postfix(Character __instance, ZSyncAnimation ___m_zanim)
            {
                switch (MAGE.IsInWaterWalk)
                {
                    case true:
                        // While water walking, the local player's animator is told it is on the
                        // ground, so the flying state does not drive the animation.
                        Player.m_localPlayer.m_zanim.SetBool(Character.onGround, true);
                        break;
                    default:
                        break;
                }
            }
        }

        internal partial class Mage3AoeMechanics : MonoBehaviour
        {
        }
    }
}
