/*
 * While NINJA.NinjutsuHide is set, Harmony prefixes skip four game methods: the underworld check,
 * footstep updates, swimming updates and attack triggers. A ZNetScene.Awake postfix registers the
 * five NINJA effect prefabs by name hash. ObjectDB postfixes add one "ninjaburning" status effect
 * after the item database has loaded. The MONK coroutines run two spells: a timed shield buff, and
 * a leap that moves the player to a target and damages non-player characters near it.
 */
#pragma warning disable CA2211
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Debug = UnityEngine.Debug;
using System.ComponentModel.Design;
using Vector4 = UnityEngine.Vector4;
using static UnityEngine.Random;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static Skills;
using static MagicOverhaul.MagicOverhaul;
using System.CodeDom;
namespace MagicOverhaul;

internal partial class MagicOverhaul : BaseUnityPlugin
{
    [HarmonyPatch(typeof(Character), nameof(Character.UnderWorldCheck))]
    private abstract class NinjutsuHide_Patch1
    {
        private static bool Prefix()
        {
            // Returning false from a Harmony prefix skips the original method, so the flag being
            // true suppresses it; the three prefixes below use the same rule.
            return !MagicOverhaul.NINJA.NinjutsuHide;
        }
    }

    [HarmonyPatch(typeof(FootStep), nameof(FootStep.UpdateFootstep))]
    private abstract class NinjutsuHide_Patch2
    {
        private static bool Prefix()
        {
            return !MagicOverhaul.NINJA.NinjutsuHide;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.UpdateSwiming))]
    private abstract class NinjutsuHide_Patch4
    {
        private static bool Prefix()
        {
            return !MagicOverhaul.NINJA.NinjutsuHide;
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
    private abstract class NinjutsuHide_Patch5
    {
        private static bool Prefix()
        {
            return !MagicOverhaul.NINJA.NinjutsuHide;
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    internal abstract class NinjaZnet
    {
        private static void Postfix(ZNetScene __instance)
        {
            if (__instance != null)
            {
                __instance.m_prefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect1);
                // Each effect goes into both the prefab list and the hash lookup; Dictionary.Add
                // rejects a key that is already present, so each prefab name must hash to a new
                // key.
                __instance.m_namedPrefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect1.name.GetStableHashCode(), MagicOverhaul.NINJA.NinjutsuEffect1);
                __instance.m_prefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect2);
                __instance.m_namedPrefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect2.name.GetStableHashCode(), MagicOverhaul.NINJA.NinjutsuEffect2);
                __instance.m_prefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect3);
                __instance.m_namedPrefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect3.name.GetStableHashCode(), MagicOverhaul.NINJA.NinjutsuEffect3);
                __instance.m_prefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect4);
                __instance.m_namedPrefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect4.name.GetStableHashCode(), MagicOverhaul.NINJA.NinjutsuEffect4);
                __instance.m_prefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect5);
                __instance.m_namedPrefabs.Add(MagicOverhaul.NINJA.NinjutsuEffect5.name.GetStableHashCode(), MagicOverhaul.NINJA.NinjutsuEffect5);
            }
        }
    }

    internal abstract class NinjaDBPatches
    {
        private static void CheckObjectDB(ObjectDB objectDB)
        {
            // Returns early until the database holds items, including "bundles". CopyOtherDB then
            // gets another chance to add the effect once loading has finished.
            if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0 || ObjectDB.instance.GetItemPrefab("bundles") == null)
            {
                return;
            }

            // Find returns null when no match exists, and Unity's bool conversion treats that as
            // false. So the effect is added only once, even though both hooks call this method.
            if (!objectDB.m_StatusEffects.Find((StatusEffect se) => se.name == "ninjaburning"))
            {
                objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<MagicOverhaul.SE_NinjaBurning>());
            }
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        internal abstract class ObjectDBAwake
        {
            public static void Postfix(ObjectDB __instance)
            {
                CheckObjectDB(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        internal abstract class ObjectDBCopyOtherDB
        {
            public static void Postfix(ObjectDB __instance)
            {
                CheckObjectDB(__instance);
            }
        }
    }

    internal class SE_NinjaBurning : SE_Burning
    {
        public SE_NinjaBurning()
        {
            // This name is the key CheckObjectDB searches for, so it must match that string
            // exactly.
            name = "ninjaburning";
        }
    }

    internal partial class NINJA : MonoBehaviour, IClass
    {
        public static GameObject NinjutsuEffect1;
        public static GameObject NinjutsuEffect2;
        public static GameObject NinjutsuEffect3;
        public static GameObject NinjutsuEffect4;
        public static GameObject NinjutsuEffect5;
        public static bool IsDiving;
        /// <summary>
        /// Read by the four prefixes at the top of the file; while it is true, each of them skips
        /// its original method.
        /// </summary>
        public static bool NinjutsuHide;
        public static Sprite icon;
        /// <summary>
        /// Copied once from SHAMAN.Script_Layermask2 during type initialization; since it is an
        /// int, later changes to that field do not reach it.
        /// </summary>
        public static int Script_Layermask = SHAMAN.Script_Layermask2;
    }

    internal partial class MONK : MonoBehaviour, IClass
    {
        private IEnumerator Shield(int index)
        {
            MagicOverhaul.SpellCooldown(index);
            MONK.IsArmorBuff = true;
            // The shield lasts 10 seconds; WaitForSecondsRealtime counts real time, so game time
            // scaling does not stretch it.
            MagicOverhaul.SpellDuration(index, true, 10);
            // Parented to the player so the shield follows them.
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Monk1Shield, Player.m_localPlayer.transform);
            yield return new WaitForSecondsRealtime(10f);
            // Checked because the object may already be gone after the wait.
            if (gameObject)
            {
                ZNetScene.instance.Destroy(gameObject);
            }

            MONK.IsArmorBuff = false;
        }

        private IEnumerator LeapStrike(int index, Vector3 startPos, Character target)
        {
            MONK.IsSecondSkill = true;
            MagicOverhaul.SpellCooldown(index);
            // Starts the path 1.5 units above the given position.
            startPos += Vector3.up * 1.5f;
            GameObject effect = UnityEngine.Object.Instantiate<GameObject>(Monk2Effect, Player.m_localPlayer.transform);
            float progress = 0f;
            Player.m_localPlayer.m_zanim.SetTrigger("");
            // Read before the loop, so target must exist when the leap begins.
            Vector3 endPos = target.transform.position;
            while (progress <= 0.97f)
            {
                // The end point is re-read every frame while the target exists, so the leap
                // follows a moving target and ends where it was last seen.
                if (target)
                {
                    endPos = target.transform.position;
                }
                Vector3 effectDirection = (endPos - Player.m_localPlayer.transform.position).normalized;
                Player.m_localPlayer.transform.rotation = Quaternion.LookRotation(effectDirection);
                // Advances by fixedDeltaTime once per rendered frame, so duration depends on frame
                // count. At 0.02 the loop ends after about 49 frames (progress 0.98 > 0.97).
                progress += Time.fixedDeltaTime;
                // With the control point at the midpoint, the three lerps reduce to startPos +
                // progress * (endPos - startPos): a straight line toward the target.
                Vector3 control = startPos + (endPos - startPos) / 2f;
                Vector3 firstLerp = Vector3.Lerp(startPos, control, progress);
                Vector3 secondLerp = Vector3.Lerp(control, endPos, progress);
                Player.m_localPlayer.transform.position = Vector3.Lerp(firstLerp, secondLerp, progress);
                Vector3 position = Player.m_localPlayer.transform.position;
                // Lifts the player to ground height whenever the path would go below the terrain.
                if (position.y < ZoneSystem.instance.GetGroundHeight(position))
                {
                    position.y = ZoneSystem.instance.GetGroundHeight(position);
                    Player.m_localPlayer.transform.position = position;
                }

                yield return null;
            }

            Transform transform = Player.m_localPlayer.transform;
            Vector3 vector = endPos - Player.m_localPlayer.transform.position;
            transform.rotation = Quaternion.LookRotation(vector.normalized);
            // Damage is applied only if the target still exists; the explosion below happens
            // either way, at the last known end point.
            if (target)
            {
                HitData hitData = new HitData();
                // Base value comes from the Monk entry in mainData at this spell index, then goes
                // through SlotValue.
                float num = MagicOverhaul.mainData[MagicOverhaul.Class.Monk.ToString()].values[index];
                hitData.m_damage.m_damage = MagicOverhaul.SlotValue(num, index);
                List<Character> list = new List<Character>();
                // Hits every non-player character within 4 units of the target, including the
                // target; all players, the caster among them, are skipped.
                Character.GetCharactersInRange(target.transform.position, 4f, list);
                foreach (Character character in list)
                {
                    if (character is Player)
                    {
                        continue;
                    }

                    character.Damage(hitData);
                }
            }

            UnityEngine.Object.Instantiate<GameObject>(Monk2Explosion, endPos, Quaternion.identity);
            if (effect)
            {
                ZNetScene.instance.Destroy(effect);
            }

            MONK.IsSecondSkill = false;
            // Resets the air-altitude and ground-touch values the movement left behind, once the
            // leap is over.
            Player.m_localPlayer.m_maxAirAltitude = 0f;
            Player.m_localPlayer.m_lastGroundTouch = 0f;
            Player.m_localPlayer.m_zanim.SetTrigger("");
        }
    }
}
