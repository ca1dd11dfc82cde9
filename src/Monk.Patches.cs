/*
 * Hooks the Monk class into the game through Harmony patches. Once ZNetScene wakes, it registers
 * five Monk prefabs. Unarmed hits from the local Monk on trees, logs and destructibles count as a
 * tier-10 chopping tool whose chop damage scales with Monk level. A flag adds armor to the body
 * armor value, and unarmed block power gains 1.5 times the block power of the item in inventory
 * cell (1,0). The patches share the static CurrentClass, MagicSkillData, mainData and DEBUGblock.
 */
using System;
using HarmonyLib;
using MagicOverhaul;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul
    {
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal class MonkZnet
        {
            private static void Postfix(ZNetScene __instance)
            {
                // Nothing is registered unless this Candidate check on the scene passes.
                if ((bool)Candidate.SetParams(__instance, null, Candidate.RemoveProperty))
                {
                    // Each prefab goes into both m_prefabs and m_namedPrefabs, keyed by a value
                    // derived from the prefab through Reader and Invocation, so lookups by that
                    // key find it.
                    __instance.m_prefabs.Add(MONK.Monk2Effect);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MONK.Monk2Effect, Reader.FindParams), Invocation.PrepareProperty), MONK.Monk2Effect);
                    __instance.m_prefabs.Add(MONK.Monk2Explosion);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MONK.Monk2Explosion, Reader.FindParams), Invocation.PrepareProperty), MONK.Monk2Explosion);
                    __instance.m_prefabs.Add(MONK.Monk1Shield);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MONK.Monk1Shield, Reader.FindParams), Invocation.PrepareProperty), MONK.Monk1Shield);
                    __instance.m_prefabs.Add(MONK.Monk4Fists);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MONK.Monk4Fists, Reader.FindParams), Invocation.PrepareProperty), MONK.Monk4Fists);
                    __instance.m_prefabs.Add(MONK.Monk4Explosion);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(MONK.Monk4Explosion, Reader.FindParams), Invocation.PrepareProperty), MONK.Monk4Explosion);
                }
            }
        }
        [HarmonyPatch(typeof(TreeBase), "Damage")]
        class PUNCHTREEMONK
        {
            /// <summary>
            /// As a Prefix it edits the HitData before TreeBase applies it, so the target sees the
            /// changed tier and chop values.
            /// </summary>
            static void Prefix(HitData hit)
            {
                if (hit.m_skill == Skills.SkillType.Unarmed && CurrentClass == Class.Monk && (bool)Candidate.SetParams(PropertyParams.SetParams(hit, PropertyParams.CallIndexer), Player.m_localPlayer, Candidate.CalculateProperty))
                {
                    // Tier 10 lets a bare fist pass the target's minimum tool tier check.
                    if (hit.m_toolTier != 10)
                    {
                        hit.m_toolTier = 10;
                    }
                    // This overwrites any chop damage already on the hit rather than adding to it;
                    // at Monk level 25 it gives 0.4 × 25 = 10 chop.
                    hit.m_damage.m_chop = 0.4f * MagicSkillData[Class.Monk.ToString()].Level;
                }
            }
        }
        [HarmonyPatch(typeof(TreeLog), "Damage")]
        class PUNCHTREEMONK2
        {
            /// <summary>
            /// Same rule as the TreeBase patch, applied to logs; the three copies must be changed
            /// together to stay consistent.
            /// </summary>
            static void Prefix(HitData hit)
            {
                if (hit.m_skill == Skills.SkillType.Unarmed && CurrentClass == Class.Monk && (bool)Candidate.SetParams(PropertyParams.SetParams(hit, PropertyParams.CallIndexer), Player.m_localPlayer, Candidate.CalculateProperty))
                {
                    if (hit.m_toolTier != 10)
                    {
                        hit.m_toolTier = 10;
                    }
                    hit.m_damage.m_chop = 0.4f * MagicSkillData[Class.Monk.ToString()].Level;
                }
            }
        }
        [HarmonyPatch(typeof(Destructible), "Damage")]
        class PUNCHTREEMONK3
        {
            /// <summary>
            /// Same rule again for Destructible objects such as rocks.
            /// </summary>
            static void Prefix(HitData hit)
            {
                if (hit.m_skill == Skills.SkillType.Unarmed && CurrentClass == Class.Monk && (bool)Candidate.SetParams(PropertyParams.SetParams(hit, PropertyParams.CallIndexer), Player.m_localPlayer, Candidate.CalculateProperty))
                {
                    if (hit.m_toolTier != 10)
                    {
                        hit.m_toolTier = 10;
                    }
                    hit.m_damage.m_chop = 0.4f * MagicSkillData[Class.Monk.ToString()].Level;
                }
            }
        }
        [HarmonyPatch(typeof(Player), "GetBodyArmor")]
        class PostfixArmorGet
        {
            /// <summary>
            /// Running as a Postfix, the bonus stacks on top of the armor the game computed from
            /// equipped gear.
            /// </summary>
            static void Postfix(ref float __result)
            {
                if (MONK.IsArmorBuff)
                {
                    // The first configured Monk value is turned into armor by SlotValue with slot
                    // 0.
                    float ArmorBuff = mainData[Class.Monk.ToString()].values[0];
                    __result += SlotValue(ArmorBuff, 0);
                }
            }
        }
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetBlockPower", new Type[]
        {
            typeof(int),
            typeof(float)
        })]
        class BlockMonkFist
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result, float skillFactor)
            {
                // The flag is raised around the nested block computation at 115; if that
                // computation re-enters this postfix, it returns here instead of recursing.
                if (MagicOverhaul.DEBUGblock)
                {
                    return;
                }
                // Only a Monk gets the bonus, and only when the Candidate check on the local
                // player fails.
                if (CurrentClass != Class.Monk || Candidate.SetParams(Player.m_localPlayer, null, Candidate.CalculateProperty))
                {
                    return;
                }
                // An item that is not the unarmed weapon and whose name passes the Template check
                // keeps its normal block power; the unarmed weapon always continues.
                if (__instance != Player.m_localPlayer.m_unarmedWeapon.m_itemData && Template.SetParams(__instance.m_shared.m_name, RuntimeSupport.HiddenStrings.MoveWriter(40536), Template.SetupIndexer))
                {
                    return;
                }
                // The bonus comes from whatever sits in inventory cell x = 1, y = 0; an empty cell
                // adds nothing.
                ItemDrop.ItemData leftItem = Player.m_localPlayer.m_inventory.GetItemAt(1, 0);
                if (leftItem == null)
                {
                    return;
                }
                MagicOverhaul.DEBUGblock = true;
                // For example, a value of 20 from that item adds 30 to the result.
                float blockValue = SystemParams.SetParams(leftItem, skillFactor, SystemParams.PushIndexer) * 1.5f;
                MagicOverhaul.DEBUGblock = false;
                __result += blockValue;
            }
        }
        [HarmonyPatch(typeof(Character), "Damage")]
        partial class TestMonkFist
        {
        }
    }
}
