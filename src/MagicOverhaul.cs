/*
 * Loads extra animation clips from the asset bundle, maps clip names in the base player controller
 * to those clips for each class and for debug flight, and builds animator override controllers
 * from such maps. It also tells every peer which controller set the local player now uses. The
 * order matters: asset, ExternalAnimations, replacementMaps and debugFly must exist before
 * LoadExternalAnimations runs. LoadExternalAnimations fills the clip table and then the maps, so
 * every mapped clip name is already a key when BuildOverrideController looks it up. FlyCheckMethod
 * reads CustomDebugFly and ClassControllers, indexing the latter by the current class number.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static Player;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Security.Cryptography;
using static MagicOverhaul.MagicOverhaul.ClassData;
using UnityEngine.EventSystems;
using static Skills;
using static MagicOverhaul.MagicOverhaul.SkillData;
using HarmonyLib;
using static HarmonyLib.AccessTools;
using static MagicOverhaul.MagicOverhaul;
using Text = UnityEngine.UI.Text;

namespace MagicOverhaul
{
    [BepInPlugin("MagicOverhaul", "MagicOverhaul", "1.1.0")]
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        public static bool DEBUGblock = false;
        /// <summary>
        /// Indexed by class number. FillReplacementMaps writes slots 1 to 10, so the array needs a
        /// length of at least 11. Slot 0 gets an empty map, and building with it overrides nothing.
        /// </summary>
        static Dictionary<string, string>[] replacementMaps;
        /// <summary>
        /// Clip map for debug flight. It must already be created when FillReplacementMaps runs,
        /// since that method only adds to it and never assigns it.
        /// </summary>
        static Dictionary<string, string> debugFly;
        /// <summary>
        /// Indexed by (int)CurrentClass in FlyCheckMethod, so it must be longer than the largest
        /// class value in use.
        /// </summary>
        static RuntimeAnimatorController[] ClassControllers;
        /// <summary>
        /// Keyed by the same names the clips have in the bundle; the values in replacementMaps and
        /// debugFly are looked up here.
        /// </summary>
        public static Dictionary<string, AnimationClip> ExternalAnimations;

        /// <summary>
        /// Assigned to the local animator while debug flying, in place of the class controller.
        /// </summary>
        static RuntimeAnimatorController CustomDebugFly;
        static bool FirstInit = false;

        static string SendData = "";

        static CustomClassOptions CustomOptionsSside = new CustomClassOptions();

        public ConfigFile Config;
        private static readonly Harmony harm = new Harmony("MagicOverhaul");

        public static MagicOverhaul _thistype;

        /// <summary>
        /// Ten slots that line up by index with defaultHotkeys and SpellHotkeyJoystick. Every slot
        /// starts null, so reading .Value from a slot before it is filled throws
        /// NullReferenceException.
        /// </summary>
        private static readonly ConfigEntry<KeyCode>[] SpellHotkey = { null, null, null, null, null, null, null, null, null, null };
        /// <summary>
        /// Positional joystick bindings, one per spell slot, in the same order as the keyboard
        /// defaults below.
        /// </summary>
        private static readonly KeyCode[] SpellHotkeyJoystick = { KeyCode.Joystick8Button0, KeyCode.Joystick8Button1, KeyCode.Joystick8Button2, KeyCode.Joystick8Button3, KeyCode.Joystick8Button4, KeyCode.Joystick8Button5, KeyCode.Joystick8Button6, KeyCode.Joystick8Button9, KeyCode.JoystickButton11, KeyCode.JoystickButton0 };
        static ConfigEntry<int> UIx;
        static ConfigEntry<int> UIy;
        static ConfigEntry<float> UIscaleX;
        static ConfigEntry<float> UIscaleY;
        static ConfigEntry<bool> UseAltHotkey;

        private static readonly KeyCode[] defaultHotkeys = { KeyCode.Z, KeyCode.C, KeyCode.T, KeyCode.H, KeyCode.N, KeyCode.G, KeyCode.F, KeyCode.I, KeyCode.V, KeyCode.X };

        static Class CurrentClass;
        static Dictionary<string, ClassData> mainData;
        /// <summary>
        /// One cooldown value per spell slot, ten in all, each starting at 0.
        /// </summary>
        static readonly float[] CurrentCooldowns = new float[10];

        public static AssetBundle asset;
        static string _localizeFile;
        /// <summary>
        /// Maps each supported language name to itself, so a lookup both checks support and returns
        /// the name to use.
        /// </summary>
        static readonly Dictionary<string, string> _magicLocalization = new Dictionary<string, string> { { "English", "English" }, { "Russian", "Russian" }, { "German", "German" }, { "French", "French" }, { "Portuguese_Brazilian", "Portuguese_Brazilian" }, { "Polish", "Polish" }, { "Korean", "Korean" }, { "Italian", "Italian" }, { "Turkish", "Turkish" }, { "Chinese", "Chinese" }, { "Norwegian", "Norwegian" } };

        static AudioSource AUsrc;
        static AudioSource AUtypesrc;

        static AudioClip TypingClip;

        private static ICryptoTransform Encryptor;
        private static ICryptoTransform Decryptor;

        static Dictionary<string, SkillData> MagicSkillData;

        private static Action<int> SpellUse;
        private static Action<int> SpellCooldown;
        private static Action<int, bool> SpellToggle;
        private static Action<int, bool, int> SpellDuration;

        /// <summary>
        /// Hides the player's visual at the end of the frame and clears its animator flag, as the
        /// hide RPC does.
        /// </summary>
        private IEnumerator HideVisual(Player player)
        {
            return new HideVisualRoutine { owner = this, player = player };
        }

        static bool IsInDelayedInvoke;
        static GameObject ALTAR;
        static GameObject ChangeClassEffect;

        /// <summary>
        /// Creates a blank white world-text label under DamageText at the given position. Adding it
        /// to m_worldTexts hands it to DamageText's own per-frame handling, and nothing is
        /// returned, so the caller keeps no reference to the label.
        /// </summary>
        static void CreateWorldText(Vector3 position)
        {
            DamageText.WorldTextInstance worldTextInstance = new DamageText.WorldTextInstance
            {
                m_worldPos = position,
                m_gui = UnityEngine.Object.Instantiate<GameObject>(DamageText.instance.m_worldTextBase, DamageText.instance.transform)
            };

            RectTransform rectTransform = worldTextInstance.m_gui.GetComponent<RectTransform>();
            // Doubles both components of the lower-left offset; for example (-10, -5) becomes
            // (-20, -10).
            rectTransform.offsetMin *= 2f;
            worldTextInstance.m_textField = worldTextInstance.m_gui.GetComponent<Text>();
            DamageText.instance.m_worldTexts.Add(worldTextInstance);
            worldTextInstance.m_textField.color = Color.white;
            worldTextInstance.m_textField.fontSize = 25;
            worldTextInstance.m_textField.text = "";
            worldTextInstance.m_timer = -2f;
        }

        static int CurrentChoosenButton;
        /// <summary>
        /// Loads the extra clips from the bundle under the same names that FillReplacementMaps
        /// refers to. It needs asset to be loaded and ExternalAnimations to be created already.
        /// Dictionary.Add throws on a repeat key, so this may only run once.
        /// </summary>
        private void LoadExternalAnimations()
        {
            // Unity's LoadAsset returns null for a missing name. That null would be stored here
            // and only fail later, when BuildOverrideController calls Instantiate on it.
            ExternalAnimations.Add("DwarfMage_wolf", asset.LoadAsset<AnimationClip>("DwarfMage_wolf"));
            ExternalAnimations.Add("DwarfMage_skoll", asset.LoadAsset<AnimationClip>("DwarfMage_skoll"));
            ExternalAnimations.Add("DwarfMage_fenringNaested", asset.LoadAsset<AnimationClip>("DwarfMage_fenringNaested"));
            ExternalAnimations.Add("DwarfMage_flying_bird_gib", asset.LoadAsset<AnimationClip>("DwarfMage_flying_bird_gib"));
            ExternalAnimations.Add("DwarfMage_hare", asset.LoadAsset<AnimationClip>("DwarfMage_hare"));
            ExternalAnimations.Add("DwarfMage_greydwarf_brute2", asset.LoadAsset<AnimationClip>("DwarfMage_greydwarf_brute2"));
            ExternalAnimations.Add("DwarfMage_fenring", asset.LoadAsset<AnimationClip>("DwarfMage_fenring"));
            ExternalAnimations.Add("DwarfMage_boar", asset.LoadAsset<AnimationClip>("DwarfMage_boar"));
            ExternalAnimations.Add("DwarfMage_deer", asset.LoadAsset<AnimationClip>("DwarfMage_deer"));
            ExternalAnimations.Add("DwarfMage_troll", asset.LoadAsset<AnimationClip>("DwarfMage_troll"));
            ExternalAnimations.Add("DwarfMage_draugr", asset.LoadAsset<AnimationClip>("DwarfMage_draugr"));
            ExternalAnimations.Add("DwarfMage_neck", asset.LoadAsset<AnimationClip>("DwarfMage_neck"));
            ExternalAnimations.Add("DwarfMage_lox", asset.LoadAsset<AnimationClip>("DwarfMage_lox"));
            ExternalAnimations.Add("DwarfMage_serpent", asset.LoadAsset<AnimationClip>("DwarfMage_serpent"));
            ExternalAnimations.Add("DwarfMage_bat", asset.LoadAsset<AnimationClip>("DwarfMage_bat"));
            ExternalAnimations.Add("DwarfMage_ulv", asset.LoadAsset<AnimationClip>("DwarfMage_ulv"));
            ExternalAnimations.Add("DwarfMage_drake", asset.LoadAsset<AnimationClip>("DwarfMage_drake"));
            ExternalAnimations.Add("DwarfMage_seeker", asset.LoadAsset<AnimationClip>("DwarfMage_seeker"));
            // Runs last, so every name the maps refer to is already a key in ExternalAnimations.
            FillReplacementMaps();
        }
        /// <summary>
        /// Builds an override controller from baseController, swapping every clip whose name is a
        /// key in clipMap for a fresh copy of the mapped external clip. A key whose mapped name is
        /// missing from ExternalAnimations throws KeyNotFoundException, so LoadExternalAnimations
        /// must have loaded the clips first.
        /// </summary>
        public static RuntimeAnimatorController BuildOverrideController(Dictionary<string, string> clipMap, RuntimeAnimatorController baseController)
        {
            // Wraps the base controller. animationClips lists every clip in it, and each one is
            // paired with an override below.
            var runtimeAnimatorController = new AnimatorOverrideController(baseController);

            List<KeyValuePair<AnimationClip, AnimationClip>> overrideClips = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // Unmapped clips are paired with themselves, so ApplyOverrides leaves them as they are
            // and only the mapped names change.
            foreach (var animationClip in runtimeAnimatorController.animationClips)
            {
                string key = animationClip.name;
                if (clipMap.ContainsKey(key))
                {
                    // Copies the clip, so controllers built from maps that share a clip do not
                    // share one clip object. For example, map 3 sends "Attack1" to
                    // ExternalAnimations["DwarfMage_draugr"], and that controller gets its own
                    // clone.
                    AnimationClip newClip = (AnimationClip)UnityEngine.Object.Instantiate(MagicOverhaul.ExternalAnimations[clipMap[key]]);
                    overrideClips.Add(new KeyValuePair<AnimationClip, AnimationClip>(animationClip, newClip));
                }
                else
                {
                    overrideClips.Add(new KeyValuePair<AnimationClip, AnimationClip>(animationClip, animationClip));
                }
            }
            // Applies the whole list in one call rather than one override at a time.
            runtimeAnimatorController.ApplyOverrides(overrideClips);
            return runtimeAnimatorController;
        }
        /// <summary>
        /// Replaces every slot with a new dictionary, so a second call resets the class maps.
        /// debugFly is not reset, though, so a second call throws ArgumentException on its first
        /// repeated Add.
        /// </summary>
        private static void FillReplacementMaps()
        {
            int i = 0;
            // Covers slot 0 as well, which no entry below fills.
            while (i < replacementMaps.Length)
            {
                replacementMaps[i] = new Dictionary<string, string>();
                i++;
            }
            
            
            // The index is the class number. For class 1, the "JumpForward" clip becomes a copy of
            // DwarfMage_deer. Keys must be distinct within one map because Add throws on a repeat,
            // but values may repeat across maps; DwarfMage_hare, for example, is used by several
            // classes.
            replacementMaps[1].Add("IdleCombatMove_TurnRight", "DwarfMage_fenring");
            replacementMaps[1].Add("JumpForward", "DwarfMage_deer");
            replacementMaps[1].Add("Attack1", "DwarfMage_troll");

            replacementMaps[2].Add("IdleCombatMove_Right", "DwarfMage_fenringNaested");
            replacementMaps[2].Add("IdleCombatMove_Left", "DwarfMage_flying_bird_gib");
            replacementMaps[2].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");
            
            replacementMaps[3].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");
            replacementMaps[3].Add("Attack1", "DwarfMage_draugr");

            replacementMaps[4].Add("IdleCombatMove_Right", "DwarfMage_wolf");

            replacementMaps[5].Add("IdleCombatMove_Right", "DwarfMage_greydwarf_brute2");
            replacementMaps[5].Add("JumpBackward", "DwarfMage_skoll");
            replacementMaps[5].Add("Attack1", "DwarfMage_draugr");

            replacementMaps[6].Add("IdleCombatMove_Right", "DwarfMage_greydwarf_brute2");
            replacementMaps[6].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");
            replacementMaps[6].Add("IdleCombatMove_Left", "DwarfMage_fenringNaested");

            replacementMaps[7].Add("Attack1", "DwarfMage_draugr");
            replacementMaps[7].Add("IdleCombatMove_Left", "DwarfMage_neck");
            replacementMaps[7].Add("IdleCombatMove_Right", "DwarfMage_fenringNaested");

            replacementMaps[8].Add("IdleCombatMove_Right", "DwarfMage_fenringNaested");
            replacementMaps[8].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");

            replacementMaps[9].Add("IdleCombatMove_Right", "DwarfMage_flying_bird_gib");
            replacementMaps[9].Add("Attack2", "DwarfMage_greydwarf_brute2");
            replacementMaps[9].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");

            replacementMaps[10].Add("IdleCombatMove_Right", "DwarfMage_flying_bird_gib");
            replacementMaps[10].Add("IdleCombatMove_TurnLeft", "DwarfMage_hare");
            replacementMaps[10].Add("Attack2", "DwarfMage_fenringNaested");

            // Keys are clip names in the base controller, and values must be keys that
            // LoadExternalAnimations added to ExternalAnimations.
            debugFly.Add("Standing Idle", "DwarfMage_serpent");
            debugFly.Add("JumpForward", "DwarfMage_bat");
            debugFly.Add("Flying", "DwarfMage_lox");
            debugFly.Add("Attack1", "DwarfMage_lox");
            debugFly.Add("Flying 0", "DwarfMage_bat");
            debugFly.Add("Rooted Permanent", "DwarfMage_lox");
            debugFly.Add("Sleep", "DwarfMage_lox");
            debugFly.Add("Sleep Resting", "DwarfMage_lox");
            debugFly.Add("Run", "DwarfMage_bat");
            debugFly.Add("IdleCombatMove_Left", "DwarfMage_ulv");
            debugFly.Add("IdleCombatMove_Right", "DwarfMage_drake");
            debugFly.Add("Attack2", "DwarfMage_seeker");
        }

        /// <summary>
        /// Chooses the local player's controller and tells every peer in the session which set to
        /// use. The packet holds the player's ZDOID and then an int: 100 while debug flying,
        /// otherwise the class number. Receivers must read both fields in that order.
        /// </summary>
        private static void FlyCheckMethod()
        {
            // Null when there is no local player, and then the m_debugFly read below throws
            // NullReferenceException, so this may only be called in game.
            Player player = Player.m_localPlayer;
            
            if (player.m_debugFly)
            {
                // Both branches send the same layout: the ZDOID first, then one int. The shown
                // class maps use 1 to 10, so the marker 100 is told apart from those.
                ZPackage zpackagedebug = new ZPackage();
                zpackagedebug.Write(Player.m_localPlayer.GetZDOID());
                zpackagedebug.Write(100);

                // Receivers must register the RPC name "sender_VFX" exactly, or the packet is not
                // handled.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "sender_VFX", new object[]
                {
                    zpackagedebug
                });

                // Unlike the class branch, this one sets no ChangeClass trigger; only the
                // controller is swapped.
                player.m_animator.runtimeAnimatorController = CustomDebugFly;
            }
            else
            {

                ZPackage zpackageclass = new ZPackage();
                zpackageclass.Write(Player.m_localPlayer.GetZDOID());
                zpackageclass.Write((int)CurrentClass);

                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "sender_VFX", new object[]
                {
                    zpackageclass
                });

                // An out-of-range class value throws IndexOutOfRangeException here, after the
                // packet has already gone out to peers.
                player.m_animator.runtimeAnimatorController = ClassControllers[(int)CurrentClass];
                // Set after the controller swap because assigning a new controller resets the
                // animator's parameters, and a trigger set before the swap would be lost.
                player.m_zanim.SetTrigger("ChangeClass");
            }
        }
    }
}
