/*
 * Adds Archer class behaviour to combat through Harmony patches and a mine component. Static
 * fields on ARCHER act as shared state: the ultimate and jump flags are read by the patches on
 * every call, and the prefab references are registered with ZNetScene so networked spawning can
 * find them by name hash. Those prefab fields must be assigned before ZNetScene.Awake runs,
 * because the registration reads each prefab's name. MineComponent watches for nearby non-player
 * characters, damages them, spawns the explosion prefab and then destroys itself over the network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        [HarmonyPatch(typeof(Attack), "UseAmmo")]
        private class USEAMMO
        {
            /// <summary>
            /// Runs after the game has already taken one round from the stack, so adding one back
            /// cancels that use.
            /// </summary>
            static void Postfix(Attack __instance)
            {
                // Only ammo that has a drop prefab can be refunded.
                bool dropping_item_exist =
                    __instance.m_ammoItem != null &&
                    __instance.m_ammoItem.m_dropPrefab != null;

                if (!dropping_item_exist)
                    return;

                // Range(0, 100) returns 0 to 99. Because the test is <=, a SlotValue result of 0
                // still refunds about 1% of the time, and a result of 99 or more always refunds.
                int chance = UnityEngine.Random.Range(0, 100);
                // Config values are looked up by the class name string, and slot 2 holds the
                // refund setting.
                float value = mainData[Class.Archer.ToString()].values[2];

                // For example, if SlotValue returns 30, rolls of 0 through 30 refund ammo, which
                // is 31 out of 100 outcomes.
                bool save_ammo =
                    CurrentClass == Class.Archer && chance <= SlotValue(value, 2);

                if (save_ammo)
                    __instance.m_ammoItem.m_stack++;
            }
        }

        [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
        private class PassiveArcher
        {
            /// <summary>
            /// Reports a full draw whenever ultimate mode is on and the local player holds a bow in
            /// the left hand.
            /// </summary>
            static void Postfix(Humanoid __instance, ref float __result)
            {
                if (!ARCHER.UltimateMode)
                    return;

                // Other humanoids, including other players, keep their normal draw.
                if (__instance != Player.m_localPlayer)
                    return;

                if (__instance.GetLeftItem() == null)
                    return;

                bool isBow = __instance.GetLeftItem().m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow;

                if (!isBow)
                    return;

                __result = 1f;
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal class ArcherZnet
        {
            /// <summary>
            /// Each prefab goes into both the list and the name-hash table, so these four prefabs
            /// need distinct names to get distinct keys.
            /// </summary>
            static void Postfix(ZNetScene __instance)
            {
                if (__instance == null) 
                    return;
                
                __instance.m_prefabs.Add(ARCHER.UltimateEffect);
                __instance.m_namedPrefabs.Add(ARCHER.UltimateEffect.name.GetStableHashCode(), ARCHER.UltimateEffect);

                __instance.m_prefabs.Add(ARCHER.Mine);
                __instance.m_namedPrefabs.Add(ARCHER.Mine.name.GetStableHashCode(), ARCHER.Mine);

                __instance.m_prefabs.Add(ARCHER.MineExplosion);
                __instance.m_namedPrefabs.Add(ARCHER.MineExplosion.name.GetStableHashCode(), ARCHER.MineExplosion);

                 __instance.m_prefabs.Add(ARCHER.ArcherLand);
                 __instance.m_namedPrefabs.Add(ARCHER.ArcherLand.name.GetStableHashCode(), ARCHER.ArcherLand);

            } 
        }

       [HarmonyPatch(typeof(Character), "UpdateWalking")]
        internal class UpdateWalking
        {
            /// <summary>
            /// This runs for every character, but it always writes to the local player's animator,
            /// so onGround stays false while JUMParcher is set.
            /// </summary>
            static void Postfix(Character __instance, ZSyncAnimation ___m_zanim)
            {
                if(ARCHER.JUMParcher)
                    Player.m_localPlayer.m_zanim.SetBool(Character.onGround, false);
            }
        }


        [HarmonyPatch(typeof(CharacterAnimEvent), "FixedUpdate")]
        private class ArcherAnimEvent_Awake_Patch
        {
            /// <summary>
            /// While attacking with a bow in ultimate mode, multiplies the local player's animator
            /// speed by 2 before the anim event update.
            /// </summary>
            private static void Prefix(CharacterAnimEvent __instance)
            {
                if (!ARCHER.UltimateMode)
                    return;

                Player player = Player.m_localPlayer;

                if (player == null)
                    return;

                if (__instance.m_character != player)
                    return;

                if (__instance.m_animator == null)
                    return;

                // The clip info array can be empty, so it is checked before the first clip is
                // read.
                bool isActive = __instance.m_animator.GetCurrentAnimatorClipInfo(0)?.Any() == true;
                if (!isActive)
                    return;

                if (__instance.m_animator.GetCurrentAnimatorClipInfo(0)[0].clip == null)
                    return;

                bool isAttacking = __instance.m_character.InAttack();
                if (!isAttacking)
                    return;

                if (player.GetLeftItem() == null)
                    return;

                if (player.GetLeftItem().m_shared.m_itemType != ItemDrop.ItemData.ItemType.Bow)
                    return;

                __instance.m_animator.speed = __instance.m_animator.speed * 2f;
            }
        }

        internal class MineComponent : MonoBehaviour
        {
            /// <summary>
            /// Cached once in Awake and used for the ownership check in Explode.
            /// </summary>
            private ZNetView znet;
            private void Awake()
            {
                znet = GetComponent<ZNetView>();
            }

            /// <summary>
            /// Only the owning instance applies damage and destroys the mine, so a single client
            /// resolves each explosion.
            /// </summary>
            private void Explode(int index)
            {
                if (!znet.IsOwner())
                    return;
                
                List<Character> c = new List<Character>();
                Character.GetCharactersInRange(transform.position, 8f, c);

                HitData hitData = new HitData();
                float value = MagicOverhaul.mainData[Class.Archer.ToString()].values[index];
                // The index chosen by the caller picks both the config value and the SlotValue
                // slot, so the damage scales with that index's setting.
                hitData.m_damage.m_damage = MagicOverhaul.SlotValue(value, index);

                // Every non-player character within 8 units takes the same damage value.
                foreach (Character x in c)
                {
                    if (!x.IsPlayer())
                        x.Damage(hitData);
                }

                Instantiate(ARCHER.MineExplosion, transform.position, Quaternion.identity);

                // Destroying through ZNetScene removes the mine on every client, not only this
                // one.
                ZNetScene.instance.Destroy(gameObject);

                // Reports the spell as ended for this index, if anything has subscribed.
                MagicOverhaul.SpellDuration?.Invoke(index, false, 0);
            }

            /// <summary>
            /// Builds a fresh list and rescans radius 4 on every physics step; the first non-player
            /// found triggers the mine.
            /// </summary>
            private void FixedUpdate()
            {
                bool triggered = false;
                List<Character> characterList = new List<Character>();
                
                // The trigger radius of 4 is half the damage radius of 8 used in Explode, so a
                // creature that sets the mine off is always inside the blast.
                Character.GetCharactersInRange(transform.position, 4f, characterList);

                foreach (Character character in characterList)
                {
                    if (!character.IsPlayer())
                    {
                        triggered = true;
                        break;
                    }
                }

                if (!triggered)
                    return;

                // Index 0 selects both the damage setting and the SlotValue slot.
                Explode(0);
            }
        }
        
        internal partial class ARCHER : MonoBehaviour, IClass
        {
            private static readonly int Script_Layermask;
            
            /// <summary>
            /// Returns start at progress 0 and end at progress 1. Both Lerp calls clamp progress to
            /// the range 0 to 1, but the height term does not, so past 1 the point sits below the
            /// end point.
            /// </summary>
            public static UnityEngine.Vector3 ArcPoint(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float height, float progress)
            {
                float customHeight(float t) => height * 4f * (t - t * t);
                Vector3 v = Vector3.Lerp(start, end, progress);

                // Arc height is height * 4 * (t - t²), zero at both ends and peaking at t = 0.5.
                // For example, with height = 2 and progress = 0.5 this gives 2 * 4 * 0.25 = 2 units
                // above the straight line from start to end.
                return new Vector3(v.x, customHeight(progress) + Mathf.Lerp(start.y, end.y, progress), v.z);
            }

            /// <summary>
            /// Read by the draw-percentage and animation-speed patches.
            /// </summary>
            public static bool UltimateMode;
            public static UnityEngine.GameObject UltimateEffectPlayer;
            public static UnityEngine.GameObject UltimateEffect;
            
            /// <summary>
            /// These prefabs are registered with ZNetScene when it awakes.
            /// </summary>
            public static UnityEngine.GameObject Mine;
            public static UnityEngine.GameObject MineExplosion;
            public static UnityEngine.GameObject ArcherLand;
            /// <summary>
            /// Read by the UpdateWalking patch.
            /// </summary>
            public static bool JUMParcher;
        }
    }
}
