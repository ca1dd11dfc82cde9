using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace MagicOverhaul
{
    /// <summary>
    /// Names whose own text is the key they stand for.
    /// </summary>
    internal static class ZdoKeys
    {
        internal const string msInStealth = nameof(msInStealth);
    }

    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        /// <summary>
        /// Texts the druid code reads by name. Each one that the code also writes as a hidden
        /// string is that string; the others are hidden and not part of this source.
        /// </summary>
        internal static class DruidTexts
        {
            internal static string StealthKey => ZdoKeys.msInStealth;
            internal static string HideRpcName => RuntimeSupport.HiddenStrings.MoveWriter(41270);
            internal static string HiddenAnimatorBool => RuntimeSupport.HiddenStrings.MoveWriter(41320);
            internal static string RootEffectName => RuntimeSupport.HiddenStrings.MoveWriter(41336);
            internal static string BuffEffectName => RuntimeSupport.HiddenStrings.MoveWriter(41358);
            internal static string CheckedItemName;
            internal static string RootTooltip;
            internal static string RootName;
            internal static string BuffText;
        }

        /// <summary>
        /// Hidden texts with no counterpart in this source: declared, not set.
        /// </summary>
        internal static class Constant
        {
            internal static Dictionary<string, string> CommonString;
        }

        internal static class Constants
        {
            internal static string BELTREGENEBOOST_SE;
        }

        static bool HotkeyJustSet;

        /// <summary>
        /// The value a spell uses for a configured value in its slot: the value itself.
        /// </summary>
        static float SlotValue(float value, int slot)
        {
            return value;
        }

        /// <summary>
        /// One AES with a fixed key and IV, so text hidden in one session can be read in the next.
        /// </summary>
        static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(nameof(MagicOverhaul)));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(nameof(MagicOverhaul)));
            return aes;
        }

        /// <summary>
        /// Local defaults for every class, and the maps LoadExternalAnimations and
        /// FillReplacementMaps fill.
        /// </summary>
        private void WriteDefaultOptions()
        {
            ExternalAnimations = new Dictionary<string, AnimationClip>();
            replacementMaps = new Dictionary<string, string>[CustomOptionsSside.CLASS.Length];
            debugFly = new Dictionary<string, string>();
            // Manacost, Cooldowns and Values per slot; a toggle's cost is its drain per second.
            DefaultOptions(Class.NONE, "FFFFFF", new[] { 0, 0, 0, 0 }, new[] { 0, 0, 0, 0 }, new[] { 0f, 0f, 0f, 0f }, "", "", "", "");
            DefaultOptions(Class.Ninja, "7F7F7F", new[] { 20, 15, 25, 15 }, new[] { 20, 10, 15, 0 }, new[] { 40f, 30f, 20f, 0f }, "Heal", "Blink behind a target", "Burn everything near", "Dive under the ground");
            DefaultOptions(Class.Mage, "3F7FFF", new[] { 30, 15, 30, 12 }, new[] { 30, 4, 45, 0 }, new[] { 50f, 40f, 0f, 0f }, "Portal pair", "Frost bolt", "Push away", "Walk on water");
            DefaultOptions(Class.Archer, "3FBF3F", new[] { 20, 15, 0, 15 }, new[] { 15, 8, 0, 0 }, new[] { 40f, 30f, 30f, 0f }, "Mine", "Leap", "Ammo refund", "Full draw");
            DefaultOptions(Class.Berserker, "BF3F3F", new[] { 20, 20, 0, 15 }, new[] { 10, 12, 0, 0 }, new[] { 40f, 40f, 0.7f, 1.5f }, "Tornado", "Pull a target", "Less stamina", "Fast attacks");
            DefaultOptions(Class.Rogue, "5F3F7F", new[] { 25, 15, 0, 15 }, new[] { 20, 15, 0, 15 }, new[] { 0f, 0f, 2f, 1.3f }, "Grenade", "Clone and return", "Backstab", "Mark");
            DefaultOptions(Class.Warlock, "7F3FBF", new[] { 25, 20, 40, 15 }, new[] { 15, 8, 60, 0 }, new[] { 25f, 40f, 3f, 20f }, "Drain all near", "Blast at aim", "Summon ring", "Burning field");
            DefaultOptions(Class.Monk, "FFBF3F", new[] { 20, 20, 0, 15 }, new[] { 20, 10, 0, 0 }, new[] { 20f, 40f, 0.5f, 0f }, "Shield", "Leap strike", "Fist bonus", "Lightning fists");
            DefaultOptions(Class.Paladin, "FFFF7F", new[] { 15, 20, 0, 30 }, new[] { 20, 15, 0, 60 }, new[] { 15f, 8f, 1.5f, 0.25f }, "Taunt", "Root slam", "Armor", "Absorb and release");
            DefaultOptions(Class.Druid, "3F7F3F", new[] { 25, 15, 30, 15 }, new[] { 30, 8, 20, 0 }, new[] { 0f, 20f, 30f, 0f }, "Buff allies", "Root bolt", "Heal allies", "Raven flight");
            DefaultOptions(Class.Shaman, "3FBFBF", new[] { 20, 20, 25, 15 }, new[] { 15, 8, 30, 30 }, new[] { 0f, 20f, 0f, 15f }, "Debuff at aim", "Chain lightning", "Totem", "Storm");
            CustomOptionsSside.CLASS[(int)Class.Warlock].EXTERNALVALUE = 20f;
        }

        static void DefaultOptions(Class c, string color, int[] manacost, int[] cooldowns, float[] values, params string[] description)
        {
            CustomOptionsSside.CLASS[(int)c] = new CustomClassOptions.Options
            {
                Name = c.ToString(),
                IsEnabled = true,
                Color = color,
                Manacost = manacost,
                Cooldowns = cooldowns,
                Values = values,
                description = description
            };
        }

        /// <summary>
        /// Class levels, the EXP table, the controller slots and the skill panel.
        /// </summary>
        private void BuildSkillData()
        {
            MagicSkillData = Enum.GetNames(typeof(Class)).ToDictionary(n => n, n => new SkillData { Level = 0, CurrentExp = SkillLevelData.StartEXP });
            // Level l needs 100 + 10 l EXP, for levels 0 to 100.
            SkillLevelData.NeededEXP = Enumerable.Range(0, 101).Select(l => 100f + 10f * l).ToArray();
            ClassControllers = new RuntimeAnimatorController[CustomOptionsSside.CLASS.Length];
            Base.Get_skill = player => MagicSkillData[Class.Ninja.ToString()].Level;
            SkillManagerUI.Build();
        }

        /// <summary>
        /// While a hotkey slot waits for a key, the next key pressed becomes its hotkey; Escape
        /// cancels.
        /// </summary>
        private void ReadHotkeyRebind()
        {
            if (!AtlasHandler.IsHotkeyChange || CurrentChoosenButton < 0 || CurrentChoosenButton > 3)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                AtlasHandler.FinishRebind();
                return;
            }
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                // The click that opened the prompt and the Alt modifier are not hotkeys.
                if (key == KeyCode.None || key == KeyCode.LeftAlt || key.ToString().StartsWith("Mouse") || !Input.GetKeyDown(key))
                {
                    continue;
                }
                SpellHotkey[CurrentChoosenButton].Value = key;
                HotkeyJustSet = true;
                AtlasHandler.FinishRebind();
                return;
            }
        }

        /// <summary>
        /// Casts the spell whose hotkey went down: an active spell is switched off or released at
        /// once; a new cast needs its cooldown over and its cost in energy.
        /// </summary>
        private void CastPressedSpells()
        {
            Player player = Player.m_localPlayer;
            if (HotkeyJustSet || !player || player.IsDead() || !UIHandler.IsShown() || CurrentClass == Class.NONE || AtlasHandler.IsHotkeyChange
                || AtlasHandler.IsOpen() || FeedbackUI.IsOpen() || SkillManagerUI.IsOpen() || IsInDelayedInvoke)
            {
                HotkeyJustSet = false;
                return;
            }
            ClassData data = mainData[CurrentClass.ToString()];
            for (int i = 0; i < 4; i++)
            {
                bool pressed = (!UseAltHotkey.Value || Input.GetKey(KeyCode.LeftAlt)) && Input.GetKeyDown(SpellHotkey[i].Value)
                    || ZInput.GetButton("JoyLBumper") && Input.GetKeyDown(SpellHotkeyJoystick[i]);
                if (!pressed || CurrentCooldowns[i] > 0f)
                {
                    continue;
                }
                if (UIHandler.EnergyUse[i] || UIHandler.DurationUse[i])
                {
                    SpellUse?.Invoke(i);
                }
                else if (UIHandler.GetEnergy() >= data.Manacost[i])
                {
                    StartCoroutine(Delayed(i, data.DelayedInvoke[i], data.DelayedAnimation[i]));
                }
                return;
            }
        }

        /// <summary>
        /// K opens or closes the skill panel; Escape closes every open panel.
        /// </summary>
        private void HandlePanelKeys()
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                if (SkillManagerUI.IsOpen())
                {
                    SkillManagerUI.Close();
                }
                else
                {
                    SkillManagerUI.Open();
                }
            }
            if (!Input.GetKeyDown(KeyCode.Escape))
            {
                return;
            }
            if (AtlasHandler.IsOpen())
            {
                AtlasHandler.Close();
            }
            if (FeedbackUI.IsOpen())
            {
                FeedbackUI.Close();
            }
            if (SkillManagerUI.IsOpen())
            {
                SkillManagerUI.Close();
            }
        }

        /// <summary>
        /// An open panel frees the cursor for its buttons; closing it hands the cursor back.
        /// </summary>
        static void SetCursorFree(bool open)
        {
            Cursor.visible = open;
            Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
        }

        static bool IsAutoCreatedComponent(Type t) => ComponentTypes.Instance.IsClassComponent(t);

        /// <summary>
        /// The class data as the server sends it, keyed by class name; sprites stay local.
        /// </summary>
        static string JsonData => SendData = LitJson.JsonMapper.ToJson(mainData.ToDictionary(p => p.Key, p => new ClassData
        {
            ClassNAME = p.Value.ClassNAME,
            IsEnabled = p.Value.IsEnabled,
            color = p.Value.color,
            Manacost = p.Value.Manacost,
            Cooldowns = p.Value.Cooldowns,
            values = p.Value.values,
            description = p.Value.description,
            EXTERNALVALUE = p.Value.EXTERNALVALUE,
            NeededItem = p.Value.NeededItem
        }));

        internal partial class SkillData
        {
            /// <summary>
            /// Adds EXP; each time it covers the level's need, the need is paid and the level
            /// rises, up to 100.
            /// </summary>
            public void AddExp(float exp)
            {
                CurrentExp += exp;
                while (Level < 100 && CurrentExp >= SkillLevelData.NeededEXP[Level])
                {
                    CurrentExp -= SkillLevelData.NeededEXP[Level];
                    Level++;
                }
            }
        }

        /// <summary>
        /// The feedback window the altar's Feedback button opens and closes.
        /// </summary>
        private static class FeedbackUI
        {
            private static GameObject UI;

            public static void Build()
            {
                UI = new GameObject(nameof(FeedbackUI));
                DontDestroyOnLoad(UI);
                UI.SetActive(false);
            }

            public static bool IsOpen() => UI && UI.activeSelf;

            public static void Open()
            {
                UI.SetActive(true);
                SetCursorFree(true);
            }

            public static void Close()
            {
                UI.SetActive(false);
                SetCursorFree(false);
            }
        }

        internal partial class DragUI
        {
            public RectTransform dragRect;

            private void Awake()
            {
                dragRect = GetComponent<RectTransform>();
            }
        }

        internal abstract partial class PaladinSkill1SZNV
        {
            internal sealed partial class Locals
            {
                /// <summary>
                /// The owner of the character takes it out of the world.
                /// </summary>
                internal void RPC_DespawnZeroMass(long sender, ZPackage pkg)
                {
                    if (__instance.m_nview.IsOwner())
                    {
                        ZNetScene.instance.Destroy(__instance.gameObject);
                    }
                }
            }
        }

        internal partial class ARCHER
        {
            IEnumerator Jump(Vector3 startPos, Vector3 targetPos) => new JumpRoutine(0) { owner = this, startPos = startPos, targetPos = targetPos };
            IEnumerator Ultimate(int index) => new UltimateRoutine(0) { owner = this, index = index };
        }

        internal partial class MAGE
        {
            IEnumerator WalkOnWater(int index) => new WaterWalkRoutine(0) { owner = this, index = index };
        }

        internal partial class DRUID
        {
            IEnumerator RavenFlight(int index) => new RavenFlightRoutine(0) { owner = this, index = index };
            IEnumerator HealProjectiles(Dictionary<GameObject, KeyValuePair<Player, Vector3>> projectiles) => new HealProjectilesRoutine(0) { owner = this, projectiles = projectiles };

            internal sealed partial class RavenFlightRoutine
            {
                private int state;
                private object current;
                public DRUID owner;
                private Player player;
                private GameObject raven;
                private float flightTime;
                private Vector3 position;
                private Vector3 forward;
                private float speed;
                private Collider[] colliders;
                private int colliderIndex;
                private Collider collider;
                public int index;

                public RavenFlightRoutine(int state)
                {
                    this.state = state;
                }

                void IDisposable.Dispose()
                {
                }
            }
        }

        internal partial class WARLOCK
        {
            IEnumerator BurningField(int index) => new BurningFieldRoutine(0) { owner = this, index = index };

            internal sealed partial class DrainProjectilesRoutine
            {
                private int state;
                private object current;
                private float progress;
                private float heal;
                private Player player;
                public Dictionary<GameObject, Vector3> projectiles;
                private Dictionary<GameObject, Vector3>.Enumerator moveEnumerator;
                private KeyValuePair<GameObject, Vector3> moving;
                private Vector3 arcPeak;
                private Vector3 firstLerp;
                private Vector3 secondLerp;
                private Dictionary<GameObject, Vector3>.Enumerator destroyEnumerator;
                private KeyValuePair<GameObject, Vector3> projectile;

                public DrainProjectilesRoutine(int state)
                {
                    this.state = state;
                }

                void IDisposable.Dispose()
                {
                }
            }
        }
    }
}
