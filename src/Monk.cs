/*
 * Gives the Monk class its combat behaviour in three parts. TestMonkFist.Prefix runs on a
 * Character struck by the local Monk. It adds an unarmed bonus taken from the item in inventory
 * slot (0,0), and while UltimateMode is on it spawns an explosion that damages nearby non-player
 * characters. CharacterAnimEvent_Awake_PatchMonk runs before each CharacterAnimEvent.FixedUpdate
 * and passes 2.4f to Exception.SetParams on the animator of the local unarmed Monk. The MONK
 * component loads its prefabs in Awake and hooks Use into SpellUse; Use dispatches skill indices
 * 0, 1 and 3. The static UltimateMode flag is shared: Use and the LightningFists coroutine write
 * it, and the damage prefix reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        private abstract partial class TestMonkFist
        {
            private static void Prefix(Character __instance, ref HitData hit)
            {
                // Hits from anyone but the local player, including hits with no attacker, leave
                // the hit untouched.
                if (hit.GetAttacker() != Player.m_localPlayer)
                {
                    return;
                }

                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Monk)
                {
                    return;
                }

                Player val = Player.m_localPlayer;
                if (val.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Unarmed)
                {
                    // The bonus is read from whatever item sits at inventory grid position (0,0),
                    // not from the equipped weapon.
                    ItemDrop.ItemData itemData = val.m_inventory.GetItemAt(0, 0);
                    if (itemData != null)
                    {
                        HitData.DamageTypes damage = itemData.GetDamage();
                        // The PublisherParams.SetParams result for that item's damage is scaled by
                        // the Monk entry's values[2]. For example, a result of 20 with values[2]
                        // of 0.5 gives num 10.
                        float num = PublisherParams.SetParams(ref damage, PublisherParams.AddIndexer) *
                                    MagicOverhaul.mainData[MagicOverhaul.Class.Monk.ToString()].values[2];
                        // A zero or negative product adds nothing, so the hit can only grow here.
                        if (num > 0f)
                        {
                            hit.m_damage.m_damage += num;
                        }
                    }
                }

                // The ultimate check sits outside the unarmed branch, so the explosion follows any
                // local-player hit while UltimateMode is on.
                if (!MONK.UltimateMode)
                {
                    return;
                }

                UnityEngine.Object.Instantiate(MONK.Monk4Explosion, __instance.transform.position, Quaternion.identity);
                // A fresh HitData carries only the damage amount computed by Creator.SetParams
                // from the original hit. None of the original hit's other fields are copied into
                // it.
                HitData hitData = new HitData();
                hitData.m_damage.m_damage += Creator.SetParams(hit, Creator.CalculateIndexer);
                List<Character> list = new List<Character>();
                // Fills list with the characters Method.SetParams finds for a 5f radius around the
                // struck character.
                Method.SetParams(__instance.transform.position, 5f, list, Method.SetupProperty);
                foreach (Character item in list)
                {
                    // Players and the struck character are skipped. The struck character already
                    // takes the original hit, so it is not damaged a second time.
                    bool skip = (item as Player) != null || item == __instance;
                    if (!skip)
                    {
                        item.Damage(hitData);
                    }
                }
            }

            /// <summary>
            /// OrderClass is true while PostClass is still null, and CalculateClass hands back the
            /// same field.
            /// </summary>
            internal static bool OrderClass()
            {
                return PostClass == null;
            }

            internal static TestMonkFist CalculateClass()
            {
                return PostClass;
            }

            internal static TestMonkFist PostClass;
        }

        [HarmonyPatch(typeof(CharacterAnimEvent), "FixedUpdate")]
        private abstract class CharacterAnimEvent_Awake_PatchMonk
        {
            private static CharacterAnimEvent_Awake_PatchMonk CompareClass;
            /// <summary>
            /// Runs every physics step, so each guard below returns early as cheaply as possible.
            /// </summary>
            private static void Prefix(CharacterAnimEvent __instance)
            {
                if (Player.m_localPlayer == null)
                {
                    return;
                }

                if (Player.m_localPlayer != __instance.m_character)
                {
                    return;
                }

                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Monk)
                {
                    return;
                }

                UnityEngine.Animator animator = __instance.m_animator;
                // Casting to object compares the raw reference, bypassing Unity's overloaded ==
                // that also reports destroyed objects as null.
                if ((object)animator == null)
                {
                    return;
                }

                AnimatorClipInfo[] array = Test.SetParams(animator, 0, Test.CallProperty);
                // An animator with no clip info on layer 0 is left alone.
                if (array == null || !array.Any())
                {
                    return;
                }

                // Both clip queries take layer 0, and the first entry must carry a clip.
                if (Test.SetParams(__instance.m_animator, 0, Test.ConcatProperty)[0].clip == null)
                {
                    return;
                }

                Player val = Player.m_localPlayer;
                // Continues only when Struct.SetParams with IncludeProperty returns true for the
                // character.
                if (!Struct.SetParams(__instance.m_character, Struct.IncludeProperty))
                {
                    return;
                }

                if (val.GetCurrentWeapon().m_shared.m_skillType != Skills.SkillType.Unarmed)
                {
                    return;
                }

                // Reached only for the local unarmed Monk whose layer-0 clip is present.
                Exception.SetParams(__instance.m_animator, 2.4f, Exception.VerifyProperty);
            }

            internal static bool CallClass()
            {
                return CompareClass == null;
            }

            internal static CharacterAnimEvent_Awake_PatchMonk ConcatClass()
            {
                return CompareClass;
            }
        }
        
        internal partial class MONK : MonoBehaviour, IClass
        {
            /// <summary>
            /// Set by Use and LightningFists and read by TestMonkFist.Prefix to decide whether hits
            /// explode.
            /// </summary>
            public static bool UltimateMode;
            /// <summary>
            /// While true, skill index 1 returns before casting anything.
            /// </summary>
            private static bool IsSecondSkill;
            public static GameObject Monk2Effect;
            public static GameObject Monk2Explosion;
            public static GameObject Monk1Shield;
            public static GameObject Monk4Fists;
            public static GameObject Monk4Explosion;
            public static bool IsArmorBuff;
            public static GameObject MonkWeapon;
            /// <summary>
            /// Built once in the static constructor and used as the layer filter for the index 1
            /// cast.
            /// </summary>
            public static int Script_Layermask2;
            /// <summary>
            /// IncludeClass is true while ResetClass is null, and InstantiateClass returns it.
            /// </summary>
            internal static MONK ResetClass;

            /// <summary>
            /// Runs for as long as the ultimate lasts. It flags the mode on, attaches a fist prefab
            /// to each hand, waits frame by frame, then removes both and reports the spell off.
            /// </summary>
            private IEnumerator LightningFists(int index)
            {
                // Set before the fists appear, so hits landed from this frame on already trigger
                // explosions.
                UltimateMode = true;
                GameObject leftFists = UnityEngine.Object.Instantiate(MONK.Monk4Fists,
                    Player.m_localPlayer.GetComponent<VisEquipment>().m_leftHand);
                // The Bridge, Config and Map calls are applied only to the left-hand copy; the
                // right-hand copy gets no such call.
                Bridge.SetParams(
                    global::Config.SetParams(
                        Map.SetParams(leftFists.transform, RuntimeSupport.HiddenStrings.MoveWriter(40716),
                            Map.LogoutProperty), global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                GameObject rightFists = UnityEngine.Object.Instantiate(MONK.Monk4Fists,
                    Player.m_localPlayer.GetComponent<VisEquipment>().m_rightHand);

                // The ultimate ends when the mode is toggled off, the local player goes away, the
                // Struct check becomes true, or the GetEnergy value drops to 3 or below.
                while (UltimateMode && Player.m_localPlayer != null &&
                       !Struct.SetParams(Player.m_localPlayer, Struct.ComputeIndexer) &&
                       MagicOverhaul.UIHandler.GetEnergy() > 3f)
                {
                    // Yielding null re-checks the loop condition once per frame.
                    yield return null;
                }

                // Unity's == treats an already destroyed fist as null, so only live objects are
                // passed on.
                if (leftFists != null)
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), leftFists, Repository.SortProperty);
                }

                if (rightFists != null)
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), rightFists, Repository.SortProperty);
                }

                // Cleared again because the loop can also end through the player, the Struct check
                // or low energy, not only through the flag.
                UltimateMode = false;
                // Mirrors the true sent by Use when the ultimate started; ?. skips the call when
                // nothing is subscribed.
                MagicOverhaul.SpellToggle?.Invoke(index, false);
            }

            public void Use(int index)
            {
                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Monk)
                {
                    return;
                }

                Player player = Player.m_localPlayer;
                if (player == null)
                {
                    return;
                }

                // The checks for indices 0, 1 and 3 are separate ifs; any other index does
                // nothing.
                if (index == 0)
                {
                    Broadcaster.SetParams(this, Shield(index), Broadcaster.PublishProperty);
                }

                if (index == 1)
                {
                    if (IsSecondSkill)
                    {
                        return;
                    }

                    // The player's collider gets Bridge.SetParams with false before the
                    // Watcher.SetParams cast and with true right after, so the change lasts only
                    // for the cast.
                    Bridge.SetParams(Player.m_localPlayer.GetComponent<Collider>(), false, Bridge.CreateProperty);
                    RaycastHit raycastHit = default(RaycastHit);
                    // The cast reaches up to 80f against Script_Layermask2, starting from the
                    // Strategy.SetParams object's position.
                    bool hasHit = Watcher.SetParams(
                        Strategy.SetParams(Strategy.QueryProperty).transform.position,
                        Client.SetParams(player, Client.GetProperty), ref raycastHit, 80f,
                        MONK.Script_Layermask2,
                        Watcher.SearchProperty);
                    Bridge.SetParams(Player.m_localPlayer.GetComponent<Collider>(), true, Bridge.CreateProperty);

                    // A target is valid only when something was hit, it belongs to a Character
                    // other than the caster, and Struct.SetParams with CloneProperty is false for
                    // the player.
                    bool validTarget = hasHit &&
                                 Stub.SetParams(ref raycastHit, Stub.ReflectProperty) != null &&
                                 Stub.SetParams(ref raycastHit, Stub.ReflectProperty).GetComponentInParent<Character>() != null &&
                                 Stub.SetParams(ref raycastHit, Stub.ReflectProperty).GetComponentInParent<Character>() != player &&
                                 !Struct.SetParams(player, Struct.CloneProperty);
                    if (!validTarget)
                    {
                        Order.SetParams(Order.FlushProperty).ShowMessage(MessageHud.MessageType.Center,
                            Constant.CommonString["Monk3Speed"], 0, null);
                    }
                    else if (Ref.SetParams(Utils.SetParams(ref raycastHit, Utils.DestroyProperty),
                                 player.transform.position, Ref.RegisterProperty) > 60f)
                    {
                        // Reached when Ref.SetParams on the hit and the player position returns
                        // more than 60f. Because the cast reaches 80f, a target found at 70 is hit
                        // but still refused here.
                        Order.SetParams(Order.FlushProperty).ShowMessage(MessageHud.MessageType.Center,
                            Constant.CommonString["Monk2Alert"], 0, null);
                    }
                    else
                    {
                        // LeapStrike receives the player's position at the moment of casting along
                        // with the target Character.
                        Character component = Stub.SetParams(ref raycastHit, Stub.ReflectProperty).GetComponentInParent<Character>();
                        Broadcaster.SetParams(this,
                            LeapStrike(index, player.transform.position, component),
                            Broadcaster.PublishProperty);
                    }
                }

                if (index == 3)
                {
                    // Using the ultimate again while it runs only clears the flag. The running
                    // coroutine sees this on its next frame, removes the fists and sends the false
                    // toggle.
                    if (UltimateMode)
                    {
                        UltimateMode = false;
                        return;
                    }

                    // Listeners hear the toggle before LightningFists starts.
                    MagicOverhaul.SpellToggle?.Invoke(index, true);
                    Broadcaster.SetParams(this, LightningFists(index), Broadcaster.PublishProperty);
                }
            }

            /// <summary>
            /// Loads the prefabs into static fields from MagicOverhaul.asset and subscribes Use to
            /// SpellUse; each Awake adds another subscription.
            /// </summary>
            private void Awake()
            {
                Monk2Effect = MagicOverhaul.asset.LoadAsset<GameObject>("Monk2Effect");
                Monk2Explosion = MagicOverhaul.asset.LoadAsset<GameObject>("MonkEnergyExplosion");
                Monk1Shield = MagicOverhaul.asset.LoadAsset<GameObject>("MonkShield");
                Monk4Fists = MagicOverhaul.asset.LoadAsset<GameObject>("Fists_Lightning");
                Monk4Explosion = MagicOverhaul.asset.LoadAsset<GameObject>("MonkLightningFistExplosion");
                MonkWeapon = MagicOverhaul.asset.LoadAsset<GameObject>("MonkWeapon");
                MagicOverhaul.SpellUse += Use;
            }

            static MONK()
            {
                // A mask covering seven named layers, passed to the index 1 cast.
                Script_Layermask2 = LayerMask.GetMask(new string[7]
                {
                    RuntimeSupport.HiddenStrings.MoveWriter(39398),
                    RuntimeSupport.HiddenStrings.MoveWriter(39420),
                    RuntimeSupport.HiddenStrings.MoveWriter(39454),
                    RuntimeSupport.HiddenStrings.MoveWriter(39484),
                    RuntimeSupport.HiddenStrings.MoveWriter(39046),
                    RuntimeSupport.HiddenStrings.MoveWriter(39060),
                    RuntimeSupport.HiddenStrings.MoveWriter(39010)
                });
            }

            internal static bool IncludeClass()
            {
                return ResetClass == null;
            }

            internal static MONK InstantiateClass()
            {
                return ResetClass;
            }
        }
    }
}
