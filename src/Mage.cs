/*
 * Casts the Mage class's four spells and runs the objects they spawn. MAGE.Use picks a spell from
 * its index: a pair of linked portals, a frost bolt, a push area or a water-walk toggle. Each
 * portal is a PortalMechanics object that stores its exit point in its ZDO under "teleportTo" and
 * moves the local player there on interaction. The push area carries Mage3AoeMechanics, which
 * nudges nearby characters every physics step. The static prefab fields must be assigned before
 * Use runs, and the cooldown, duration and toggle callbacks fire only when they are set.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class Mage3AoeMechanics : MonoBehaviour
        {
            /// <summary>
            /// Every physics step, finds characters within 25 units and moves each non-player one
            /// that this client owns 0.15 units directly away from the object. A character 5 units
            /// east of the centre ends the step 5.15 units east. The push speed therefore follows
            /// the fixed timestep rate.
            /// </summary>
            private void FixedUpdate()
            {
                var position = transform.position;
                // A new list is built each step and filled by GetCharactersInRange.
                var characters = new List<Character>();
                Character.GetCharactersInRange(position, 25f, characters);
                foreach (var character in characters)
                {
                    var push = false;
                    // Players, the caster included, are never pushed, and destroyed characters
                    // fail the bool check.
                    if ((character as Player) == null
                            && (bool)character)
                    {
                        var znetView = character.GetComponent<ZNetView>();
                        // Only the owner of a character's ZNetView moves it, so other clients
                        // leave that character alone.
                        push = (bool)znetView
                                && znetView.IsValid()
                                && znetView.IsOwner();
                    }
                    if (push)
                    {
                        // A character standing exactly at the centre gets a zero vector, and Unity
                        // normalizes that to zero, so it does not move.
                        var launchDirection = character.transform.position - position;
                        character.transform.position = character.transform.position + launchDirection.normalized * 0.15f;
                    }
                }
            }
        }

        /// <summary>
        /// Portal that always faces the camera and, on use, moves the local player to a point
        /// stored in its networked ZDO.
        /// </summary>
        internal class PortalMechanics : MonoBehaviour, Interactable, Hoverable
        {
            private ZNetView znet;

            private void Awake()
            {
                // Cached here because SetDestination and Interact read and write the ZDO through
                // it.
                znet = GetComponent<ZNetView>();
                Instantiate(MAGE.PortalStart,
                        this.transform.position,
                        Quaternion.identity);
            }

            private void FixedUpdate()
            {
                // Keeps only the turn about the vertical axis, so the portal stays upright while
                // it turns toward the camera's direction.
                var lookRotation = Quaternion.LookRotation(Camera.main.transform.forward);
                lookRotation.x = 0.0f;
                lookRotation.z = 0.0f;
                gameObject.transform.rotation = lookRotation;
            }

            public void SetDestination(Vector3 destination)
            {
                // Stored in the ZDO so the destination lives on the networked object rather than
                // in this component.
                znet.m_zdo.Set("teleportTo", destination);
            }

            public bool Interact(Humanoid user, bool hold)
            {
                Instantiate(MAGE.PortalUse,
                        Player.m_localPlayer.transform.position,
                        Quaternion.identity);
                // With no destination stored, the fallback is the player's own position, so the
                // teleport leaves the player in place.
                var tpDest = znet.m_zdo.GetVec3("teleportTo", Player.m_localPlayer.transform.position);
                // The air-tracking fields are cleared before and after the move, so the sudden
                // change in height is not kept as time or altitude spent in the air.
                Player.m_localPlayer.m_lastGroundTouch = 0.0f;
                Player.m_localPlayer.m_maxAirAltitude = 0.0f;
                Player.m_localPlayer.transform.position = tpDest;
                Player.m_localPlayer.m_lastGroundTouch = 0.0f;
                Player.m_localPlayer.m_maxAirAltitude = 0.0f;
                Instantiate(MAGE.PortalUse,
                        Player.m_localPlayer.transform.position,
                        Quaternion.identity);
                // The local player is moved whatever Humanoid is passed in as user.
                return false;
            }

            public bool UseItem(Humanoid user, ItemDrop.ItemData item)
            {
                return false;
            }

            public String GetHoverText()
            {
                return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] $mod_mageovh_mage_portal") + "";
            }

            public String GetHoverName()
            {
                return "";
            }
        }

        internal partial class MAGE : MonoBehaviour, IClass
        {
            /// <summary>
            /// Use starts WalkOnWater while this is false, and a second cast sets it false to
            /// cancel.
            /// </summary>
            public static bool WaterWalk = false;
            public static bool IsInWaterWalk = false;

            private static readonly int Script_Layermask;

            public static int Script_Layermask2;
            public static GameObject Portal;
            public static GameObject PortalStart;
            public static GameObject PortalUse;
            public static GameObject WaterWalkEffect;
            private static GameObject WaterWalkPlayer;
            public static GameObject Mage2Projectile;
            public static GameObject Mage2AOE;
            public static GameObject Mage3AOE;
            public static GameObject Mage3Effect;

            public void Use(int index)
            {
                // Does nothing unless the Mage class is active.
                if (MagicOverhaul.CurrentClass != Class.Mage)
                    return;

                var localPlayer = Player.m_localPlayer;
                if (!localPlayer)
                    return;

                // index selects the spell and also indexes the config values. Anything
                // other than 0 to 3 does nothing.
                bool castPortal = index == 0;
                bool castFrostBolt = index == 1;
                bool castPush = index == 2;
                bool castWaterWalk = index == 3;

                if (castPortal)
                {
                    // Portal range comes from the Mage config value at this spell's index.
                    var raycast = Physics.Raycast(Camera.main.transform.position,
                            localPlayer.GetLookDir(),
                            out var hitInfo,
                            mainData[Class.Mage.ToString()].values[index],
                            Script_Layermask);
                    // No portal opens if the ray hits nothing or the player is already
                    // teleporting, and in that case no cooldown starts.
                    if (!(raycast && (bool)hitInfo.collider && !localPlayer.IsTeleporting()))
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Can't open a portal there", 0, null);
                        return;
                    }

                    var hitInfoPoint = hitInfo.point;
                    // The near portal sits 3 units ahead along the camera's view and is raised to
                    // the ground if it would be below it.
                    var spawnPosition = localPlayer.transform.position + Camera.main.transform.forward * 3f;

                    var groundHeight = ZoneSystem.instance.GetGroundHeight(spawnPosition);
                    if (spawnPosition.y < groundHeight)
                        spawnPosition.y = groundHeight;

                    groundHeight = ZoneSystem.instance.GetGroundHeight(hitInfoPoint);
                    if (hitInfoPoint.y < groundHeight)
                        hitInfoPoint.y = groundHeight;

                    // The far portal's height is never below 30.
                    if (hitInfoPoint.y < 30f)
                        hitInfoPoint.y = 30f;

                    var startPortal = Instantiate(Portal, spawnPosition, Quaternion.identity);
                    var endPortal = Instantiate(Portal, hitInfoPoint, Quaternion.identity);

                    // flatForward keeps the camera's horizontal part without renormalizing.
                    // Looking 60 degrees down leaves a length of 0.5, so the exits are offset 1.5
                    // units instead of 3.
                    var flatForward = Camera.main.transform.forward;
                    flatForward.y = 0.0f;
                    // The near portal sends the player just past the far portal, and the far
                    // portal sends them just behind the near one, so nobody lands on a portal.
                    var startExit = hitInfoPoint + flatForward * 3f;
                    var endExit = spawnPosition - flatForward * 3f;

                    if (startExit.y < ZoneSystem.instance.GetGroundHeight(startExit))
                        startExit.y = ZoneSystem.instance.GetGroundHeight(startExit);

                    if (endExit.y < ZoneSystem.instance.GetGroundHeight(endExit))
                        endExit.y = ZoneSystem.instance.GetGroundHeight(endExit);

                    startPortal.GetComponent<PortalMechanics>().SetDestination(startExit);
                    endPortal.GetComponent<PortalMechanics>().SetDestination(endExit);

                    // The cooldown starts only once both portals exist and their destinations are
                    // set.
                    if (SpellCooldown != null)
                        SpellCooldown(index);

                    if (SpellDuration != null)
                        SpellDuration(index, true, 20);
                    return;
                }

                if (castFrostBolt)
                {
                    Vector3 target;
                    // The aim ray has no range limit, and a miss aims at a point 1000 units along
                    // the look direction.
                    if (Physics.Raycast(Camera.main.transform.position,
                            localPlayer.GetLookDir(),
                            out var hitInfo2,
                            float.PositiveInfinity,
                            Script_Layermask2)
                        && (bool)hitInfo2.collider)
                    {
                        target = hitInfo2.point;
                    }
                    else
                    {
                        target = Camera.main.transform.position + localPlayer.GetLookDir() * 1000f;
                    }

                    // The bolt spawns 1 unit in front of the player and 1.5 units up.
                    var shoot = Instantiate(Mage2Projectile,
                        localPlayer.transform.position + localPlayer.transform.forward * 1.0f + Vector3.up * 1.5f,
                        Quaternion.identity);
                    var component = shoot.GetComponent<Projectile>();

                    // Plain damage is zeroed, so the bolt deals only frost damage, scaled by
                    // SlotValue from the config value.
                    component.m_damage.m_damage = 0;

                    float dmg = mainData[Class.Mage.ToString()].values[index];
                    component.m_damage.m_frost = SlotValue(dmg, index);
                    component.m_statusEffect = "SE_MageSlow";

                    // The bolt flies at 12 units per second toward the target from its own spawn
                    // point.
                    var velocity = (target - shoot.transform.position).normalized * 12f;
                    component.m_skill = Skills.SkillType.Unarmed;
                    component.Setup(localPlayer, velocity, -1f, null, null);

                    if (SpellCooldown != null)
                        SpellCooldown(index);
                    return;
                }

                if (castPush)
                {
                    Instantiate(Mage3Effect,
                      localPlayer.transform.position,
                      Quaternion.identity);
                    // The area is lifted 0.1 units above the player's feet, and its
                    // Mage3AoeMechanics does the pushing.
                    Instantiate(Mage3AOE,
                        localPlayer.transform.position + Vector3.up * 0.1f,
                        Quaternion.identity);

                    if (SpellCooldown != null)
                        SpellCooldown(index);

                    if (SpellDuration != null)
                        SpellDuration(index, true, 30);
                    return;
                }

                // SpellToggle fires only when water walk starts. Cancelling only clears the flag
                // and calls no callback.
                if (castWaterWalk) {
                    if (WaterWalk == false) {
                        if (SpellToggle != null)
                            SpellToggle(index, true);

                        this.StartCoroutine(WalkOnWater(index));
                        return;
                    } else {  // cancel
                        WaterWalk = false;
                        return;
                    }
                }
            }
        }
    }
}
