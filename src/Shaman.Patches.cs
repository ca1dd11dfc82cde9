/*
 * Registers Shaman prefabs with the network scene and adds two status effects to the object
 * database, both through Harmony postfixes that run after the game's own Awake or CopyOtherDB. The
 * WARRIOR Frenzy coroutine keeps UltimateMode on until the energy from UIHandler falls to 3 or
 * below, or the mode is cleared elsewhere, and then tells the UI. The first debuff lasts 8 and
 * alters outgoing hit data, and the second halves speed. ShamanTotem pulses and hits nearby
 * non-player characters. SHAMAN's static prefab fields are shared by the scene registration, the
 * debuffs and the totem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using BepInEx;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin //并继承自BaseUnityPlugin这个类
    {
        internal partial class WARRIOR : MonoBehaviour, IClass //加入MonoBehaviour这个类
        {
            /// <summary>
            /// index names the spell slot, which is passed back through SpellToggle when the mode
            /// ends. Each loop pass yields null, so the check runs once per frame.
            /// </summary>
            private IEnumerator Frenzy(int index)
            {
                UltimateMode = true; //让UltimateMode为true
                // The same check and call on UltimateEffectPlayer run again after the loop, so the
                // held effect instance is handled both before a new one is made and when the mode
                // ends.
                if (Context.SetParams(UltimateEffectPlayer, Context.ExcludeProperty))
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), UltimateEffectPlayer, Repository.SortProperty);
                }
                // The two-argument Instantiate overload takes a parent Transform, so the copied
                // effect is parented to what is derived from the local player.
                UltimateEffectPlayer
                = Instantiate(UltimateEffect, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));

                // 等待冷却降到3秒以内，或UltimateMode被关闭
                while (!(UIHandler.GetEnergy() <= 3f) && UltimateMode)
                {
                    // With energy at 3.5 the loop keeps waiting, but at 3.0 it exits, and it also
                    // exits as soon as UltimateMode turns false.
                    yield return null;
                }

                UltimateMode = false; //让UltimateMode为false
                // The null-conditional call means nothing happens when no UI listener is
                // subscribed.
                MagicOverhaul.SpellToggle?.Invoke(index, false); //反馈给UI
                if (Context.SetParams(UltimateEffectPlayer, Context.ExcludeProperty))
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), UltimateEffectPlayer, Repository.SortProperty);
                }
            }
        }

        /// <summary>
        /// Runs after ZNetScene.Awake, so the scene's prefab collections already exist when these
        /// are added.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class ShamanZnet
        {
            private static void Postfix(ZNetScene __instance)
            {
                // All eight prefabs are added only when this check passes, otherwise the patch
                // does nothing.
                if (Candidate.SetParams(__instance, null, Candidate.RemoveProperty))
                {
                    __instance.m_prefabs.Add(SHAMAN.UltimateEffect); //将SHAMAN.UltimateEffect的游戏物添加到预制物列表中
                    // Each prefab goes into both m_prefabs and m_namedPrefabs, the second keyed by
                    // a value computed from the prefab; adding to one without the other leaves the
                    // two collections out of step.
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.UltimateEffect, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.UltimateEffect);
                    __instance.m_prefabs.Add(SHAMAN.UltimateImpact);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.UltimateImpact, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.UltimateImpact);

                    __instance.m_prefabs.Add(SHAMAN.Shaman2Projectile);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman2Projectile, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman2Projectile);
                    __instance.m_prefabs.Add(SHAMAN.Shaman2Impact);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman2Impact, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman2Impact);

                    __instance.m_prefabs.Add(SHAMAN.Shaman1Explosion);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman1Explosion, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman1Explosion);
                    __instance.m_prefabs.Add(SHAMAN.Shaman1Debuff);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman1Debuff, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman1Debuff);

                    __instance.m_prefabs.Add(SHAMAN.Shaman3Totem);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman3Totem, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman3Totem);
                    __instance.m_prefabs.Add(SHAMAN.Shaman3Debuff);
                    __instance.m_namedPrefabs.Add(Invocation.SetParams(Reader.SetParams(SHAMAN.Shaman3Debuff, Reader.FindParams), Invocation.PrepareProperty), SHAMAN.Shaman3Debuff);


                }
                else return;
            }
        }


        internal abstract class ShamanDBPatches
        {
            /// <summary>
            /// Both postfixes call the same helper, so the debuffs are added whether the database
            /// is built by Awake or filled by CopyOtherDB.
            /// </summary>
            [HarmonyPatch(typeof(ObjectDB), "Awake")]
            internal abstract class ObjectDBAwake
            {
                public static void Postfix(ObjectDB __instance)
                {
                    AddDebuffEffects(__instance);
                }
            }

            [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
            internal abstract class ObjectDBCopyOtherDB
            {
                public static void Postfix(ObjectDB __instance)
                {
                    AddDebuffEffects(__instance);
                }
            }

            /// <summary>
            /// Because this can run more than once, each effect is added only when a Find over
            /// m_StatusEffects does not already locate one matching its name, which keeps the list
            /// free of duplicates.
            /// </summary>
            private static void AddDebuffEffects(ObjectDB objectDB)
            {
                // 物品数据库尚未就绪时跳过
                if (Candidate.SetParams(Manager.SetParams(Manager.AssetProperty), null, Candidate.CalculateProperty)
                    || Manager.SetParams(Manager.AssetProperty).m_items.Count == 0
                    || Candidate.SetParams(Page.SetParams(Manager.SetParams(Manager.AssetProperty), "_ABC6B536", Page.CheckProperty), null, Candidate.CalculateProperty))
                {
                    // An empty item list also counts as not ready, so nothing is added on that
                    // pass.
                    return;
                }

                // 检验状态效果(debuff)的注册情况
                if (!Context.SetParams(objectDB.m_StatusEffects.Find(se => Template.SetParams(Reader.SetParams(se, Reader.FindParams), "SE_ShamanDebuff1", Template.RevertProperty)), Context.ExcludeProperty))
                {
                    // CreateInstance runs the constructor, which sets the name that later calls
                    // search for.
                    objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_ShamanDebuff1>());//添加一个元素SE_ShamanDebuff1
                }

                if (!Context.SetParams(objectDB.m_StatusEffects.Find(se => Template.SetParams(Reader.SetParams(se, Reader.FindParams), "SE_ShamanDebuff2", Template.RevertProperty)), Context.ExcludeProperty))
                {
                    objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_ShamanDebuff2>());//添加一个元素SE_ShamanDebuff2
                }
            }

        }

        internal class SE_ShamanDebuff1 : StatusEffect //加入StatusEffect这个类
        {
            public SE_ShamanDebuff1()
            {
                // The string here matches the one AddDebuffEffects searches for, so the instance
                // is recognised as already registered.
                Dispatcher.SetParams(this, "SE_ShamanDebuff1", Dispatcher.CalcIndexer);
                m_tooltip = "_D5DEDBF1";//m_tooltip是用于显示的debuff之描述
                // Uses the first sprite of the Shaman entry in mainData, keyed by the enum value's
                // name.
                m_icon = mainData[Class.Shaman.ToString()].sprite[0];//m_icon是用于显示的debuff之图标
                m_name = "_D5DEDBF1";//m_name是用于显示的debuff之名称
                m_ttl = 8f;
                m_startEffects = new EffectList //m_startEffects是用于显示的debuff之粒子效果
                {
                    m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData

                    {
                        m_attach = true,//是否附带

                        m_enabled = true,//是否启动

                        m_inheritParentRotation = true,//继承母体的朝向

                        m_inheritParentScale = true,//继承母体的比例

                        m_prefab = SHAMAN.Shaman1Debuff,

                        m_randomRotation = false,//是否采用随机角度

                        m_scale = true

                    }
                }
                };
            }

            /// <summary>
            /// hitData is passed by ref, so whatever the helper does with it and 0f changes the
            /// attack as it leaves the affected character.
            /// </summary>
            public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
            {
                Exception.SetParams(hitData, 0f, Exception.UpdateIndexer);
            }
        }

        internal class SE_ShamanDebuff2 : SE_Frost //对给定的范例(SE_Frost)的封装与继承
        {
            public SE_ShamanDebuff2()
            {
                // Sets the same name AddDebuffEffects looks up, so a second pass does not add
                // another copy.
                name = "SE_ShamanDebuff2";
            }

            public override void ModifySpeed(ref float speed) //对速度参数的覆写，以实现减速
            {
                // A speed of 6 becomes 3 while the effect is active.
                speed *= 0.5f;
            }
        }

        internal class ShamanTotem : MonoBehaviour //加入MonoBehaviour这个类
        {
            private void Awake()
            {
                znv = GetComponent<ZNetView>();
                // Starting at 5 means the first FixedUpdate that passes the znv check already
                // meets the threshold of 2 and pulses at once.
                count = 5f;
            }
            private void FixedUpdate()
            {
                if (Struct.SetParams(znv, Struct.AddProperty))
                {
                    count += Schema.SetParams(Schema.SetIndexer);

                    if (count >= 2f)
                    {
                        // Resetting to 0 instead of subtracting 2 drops any amount above the
                        // threshold, so pulses never catch up.
                        count = 0f;
                        List<Character> list = new List<Character>();
                        // Fills list with characters within a radius of 10 around a position taken
                        // from this component.
                        Method.SetParams(Client.SetParams(Callback.SetParams(this, Callback.RestartProperty), Client.VisitProperty), 10f, list, Method.SetupProperty);
                        if (list.Count > 0)
                        {
                            foreach (Character i in list)
                                if (!Context.SetParams(i as Player, Context.ExcludeProperty))
                                {
                                    // 对范围内的非玩家角色施加debuff
                                    Reg.SetParams(Mapper.SetParams(i, Mapper.PopIndexer), "_4535B838", true, Reg.LogoutIndexer);
                                }
                        }
                    }
                }
            }
            /// <summary>
            /// Cached in Awake so FixedUpdate does not call GetComponent every tick.
            /// </summary>
            private ZNetView znv;

            private float count;


        }

        internal partial class SHAMAN : MonoBehaviour, IClass
        {
            /// <summary>
            /// Static, so one value is shared by every SHAMAN instance.
            /// </summary>
            public static bool UltimateMode;
            /// <summary>
            /// These prefab references are read by ShamanZnet when it registers prefabs and by
            /// SE_ShamanDebuff1 for its start effect.
            /// </summary>
            public static GameObject UltimateEffect;
            public static GameObject UltimateImpact;
            public static GameObject Shaman2Projectile;
            public static GameObject Shaman2Impact;
            public static GameObject Shaman1Explosion;
            public static GameObject Shaman1Debuff;
            public static GameObject Shaman3Totem;
            public static GameObject Shaman3Debuff;
            /// <summary>
            /// Fixed buffer of 10 colliders, which caps how many results can be stored in it at
            /// once.
            /// </summary>
            private readonly Collider[] COL = new Collider[10];
            private static readonly int Script_Layermask;
            public static int Script_Layermask2;
        }
    }
}
