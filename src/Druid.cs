/*
 * Implements the Druid's four abilities on a Unity component: Awake loads the effect prefabs from
 * the plugin's asset bundle and then subscribes Use to SpellUse, so the prefabs exist before any
 * cast. Use runs only while the current class is Druid and a local player exists, and it picks one
 * ability by index. Index 0 applies parameters to players in buff range, 1 fires a damaging
 * projectile at the aimed point, and 2 sends heal projectiles that coroutines carry to their
 * targets. Index 3 switches the raven flight on and off through the shared UltimateMode flag.
 */
using System;
using BepInEx;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        #region Druid
        internal partial class DRUID : MonoBehaviour, IClass
        {
            /// <summary>
            /// Entry point for the class's four abilities, subscribed to SpellUse in Awake;
            /// index 0 to 3 selects one ability and any other value does nothing.
            /// </summary>
            public void Use(int index)
            {
                var local = new Locals();
                // The handler stays subscribed for every class, so this guard is what keeps other
                // classes from casting Druid spells.
                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Druid)
                    return;
                local.player = Player.m_localPlayer;
                // Unity's bool conversion treats a missing or destroyed player as false.
                if (!local.player)
                    return;
                // At most one flag can be true, and an index outside 0 to 3 leaves all four false,
                // so nothing is cast.
                var castBuff = index == 0;
                var castRoot = index == 1;
                var castHeal = index == 2;
                var castRaven = index == 3;

                if (castBuff)
                {
                    // The targets are gathered into a list before the loop, so the loop works on a
                    // fixed set.
                    var targets = Player.GetAllPlayers().Where(local.InBuffRange).ToList();
                    foreach (var target in targets)
                    {
                        Reg.SetParams(Mapper.SetParams(target, Mapper.PopIndexer), RuntimeSupport.HiddenStrings.MoveWriter(41358), false, Reg.LogoutIndexer);
                    }
                    // The cooldown starts even when no player was in range, unlike the heal
                    // branch.
                    MagicOverhaul.SpellCooldown?.Invoke(index);
                }
                if (castRoot)
                {
                    var cameraPosition = GameCamera.instance.transform.position;
                    Vector3 target;
                    // If the ray misses, the aim point is set 1000 units along the look direction,
                    // so the projectile still gets a direction.
                    if (Physics.Raycast(cameraPosition, local.player.GetLookDir(), out var hitInfo, float.PositiveInfinity, Script_Layermask2) && hitInfo.collider)
                        target = hitInfo.point;
                    else
                        target = GameCamera.instance.transform.position + local.player.GetLookDir() * 1000f;

                    // The projectile spawns 1 unit in front of the player and 1.5 units above the
                    // player's position.
                    var projectileObject = UnityEngine.Object.Instantiate(Druid2Projectile, local.player.transform.position + local.player.transform.forward * 1f + Vector3.up * 1.5f, Quaternion.identity);
                    var projectile = projectileObject.GetComponent<Projectile>();
                    // The base damage is looked up by the class name and this ability's index,
                    // then scaled by SlotValue for the same slot.
                    float damage = MagicOverhaul.mainData[MagicOverhaul.Class.Druid.ToString()].values[index];
                    projectile.m_damage.m_damage = MagicOverhaul.SlotValue(damage, index);
                    projectile.m_statusEffect = RuntimeSupport.HiddenStrings.MoveWriter(41336);
                    // Normalizing before scaling keeps the speed at 16 whatever the distance; a
                    // target 8 or 800 units away gives the same speed.
                    var dir = (target - projectileObject.transform.position).normalized * 16f;
                    projectile.m_skill = Skills.SkillType.Unarmed;
                    projectile.Setup(local.player, dir, -1f, null, null);
                    MagicOverhaul.SpellCooldown?.Invoke(index);
                }
                if (castHeal)
                {
                    // Each spawned projectile is paired with its target player and its start
                    // position, which HealProjectiles uses to move it.
                    var projectiles = new Dictionary<GameObject, System.Collections.Generic.KeyValuePair<Player, Vector3>>();
                    var targets = Player.GetAllPlayers().Where(local.InHealRange).ToList();
                    foreach (var target in targets)
                    {
                        var projectile = UnityEngine.Object.Instantiate(Druid3Projectile, local.player.transform.position + Vector3.up, Quaternion.identity);
                        var pair = new System.Collections.Generic.KeyValuePair<Player, Vector3>(target, projectile.transform.position);
                        projectiles.Add(projectile, pair);
                    }
                    // The cooldown and the coroutines start only if at least one target was in
                    // range.
                    if (projectiles.Count > 0)
                    {
                        MagicOverhaul.SpellCooldown?.Invoke(index);
                        StartCoroutine(HealProjectiles(projectiles));
                        StartCoroutine(RavenFlight(index));
                    }
                }
                if (castRaven)
                {
                    if (!UltimateMode)
                    {
                        MagicOverhaul.SpellToggle?.Invoke(index, true);
                        StartCoroutine(RavenFlight(index));
                    }
                    else
                    {
                        // A second press only clears the flag; nothing here stops the coroutine
                        // directly.
                        UltimateMode = false;
                    }
                }
            }

            public void Awake()
            {
                Druid2Projectile = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41456));
                Druid2Effect = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41492));
                Druid4Explosion = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41520));
                Druid4Raven = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41554));
                Druid3Projectile = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41580));
                Druid3Impact = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41616));
                Druid1Buff = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41432));

                // The subscription comes after the asset loads, so Use never runs with unloaded
                // prefabs.
                MagicOverhaul.SpellUse += Use;
            }
        }
        #endregion
    }
}
