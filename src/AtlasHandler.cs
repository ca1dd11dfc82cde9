/*
 * Loads a window prefab from the asset bundle once, caches its child widgets in static fields,
 * wires its buttons to handlers and fills its text from localization and hotkey config. Build must
 * run before anything that touches UI, and later calls return at once, so each field is assigned a
 * single time. Rebind handlers share state through IsHotkeyChange and CurrentChoosenButton, which
 * record that a key is awaited and for which of the four slots.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using static MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul;

internal partial class MagicOverhaul : BaseUnityPlugin
{
    private abstract partial class AtlasHandler
    {
        private static GameObject UI = null!;
        /// <summary>
        /// Sized five, but Build fills only indexes 0 to 3, so index 4 stays null.
        /// </summary>
        private static readonly Image[] Sprites = new Image[5];
        private static Text ClassName = null!;
        private static Text ClassLvl = null!;
        private static readonly Text[] Description = new Text[5];
        private static Button Exit = null!;
        private static Transform NextPage = null!;
        private static Transform PrevoiusPage = null!;
        private static Button AcceptClass = null!;
        private static Transform AltKeyButton = null!;
        private static Class ChooseClass;
        private static Transform PressAnyKey = null!;
        public static bool IsHotkeyChange;
        private static readonly Text LVLtext = null!;

        /// <summary>
        /// False until Build has built the window, so callers can check this before the
        /// window exists.
        /// </summary>
        public static bool IsOpen() => UI != null && UI.activeSelf;

        /// <summary>
        /// Needs Build to have set UI and SpellHotkey to hold at least four entries; it rewrites
        /// the "Key" label under each Level_1 to Level_4 child.
        /// </summary>
        private static void RefreshHotkeyLabels()
        {
            for (int i = 0; i < 4; ++i)
            {
                Transform equipment = UI.transform.Find($"Level_{i + 1}");
                KeyCode key = SpellHotkey[i].Value;
                // Stripping the KeyCode prefixes shortens the shown name, so Alpha3 becomes "3"
                // and Keypad5 becomes "5", while a key such as F1 stays unchanged.
                string value = key.ToString().Replace("Alpha", "")
                    .Replace("Keypad", "");

                equipment.Find("Key")
                    .GetComponent<Text>()
                    .text = string.Format("{0} {1}: {2}",
                        _magicLocalization["$MO_hotkey_button_text_placeholder"], i + 1, value);
            }
        }

        public static void Build()
        {
            // Without this guard a second call would create another window and attach every click
            // listener again, so one click would run its handler twice.
            if (UI != null)
            {
                return;
            }

            UI = Instantiate(asset.LoadAsset<GameObject>("Class Name"));
            ChangeClassEffect = asset.LoadAsset<GameObject>("player_done");
            // The window survives scene loads, which keeps the cached references and the
            // single-build guard valid for the whole session.
            DontDestroyOnLoad(UI);
            ClassName = UI.transform.Find("Class Name").GetComponent<Text>();
            ClassLvl = UI.transform.Find("Class name LVL").GetComponent<Text>();
            Exit = UI.transform.Find("Exit_Button")
                .GetComponent<Button>();
            NextPage = UI.transform.Find("NextPage");
            PrevoiusPage = UI.transform.Find("PrevoisoulyPage");
            AcceptClass = UI.transform.Find("SelectButton")
                .GetComponentInChildren<Button>();
            AltKeyButton = UI.transform.Find("StartKeyHotkey");
            PressAnyKey = UI.transform.Find("PressKeyText");

            Exit.onClick.AddListener(OnExit);
            PrevoiusPage.GetComponent<Button>().onClick.AddListener(ShowPreviousClass);
            NextPage.GetComponent<Button>().onClick.AddListener(ShowNextClass);
            AcceptClass.onClick.AddListener(AcceptChosenClass);
            AltKeyButton.GetComponent<Button>().onClick.AddListener(ToggleAltHotkey);
            UI.transform.Find("Feedback_button")
                .GetComponent<Button>().onClick.AddListener(ToggleFeedback);

            for (int i = 0; i < 4; ++i)
            {
                // Child paths are one-based (LVL1 to LVL4, Level_1 to Level_4) while the arrays
                // are zero-based, hence i + 1.
                Sprites[i] = UI.transform.Find($"LVL{i + 1}/LVL (1)")
                    .GetComponent<Image>();
                Description[i] = UI.transform.Find($"Level_{i + 1}/Text").GetComponent<Text>();
            }

            // Each of these four buttons maps to one hotkey slot, 0 to 3 in this order, whatever
            // its object name says.
            UI.transform.Find("Skip_button")
                .GetComponent<Button>().onClick.AddListener(RebindSlot0);
            UI.transform.Find("Change_button")
                .GetComponent<Button>().onClick.AddListener(RebindSlot1);
            UI.transform.Find("Set_button")
                .GetComponent<Button>().onClick.AddListener(RebindSlot2);
            UI.transform.Find("Visit_button")
                .GetComponent<Button>().onClick.AddListener(RebindSlot3);

            // Exactly one of the Alt and Default children is shown, matching the UseAltHotkey
            // setting at build time.
            if (UseAltHotkey.Value)
            {
                AltKeyButton.Find("Alt").gameObject.SetActive(true);
                AltKeyButton.Find("Default").gameObject.SetActive(false);
            }
            else
            {
                AltKeyButton.Find("Alt").gameObject.SetActive(false);
                AltKeyButton.Find("Default").gameObject.SetActive(true);
            }

            UI.transform.Find("Name text")
                .GetComponent<Text>()
                .text = _magicLocalization["$MO_gui_player_name"];
            UI.transform.Find("Class type")
                .GetComponent<Text>()
                .text = _magicLocalization["$MO_gui_player_class_name_text"];
            UI.transform.Find("Class name text")
                .GetComponent<Text>()
                .text = _magicLocalization["$MO_gui_player_class_name_text_placeholder"];

            // Labels are filled before Close, so the window starts hidden and IsOpen returns false
            // until it is opened again.
            RefreshHotkeyLabels();
            Close();
        }

        private static void ToggleFeedback()
        {
            // Plays the shared click sound before switching, so the sound plays whether the
            // feedback window opens or closes.
            AUsrc.Play();

            if (FeedbackUI.IsOpen())
            {
                FeedbackUI.Close();
            }
            else
            {
                FeedbackUI.Open();
            }
        }

        private static void RebindSlot0()
        {
            AUsrc.Play();
            // Sets the waiting-for-key flag, shows the "press any key" prompt and records slot 0
            // as the one to rebind.
            IsHotkeyChange = true;
            PressAnyKey.gameObject.SetActive(true);
            CurrentChoosenButton = 0;
        }
    }
}
