/*
 * Runs the Ninja class's four spells, chosen by slot index, for the local player. Awake loads the
 * effect prefabs and icon and subscribes Use to SpellUse, so Use only runs after Awake. Each spell
 * reads its number from mainData under the Ninja key at its slot and, on success, reports through
 * SpellCooldown, or SpellToggle for slot 3. The static InterruptClass field holds a NINJA
 * reference that FillClass and AssetClass read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class NINJA : MonoBehaviour, IClass
        {
            public void Use(int index)
            {
                // Every slot is ignored unless Ninja is the active class, so the handler can stay
                // subscribed while another class is active.
                if (CurrentClass != Class.Ninja) return;
                Player player = Player.m_localPlayer;
                if (!player) return;
                if (index == 0)
                {
                    // The first prefab is parented to the player so it follows them, and it is
                    // destroyed after four seconds.
                    var castSound = Base.Prefabs[RuntimeSupport.HiddenStrings.MoveWriter(40776)];
                    var castPosition = player.transform.position;
                    var castInstance = UnityEngine.Object.Instantiate(castSound, castPosition, Quaternion.identity, player.transform);
                    var destruction = castInstance.AddComponent<TimedDestruction>();
                    destruction.Trigger(4f);

                    var secondSound = Base.Prefabs[RuntimeSupport.HiddenStrings.MoveWriter(40828)];
                    UnityEngine.Object.Instantiate(secondSound, player.transform.position, Quaternion.identity, player.transform);
                    var spellValue = mainData[Class.Ninja.ToString()].values[index];
                    // The heal scales with the player's skill. For example, a skill of 50 and a
                    // slot value of 40 heal 50 * 40 / 100 = 20.
                    var healAmount = Base.Get_skill(player) * SlotValue(spellValue, index) / 100f;
                    player.Heal(healAmount, true);
                    SpellCooldown?.Invoke(index);
                }

                else if (index == 1)
                {
                    // The player's collider is disabled only for the raycast so the ray cannot
                    // stop on the player's own body. It is re-enabled right after.
                    Player.m_localPlayer.GetComponent<Collider>().enabled = false;
                    bool hitSomething = Physics.Raycast(Camera.main.transform.position, player.GetLookDir(), out var hit, 60f, Script_Layermask);
                    Player.m_localPlayer.GetComponent<Collider>().enabled = true;
                    // A valid target is a non-boss Character other than the player, found within
                    // 60 units.
                    if (hitSomething && hit.collider && hit.collider.GetComponentInParent<Character>() && hit.collider.GetComponentInParent<Character>() != player && !hit.collider.GetComponentInParent<Character>().IsBoss())
                    {
                        // The slot value is compared directly as the maximum distance, without
                        // going through SlotValue.
                        if (Vector3.Distance(hit.transform.position, player.transform.position) > mainData[Class.Ninja.ToString()].values[index])
                        {
                            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, RuntimeSupport.HiddenStrings.MoveWriter(38764));
                            return;
                        }

                        var targetPosition = hit.transform.position;
                        // The player's height is replaced with the target's, so the offset stays
                        // horizontal. With the player at (0,0,0) and the target at (4,2,3), the
                        // offset is (4,0,3) and the destination is (4,2,3) + (0.8,0,0.6) * 3 =
                        // (6.4,2,4.8).
                        var awayFromPlayer = targetPosition - new Vector3(player.transform.position.x, targetPosition.y, player.transform.position.z);
                        var destination = targetPosition + awayFromPlayer.normalized * 3f;
                        var groundHeight = ZoneSystem.instance.GetGroundHeight(destination);
                        var solidHeight = ZoneSystem.instance.GetSolidHeight(destination);
                        var groundDistance = Mathf.Abs(destination.y - groundHeight);
                        var solidDistance = Mathf.Abs(destination.y - solidHeight);
                        // The destination snaps to whichever surface lies closer to its current
                        // height. With y = 2, ground 1 and solid 1.5, the solid height is used. On
                        // a tie, the ground height wins.
                        if (groundDistance > solidDistance)
                        {
                            destination.y = solidHeight;
                        }
                        else
                        {
                            destination.y = groundHeight;
                        }
                        UnityEngine.Object.Instantiate(NinjutsuEffect3, player.transform.position + Vector3.up, Quaternion.identity);
                        UnityEngine.Object.Instantiate(NinjutsuEffect3, destination + Vector3.up, Quaternion.identity);
                        player.transform.position = destination;
                        // The player is turned to face the target horizontally. m_lookYaw and
                        // m_lookPitch are set too, so the camera matches the new rotation.
                        var faceDirection = (targetPosition - destination).normalized;
                        faceDirection.y = 0;
                        player.transform.rotation = Quaternion.LookRotation(faceDirection);
                        player.m_lookYaw = Quaternion.LookRotation(faceDirection);
                        player.m_lookPitch = 0;
                        SpellCooldown?.Invoke(index);
                    }
                    else
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, RuntimeSupport.HiddenStrings.MoveWriter(39154));
                    }
                }
                
                else if (index == 2)
                {
                    UnityEngine.Object.Instantiate(NinjutsuEffect4, player.transform.position, Quaternion.identity);

                    var range = 17f;
                    // Every character within 17 units of the local player that is not in the
                    // Players faction receives the status effect, with its fire damage set from
                    // the slot value.
                    foreach (var character in Character.GetAllCharacters())
                    {
                        if (Vector3.Distance(character.transform.position, Player.m_localPlayer.transform.position) <= range && character.m_faction != Character.Faction.Players)
                        {
                            var statusEffect = character.GetSEMan().AddStatusEffect(RuntimeSupport.HiddenStrings.MoveWriter(40730), true);
                            var burnValue = mainData[Class.Ninja.ToString()].values[index];
                            ((SE_Burning) statusEffect).m_damage.m_fire = SlotValue(burnValue, index);
                        }
                    }
                    SpellCooldown?.Invoke(index);
                }
                
                else if (index == 3)
                {
                    // The dive starts only when no dive is running and the player stands on ground
                    // within 1.1 units of the solid height.
                    if (!IsDiving && Player.m_localPlayer.IsOnGround() && Player.m_localPlayer.transform.position.y - ZoneSystem.instance.GetSolidHeight(Player.m_localPlayer.transform.position) <= 1.1f)
                    {
                        SpellToggle?.Invoke(index, true);
                        StartCoroutine(NinjutsuDive());
                    }
                    else
                    {
                        // When those conditions fail, only NinjutsuHide is cleared. No toggle or
                        // cooldown is sent.
                        NinjutsuHide = false;
                    }
                }
            }

            /// <summary>
            /// Loads the five effect prefabs and the icon, then adds Use to SpellUse. Each call
            /// adds one more subscription.
            /// </summary>
            public void Awake()
            {
                NinjutsuEffect1 = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(40864));
                NinjutsuEffect2 = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(40920));
                NinjutsuEffect3 = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(40986));
                NinjutsuEffect4 = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41030));
                NinjutsuEffect5 = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(41088));
                icon = asset.LoadAsset<Sprite>(RuntimeSupport.HiddenStrings.MoveWriter(41130));
                SpellUse += Use;
            }

            /// <summary>
            /// Returns true only while InterruptClass is still unset.
            /// </summary>
            internal static bool FillClass() => InterruptClass == null;

            internal static NINJA AssetClass() => InterruptClass;

            internal static NINJA InterruptClass;
        }
    }
}
