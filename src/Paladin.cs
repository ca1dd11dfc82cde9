/*
 * Implements the Paladin class's spells for a BepInEx/Harmony mod. Awake loads the effect prefabs
 * and subscribes Use to SpellUse, so a spell index leads to a taunt, a root slam or the ultimate
 * toggle. The taunt repeatedly sends a PaladinSkill1SZNV RPC carrying the caster's ZDOID to nearby
 * creatures. The Postfix registers that RPC's handler on each character's network view, and the
 * handler turns the creature's MonsterAI toward the caster. A small component keeps a floating
 * text child facing the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MagicOverhaul;

internal partial class MagicOverhaul
{

    internal class PaladinTextComponent : MonoBehaviour
    {
        /// <summary>
        /// Child named text1, looked up once in Awake; the prefab must contain it or FixedUpdate
        /// has nothing to rotate.
        /// </summary>
        private Transform t;

        void Awake()
        {
            t = transform.Find("text1");
        }

        void FixedUpdate()
        {
            // Matches the camera's forward direction each physics step, so the text stays readable
            // from any viewing angle.
            t.rotation = Quaternion.LookRotation(GameCamera.instance.transform.forward);
        }
    }

    internal abstract partial class PaladinSkill1SZNV
    {
        /// <summary>
        /// Registration is per network view, so the taunt handler exists only on characters this
        /// ran for.
        /// </summary>
        static void Postfix(Character __instance)
        {
            PaladinSkill1SZNV.Locals locals = new PaladinSkill1SZNV.Locals();
            locals.__instance = __instance;
            locals.__instance.m_nview.Register<ZPackage>("DespawnZeroMass", new Action<long, ZPackage>(locals.RPC_DespawnZeroMass));
            __instance.m_nview.Register<ZPackage>("PaladinSkill1SZNV", (sender, pkg) =>
            {
                // Runs on every peer receiving the RPC; characters without a MonsterAI, such as
                // players, ignore it.
                if (!__instance.m_nview.IsValid()) return;

                MonsterAI monsterAI = __instance.GetComponent<MonsterAI>();
                if (!monsterAI) return;

                // Reads the caster ZDOID written by Taunt; if that object isn't loaded on this
                // peer, nothing changes.
                ZDOID targetId = pkg.ReadZDOID();
                GameObject target = ZNetScene.instance.FindInstance(targetId);
                if (!target) return;

                // Alerting the AI and setting both the target creature and the target info makes
                // it pursue the caster.
                monsterAI.SetAlerted(true);
                monsterAI.m_targetCreature = target.GetComponent<Character>();
                monsterAI.SetTargetInfo(targetId);
            });
        }
    }

    internal partial class PALADIN : MonoBehaviour, IClass
    {
        /// <summary>
        /// While true, casting index 3 again only clears it instead of starting AbsorbAndRelease.
        /// </summary>
        public static bool UltimateMode;
        public static GameObject Paladin2Effect;
        public static GameObject Paladin4Explosion;
        public static GameObject UltimateEffect;
        public static GameObject Paladin2Explosion;
        public static GameObject Paladin1Explosion;
        private static GameObject PaladinText;
        public static GameObject PaladinPlayerText;
        private static GameObject UltimateEffectPlayer;
        public static float Skill4Damage;

        public void Use(int index)
        {
            // Use is hooked to the shared SpellUse event, so it exits unless Paladin is the
            // current class.
            if (CurrentClass != Class.Paladin)
            {
                return;
            }
            Player player = Player.m_localPlayer;
            if (!player)
            {
                return;
            }
            // Index 2 and any unlisted index do nothing.
            switch (index)
            {
                case 0:
                    {
                        List<Character> nearby = new List<Character>();
                        Vector3 pos = player.transform.position;
                        // The radius is the first configured Paladin value; the list is captured
                        // once, so creatures entering range later are not taunted.
                        Character.GetCharactersInRange(pos, mainData[Class.Paladin.ToString()].values[0], nearby);
                        StartCoroutine(Taunt(nearby));
                        SpellCooldown?.Invoke(index);
                        Instantiate(Paladin1Explosion, Player.m_localPlayer.transform.position, Quaternion.identity);
                    }
                    break;
                case 1:
                    StartCoroutine(RootSlam());
                    SpellCooldown?.Invoke(index);
                    break;
                case 3:
                    if (UltimateMode)
                    {
                        UltimateMode = false;
                    }
                    else
                    {
                        StartCoroutine(AbsorbAndRelease(index));
                    }
                    break;
            }
        }

        private IEnumerator Taunt(List<Character> targets)
        {
            ZPackage casterId = new ZPackage();
            casterId.Write(Player.m_localPlayer.GetZDOID());
            Player.m_localPlayer.HideHandItems(false, true);
            // Ten pulses one second apart resend the caster as target, for about ten seconds of
            // taunt.
            for (int i = 0; i < 10; i++)
            {
                if (!Player.m_localPlayer)
                {
                    yield break;
                }
                foreach (Character target in targets)
                {
                    // Skips destroyed or dead characters and players.
                    bool skip = !target || target.IsDead() || target is Player;
                    if (skip)
                    {
                        continue;
                    }
                    target.GetComponent<ZNetView>().InvokeRPC(ZNetView.Everybody, "PaladinSkill1SZNV", new object[]
                    {
                        casterId
                    });
                }
                // Real-time wait, so the game's time scale doesn't stretch the pulses.
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private void Awake()
        {
            Paladin2Effect = asset.LoadAsset<GameObject>("WOOPER_RUPTURING");
            UltimateEffect = asset.LoadAsset<GameObject>("BossDebuff_ulti");
            Paladin4Explosion = asset.LoadAsset<GameObject>("WOOPER_RUPTURE_ULT");
            Paladin2Explosion = asset.LoadAsset<GameObject>("WOOPER_RUPTURE");
            Paladin1Explosion = asset.LoadAsset<GameObject>("IncineratorShoot");
            PaladinText = asset.LoadAsset<GameObject>("PaladinPlayerText");
            // Added to the prefab so every spawned copy carries the camera-facing behaviour.
            PaladinText.AddComponent<PaladinTextComponent>();
            SpellUse += Use;
        }

    }
}
