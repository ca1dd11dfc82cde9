/*
 * Implements the four Shaman spells. Awake loads the effect prefabs from the shared asset bundle
 * and subscribes Use to the MagicOverhaul.SpellUse event, so each spell request arrives as an
 * index. Use returns early unless the current class is Shaman and a local player exists. It then
 * aims by raycasting from the camera along the player's look direction, using the layer masks the
 * static constructor fills before any instance runs. Spells that land report through
 * SpellCooldown, while index 3 reports through SpellToggle and hands off to the Storm coroutine.
 */
using BepInEx;
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection.Emit;
using System;
using HarmonyLib;
using Math = System.Math;
using Random = UnityEngine.Random;
using System.Runtime;
namespace MagicOverhaul
{
    using Object = UnityEngine.Object;
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        #region SHAMAN
        internal partial class SHAMAN : MonoBehaviour, IClass
        {
            public void Use(int index)
            {
                if (CurrentClass != Class.Shaman) return;
                Player player = Player.m_localPlayer;
                if (player == null) return;
                if (index == 0)
                {
                    // Only hits within 30 units on the broader mask count. A miss, or a dead
                    // player, shows a centre message instead and starts no cooldown.
                    if (Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hit, 30f, Script_Layermask2) && hit.collider && !player.IsDead())
                    {
                        Vector3 point = hit.point;
                        List<Character> enemies = new List<Character>();
                        Character.GetCharactersInRange(point, 15f, enemies);
                        foreach (Character enemy in enemies)
                        {
                            // Players in the 15-unit radius are skipped, the caster included.
                            // Every other character gets the debuff status effect by name.
                            if ((enemy as Player) != null) continue;
                            enemy.GetSEMan().AddStatusEffect("SE_ShamanDebuff1", false);
                        }
                        Object.Instantiate(Shaman1Explosion, point, Quaternion.identity);
                        SpellCooldown?.Invoke(index);
                    }
                    else
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "激活图腾，再次按下抛射极寒岩浆", 0, null);
                    }
                }
                if (index == 1)
                {
                    Vector3 point;
                    // This spell never fails to fire. With no hit at any range, the target becomes
                    // a point 1000 units out from the camera along the look direction.
                    if (Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hit, float.PositiveInfinity, Script_Layermask2) && hit.collider)
                    {
                        point = hit.point;
                    }
                    else
                    {
                        point = GameCamera.instance.transform.position + player.GetLookDir() * 1000f;
                    }
                    // The bolt starts one unit above the player's position, not at the camera the
                    // ray came from.
                    StartCoroutine(LightningBolt(player.transform.position + Vector3.up, point));
                    SpellCooldown?.Invoke(index);
                }
                if (index == 2)
                {
                    // Same rule as index 0, but with a 40-unit reach.
                    if (Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hit, 40f, Script_Layermask2) && hit.collider && !player.IsDead())
                    {
                        Vector3 point = hit.point;
                        Object.Instantiate(Shaman3Totem, point, Quaternion.identity);
                        SpellCooldown?.Invoke(index);
                    }
                    else
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "激活图腾，再次按下抛射极寒岩浆", 0, null);
                    }
                }
                if (index == 3)
                {
                    // A second press while the ultimate is active only switches it off, with no
                    // raycast or toggle.
                    if (UltimateMode)
                    {
                        UltimateMode = false;
                        return;
                    }
                    // This ray uses the static-geometry mask, so characters are not hit. A miss
                    // does nothing and shows no message.
                    if (Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hit, 50f, Script_Layermask) && hit.collider)
                    {
                        Vector3 point = hit.point;
                        SpellToggle?.Invoke(index, true);
                        StartCoroutine(Storm(index, point));
                    }
                }
            }
            public void Awake()
            {
                UltimateEffect = asset.LoadAsset<GameObject>("EffectAura");
                UltimateImpact = asset.LoadAsset<GameObject>("UltimateImpact");
                Shaman2Projectile = asset.LoadAsset<GameObject>("Shaman2Projectile");
                Shaman2Impact = asset.LoadAsset<GameObject>("Shaman2Impact");
                Shaman1Explosion = asset.LoadAsset<GameObject>("Shaman1Explosion");
                Shaman1Debuff = asset.LoadAsset<GameObject>("Shaman1DebuffExplosion");
                Shaman3Totem = asset.LoadAsset<GameObject>("Shaman3Totem");
                Shaman3Debuff = asset.LoadAsset<GameObject>("Shaman3DebuffExplosion");
                // Adding the component to the prefab means every totem instantiated by index 2
                // carries ShamanTotem. Use reads these fields, so Awake must run before the first
                // spell event arrives.
                Shaman3Totem.AddComponent<MagicOverhaul.ShamanTotem>();
                MagicOverhaul.SpellUse += Use;
            }
            /// <summary>
            /// True while DestroyPublisher holds no instance.
            /// </summary>
            internal static bool FlushPublisher() => DestroyPublisher == null;
            internal static SHAMAN NewPublisher() => DestroyPublisher;
            internal static SHAMAN DestroyPublisher;
            static SHAMAN()
            {
                Script_Layermask = LayerMask.GetMask("piece_static", "Default", "static_solid", "Default_small", "Default");
                Script_Layermask2 = LayerMask.GetMask("vehicle", "piece", "character_net", "character", "Default_small", "Default", "static_solid");
            }
        }
        #endregion
    }
}
