/*
 * Berserker class behaviour for the local player. Harmony hooks scale stamina costs and, while
 * UltimateMode is on, set the attack animation speed from slot 3 of the Berserker entry in
 * mainData. The Character Awake postfix registers a "berserker" RPC on each character's network
 * view. WARRIOR.Use relies on that RPC, so a target can only be pulled after its Awake has
 * registered the handler. WARRIOR.Awake loads the effect prefabs and subscribes Use to SpellUse,
 * which then routes slot 0 to a tornado projectile, slot 1 to a pull of the aimed character and
 * slot 3 to the ultimate toggle.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        private abstract partial class CharacterAnimEvent_Awake_Patch
        {
            /// <summary>
            /// Sets animator speed only for the local player's own animation events, during an
            /// attack with a one- or two-handed weapon in the right hand, while the Berserker
            /// ultimate is active.
            /// </summary>
            static void Prefix(CharacterAnimEvent __instance)
            {
                if (ReadPublisher() != null) return;

                if (Player.m_localPlayer == null || Player.m_localPlayer != __instance.m_character) return;

                // The null-conditional chain makes x a nullable bool. The test against true
                // rejects both a missing animator (null) and an empty clip list (false) before
                // index 0 is read below.
                var x = __instance.m_animator?.GetCurrentAnimatorClipInfo(0)?.Any();
                if (x != true) return;

                if (__instance.m_animator.GetCurrentAnimatorClipInfo(0)[0].clip == null) return;

                var player = Player.m_localPlayer;
                if (!__instance.m_character.InAttack()) return;
                if (player.GetRightItem() == null) return;

                // Only one-handed and two-handed weapons pass this check; any other right-hand
                // item type leaves the speed unchanged.
                if (player.GetRightItem().m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon)
                {
                    if (player.m_rightItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeapon) return;
                }

                if (!MagicOverhaul.WARRIOR.UltimateMode) return;

                if (ExcludePublisher())
                {
                    // Slot 3 feeds the speed through SlotValue. For example, if SlotValue gives
                    // 1.5, the attack plays at one and a half times normal speed.
                    var c = MagicOverhaul.mainData[MagicOverhaul.Class.Berserker.ToString()].values[3];
                    __instance.m_animator.speed = MagicOverhaul.SlotValue(c, 3);
                }
            }

            internal static bool ExcludePublisher()
            {
                return MovePublisher == null;
            }

            internal static CharacterAnimEvent_Awake_Patch ReadPublisher()
            {
                return MovePublisher;
            }
        }

        [HarmonyPatch(typeof(Player), "UseStamina")]
        internal class AddStamina_Patch
        {
            /// <summary>
            /// Scales the stamina cost v by reference before UseStamina runs, but only while the
            /// Berserker class is selected; the ultimate does not need to be on. Example: v = 10
            /// with values[2] = 0.5 charges 5.
            /// </summary>
            static void Prefix(ref float v)
            {
                if (ComputePublisher == null)
                {
                    var x = MagicOverhaul.CurrentClass == MagicOverhaul.Class.Berserker;
                    if (TestPublisher())
                    {
                        if (x)
                        {
                            if (RatePublisher() == null) v = v * MagicOverhaul.mainData[MagicOverhaul.Class.Berserker.ToString()].values[2];
                        }
                    }
                }
            }

            internal static bool TestPublisher()
            {
                return ComputePublisher == null;
            }

            internal static AddStamina_Patch RatePublisher()
            {
                return ComputePublisher;
            }

            internal static AddStamina_Patch ComputePublisher;
        }

        [HarmonyPatch(typeof(Character), "Awake")]
        internal abstract class TestSkill2SZNV
        {
            static void Postfix(Character __instance)
            {
                if (PublishPublisher == null)
                {
                    // The handler is registered on every character, not just players, so any
                    // targeted creature can receive the pull sent from WARRIOR.Use.
                    __instance.m_nview.Register("berserker", new Action<long, ZPackage>(MoveToPosition));

                    void MoveToPosition(long sender, ZPackage pkg)
                    {
                        // Only the instance that owns the ZDO applies the move. Writing the ZDO
                        // position lets the other peers pick it up, while the transform update
                        // makes the move show at once on the owner.
                        if (!__instance.m_nview.IsOwner()) return;

                        var pos = pkg.ReadVector3();

                        __instance.m_nview.m_zdo.SetPosition(pos);
                        __instance.transform.position = pos;
                    }
                }
            }

            internal static bool RunPublisher()
            {
                return PublishPublisher == null;
            }

            internal static TestSkill2SZNV FindPublisher()
            {
                return PublishPublisher;
            }

            internal static TestSkill2SZNV PublishPublisher;
        }

        internal partial class WARRIOR : MonoBehaviour, IClass
        {
            public static bool UltimateMode;
            public static GameObject UltimateEffectPlayer, UltimateEffect;

            public static GameObject Tornado;
            public static GameObject Explosion;
            public static GameObject WarriorTeleport;

            /// <summary>
            /// Masks the world, pieces, items and character layers so the aim rays can stop on
            /// terrain, buildings or creatures.
            /// </summary>
            private readonly static int Script_Layermask = LayerMask.GetMask("item", "Default_small", "piece", "piece_nonsolid", "Default", "static_solid", "character", "character_net", "character_ghost", "hitbox", "character_noenv", "vehicle");
            public static int Script_Layermask2 = Script_Layermask;

            /// <summary>
            /// Dispatches by slot index. Slot 2 has no branch here, and every branch does nothing
            /// unless the Berserker class is selected.
            /// </summary>
            public void Use(int index)
            {
                if (InitPublisher == null)
                {
                    if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Berserker) return;

                    var player = Player.m_localPlayer;
                    if (!player) return;

                    if (index == 0)
                    {
                        Vector3 aimPos;
                        // With no hit, the aim point falls back to 1000 units along the look
                        // direction, so the projectile still flies where the camera points.
                        if (Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hitInfo, Mathf.Infinity, Script_Layermask) && hitInfo.collider)
                            aimPos = hitInfo.point;
                        else
                            aimPos = GameCamera.instance.transform.position + player.GetLookDir() * 1000f;

                        // Spawns 1.2 units in front of the player and 1.5 units up, with a random
                        // yaw so each cast looks different.
                        var tornado = UnityEngine.Object.Instantiate(Tornado, player.transform.position + player.transform.forward * 1.2f + Vector3.up * 1.5f, Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0));
                        var prefab = tornado.GetComponent<Projectile>();

                        // Damage comes from the slot's own entry in mainData (slot 0), passed
                        // through SlotValue.
                        var damage = MagicOverhaul.mainData[MagicOverhaul.Class.Berserker.ToString()].values[index];
                        prefab.m_damage.m_damage = MagicOverhaul.SlotValue(damage, index);

                        prefab.m_skill = Skills.SkillType.Swords;

                        // Normalising and multiplying by 12 gives a speed of 12 units per second
                        // toward the aim point, whatever the distance.
                        prefab.Setup(player, (aimPos - tornado.transform.position).normalized * 12, 10f, null, null);

                        MagicOverhaul.SpellCooldown?.Invoke(index);
                    }

                    if (index == 1)
                    {
                        // The player's collider is turned off for the cast so the ray does not
                        // stop on the caster, then turned back on at once.
                        Player.m_localPlayer.GetComponent<Collider>().enabled = false;
                        var hit = Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(), out var hitInfo, 80f, Script_Layermask2);
                        Player.m_localPlayer.GetComponent<Collider>().enabled = true;

                        if (hit && hitInfo.collider && hitInfo.collider.GetComponentInParent<Character>() && hitInfo.collider.GetComponentInParent<Character>() != player && !player.IsDead())
                        {
                            // The ray reaches 80 units, but the usable range is values[1]. For
                            // example, with values[1] = 30, a target hit 40 units away shows the
                            // out-of-range message and no cooldown starts.
                            if (Vector3.Distance(hitInfo.point, player.transform.position) > MagicOverhaul.mainData[MagicOverhaul.Class.Berserker.ToString()].values[index])
                            {
                                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "$msg_berserker_outofrange");
                                return;
                            }

                            var target = hitInfo.collider.GetComponentInParent<Character>();
                            var nview = target.GetComponentInParent<ZNetView>();

                            var goDir = GameCamera.instance.transform.forward;

                            // Flattening the camera direction keeps the landing point level. The
                            // pulled target ends up 1.5 units ahead of the player horizontally and
                            // 1 unit up.
                            goDir.y = 0;

                            var pos = player.transform.position + Vector3.up + goDir * 1.5f;

                            UnityEngine.Object.Instantiate(WarriorTeleport, pos, Quaternion.identity);
                            UnityEngine.Object.Instantiate(WarriorTeleport, target.transform.position + Vector3.up, Quaternion.identity);

                            var pkg = new ZPackage();
                            pkg.Write(pos);
                            // The RPC goes through the target's own view, so whichever peer owns
                            // the target moves it.
                            nview.InvokeRPC("berserker", new object[] { pkg });

                            MagicOverhaul.SpellCooldown?.Invoke(index);
                        }
                        else
                        {
                            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "$msg_berserker_notarget");
                        }
                    }

                    // The first use turns the ultimate on, starts Frenzy and returns; a use while
                    // UltimateMode is true just clears the flag.
                    if (index == 3)
                    {
                        if (!UltimateMode)
                        {
                            MagicOverhaul.SpellToggle?.Invoke(index, true);
                            StartCoroutine(Frenzy(index));
                            return;
                        }

                        UltimateMode = false;
                    }
                }
            }

            public void Awake()
            {
                if (RemovePublisher() == null) UltimateEffect = MagicOverhaul.asset.LoadAsset<GameObject>("BERSERK_HIT_GET_EFFECT");
                if (RemovePublisher() == null) Tornado = MagicOverhaul.asset.LoadAsset<GameObject>("vfx_IceShardExplosion_Hit");
                if (RemovePublisher() == null) Explosion = MagicOverhaul.asset.LoadAsset<GameObject>("fx_Demister_portal_teleport");
                if (StopPublisher()) WarriorTeleport = MagicOverhaul.asset.LoadAsset<GameObject>("vfx_Stone_Door_Close");
                // Subscribing Use here is what connects spell input to this class. Each call of
                // Awake adds another subscription.
                if (RemovePublisher() == null) MagicOverhaul.SpellUse = MagicOverhaul.SpellUse + Use;
            }

            internal static bool StopPublisher()
            {
                return InitPublisher == null;
            }

            internal static WARRIOR RemovePublisher()
            {
                return InitPublisher;
            }

            internal static WARRIOR InitPublisher;
        }
    }
}
