/*
 * Drives the buttons of a class-selection window and a hotkey-rebind mode. The three slot handlers
 * enter rebind mode by setting IsHotkeyChange, passing PressAnyKey with true to Bridge.SetParams
 * and recording a slot number in CurrentChoosenButton. FinishRebind undoes that and refreshes the
 * hotkey labels. Paging moves ChooseClass within the bounds of the Class values and redraws
 * through ShowChosenClass and ColorPageArrows. AcceptChosenClass may charge an item before it
 * commits ChooseClass into CurrentClass and spreads the change to the animator, the player's ZDO,
 * a routed RPC and m_knownTexts. A nested coroutine and a small type filter sit beside the
 * handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using RuntimeSupport;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        private abstract partial class AtlasHandler
        {
            /// <summary>
            /// Starts rebinding hotkey slot 1. It sets IsHotkeyChange, passes the PressAnyKey
            /// lookup with true to Bridge.SetParams, and stores 1 in CurrentChoosenButton.
            /// FinishRebind later reverses each of these steps.
            /// </summary>
            private static void RebindSlot1()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                IsHotkeyChange = true;
                Bridge.SetParams(global::Config.SetParams(PressAnyKey, global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                CurrentChoosenButton = 1;
            }
            /// <summary>
            /// Same as RebindSlot1 but records slot 2; only CurrentChoosenButton differs between
            /// these three handlers.
            /// </summary>
            private static void RebindSlot2()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                IsHotkeyChange = true;
                Bridge.SetParams(global::Config.SetParams(PressAnyKey, global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                CurrentChoosenButton = 2;
            }
            /// <summary>
            /// Same as RebindSlot1 but records slot 3.
            /// </summary>
            private static void RebindSlot3()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                IsHotkeyChange = true;
                Bridge.SetParams(global::Config.SetParams(PressAnyKey, global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                CurrentChoosenButton = 3;
            }
            /// <summary>
            /// Ends rebind mode by reversing the slot handlers: IsHotkeyChange becomes false and
            /// PressAnyKey gets false. CurrentChoosenButton goes to -1, which is the value meaning
            /// no slot is chosen. Both label refreshes run after this state is cleared, so they
            /// read the final values.
            /// </summary>
            public static void FinishRebind()
            {
                Algo.SetParams(_thistype.Config, Algo.CustomizeSingleton);
                IsHotkeyChange = false;
                Bridge.SetParams(global::Config.SetParams(PressAnyKey, global::Config.MoveProperty), false, Bridge.ConnectIndexer);
                CurrentChoosenButton = -1;
                RefreshHotkeyLabels();
                UIHandler.RefreshHotkeyLabels();
            }
            /// <summary>
            /// Flips UseAltHotkey.Value, then gives two children of AltKeyButton opposite booleans,
            /// so exactly one of them gets true. For example, after toggling to true, the child
            /// looked up with the first key gets true and the other gets false. Toggling back swaps
            /// them.
            /// </summary>
            private static void ToggleAltHotkey()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                UseAltHotkey.Value = !UseAltHotkey.Value;
                Algo.SetParams(_thistype.Config, Algo.CustomizeSingleton);
                if (UseAltHotkey.Value)
                {
                    Bridge.SetParams(global::Config.SetParams(Map.SetParams(AltKeyButton, RuntimeSupport.HiddenStrings.MoveWriter(45554), Map.LogoutProperty), global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                    Bridge.SetParams(global::Config.SetParams(Map.SetParams(AltKeyButton, RuntimeSupport.HiddenStrings.MoveWriter(45566), Map.LogoutProperty), global::Config.MoveProperty), false, Bridge.ConnectIndexer);
                }
                else
                {
                    Bridge.SetParams(global::Config.SetParams(Map.SetParams(AltKeyButton, RuntimeSupport.HiddenStrings.MoveWriter(45554), Map.LogoutProperty), global::Config.MoveProperty), false, Bridge.ConnectIndexer);
                    Bridge.SetParams(global::Config.SetParams(Map.SetParams(AltKeyButton, RuntimeSupport.HiddenStrings.MoveWriter(45566), Map.LogoutProperty), global::Config.MoveProperty), true, Bridge.ConnectIndexer);
                }
            }
            /// <summary>
            /// Confirms the chosen class. It only proceeds when the chosen class differs from the
            /// current one, IsDrainingEnergy returns false, and that class's IsEnabled is set. In
            /// every other case it returns without changing anything.
            /// </summary>
            private static void AcceptChosenClass()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                bool requiredItem;
                if (ChooseClass != CurrentClass)
                {
                    if (UIHandler.IsDrainingEnergy())
                    {
                        requiredItem = false;
                    }
                    else
                    {
                        // mainData is keyed by the enum name string, so every Class value needs an
                        // entry or this lookup fails.
                        requiredItem = mainData[ChooseClass.ToString()].IsEnabled;
                    }
                }
                else
                {
                    requiredItem = false;
                }
                if (!requiredItem)
                {
                    return;
                }

                Player player = Player.m_localPlayer;
                string neededItem = mainData[ChooseClass.ToString()].NeededItem;
                // The item check runs only when Template.SetParams returns true for neededItem.
                // Otherwise the class changes with no item step at all.
                if (Template.SetParams(neededItem, RuntimeSupport.HiddenStrings.MoveWriter(2808), Template.SetupIndexer))
                {
                    string itemName = null;
                    // itemName stays null if no prefab is found for neededItem or the prefab lacks
                    // an ItemDrop. In that case the item step is skipped and the class still
                    // changes.
                    GameObject itemPrefab = Page.SetParams(Attr.SetParams(Attr.CalculateParams), neededItem, Page.CompareParams);
                    if (itemPrefab != null)
                    {
                        ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
                        if (itemDrop != null)
                        {
                            itemName = itemDrop.m_itemData.m_shared.m_name;
                        }
                    }
                    if (itemName != null)
                    {
                        // When the value returned for itemName is zero or less, a centre message
                        // naming the item is shown and the window closes. The method returns
                        // before CurrentClass is touched, so the class stays as it was.
                        if (StatusParams.SetParams(ParserParams.SetParams(player, ParserParams.NewSingleton), itemName, StatusParams.InvokeSingleton) <= 0)
                        {
                            Order.SetParams(Order.FlushProperty).ShowMessage(MessageHud.MessageType.Center, Instance.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(45916), DicParams.SetParams(Listener.SetParams(Listener.ViewParams), itemName, DicParams.RemoveIndexer), RuntimeSupport.HiddenStrings.MoveWriter(45990), Instance.LoginParams));
                            Close();
                            return;
                        }
                        // Passes itemName and 1 for the local player, and this runs only after the
                        // check above has passed.
                        ConfigurationParams.SetParams(ParserParams.SetParams(player, ParserParams.NewSingleton), itemName, 1, ConfigurationParams.StartSingleton);
                    }
                }

                // CurrentClass is assigned before RefreshClass so that the refreshed UI reads the
                // new class.
                CurrentClass = ChooseClass;
                UIHandler.RefreshClass();
                Close();
                UnityEngine.Object.Instantiate<GameObject>(ChangeClassEffect, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                Algo.SetParams(_thistype.Config, Algo.CustomizeSingleton);
                // ClassControllers is indexed by the enum's integer value, so it needs one slot
                // for each Class value up to the highest chosen.
                Product.SetParams(player.m_animator, ClassControllers[(int)CurrentClass], Product.PrepareParams);
                // The class is stored as an int on the player's ZDO under a fixed key.
                ConfigurationParams.SetParams(player.m_nview.m_zdo, RuntimeSupport.HiddenStrings.MoveWriter(42188), (int)CurrentClass, ConfigurationParams.CalcSingleton);

                // The package holds a value taken from the local player, followed by the class
                // int, and is sent to ZRoutedRpc.Everybody. Whatever reads this package must read
                // the two values in that same order.
                ZPackage package = new ZPackage();
                Specification.SetParams(package, Producer.SetParams(Player.m_localPlayer, Producer.QueryParams), Specification.DisableParams);
                Interpreter.SetParams(package, (int)CurrentClass, Interpreter.InitParams);
                Configuration.SetParams(Worker.SetParams(Worker.StopParams), ZRoutedRpc.Everybody, RuntimeSupport.HiddenStrings.MoveWriter(2718), new object[] { package }, Configuration.RemoveParams);
                int classIndex = (int)CurrentClass;
                // classIndex is copied into a local because ParamsParams.SetParams takes it by
                // ref. Its string result is stored in the player's m_knownTexts.
                player.m_knownTexts[RuntimeSupport.HiddenStrings.MoveWriter(42730)] = ParamsParams.SetParams(ref classIndex, ParamsParams.CompareIndexer);
            }

            /// <summary>
            /// The upper bound is the Length of the array obtained for typeof(Class). If that array
            /// has 5 entries and ChooseClass is 4, next becomes 5 and the method returns without
            /// any change.
            /// </summary>
            private static void ShowNextClass()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                int next = (int)ChooseClass + 1;
                if (next >= Process.SetParams(Service.SetParams(typeof(Class).TypeHandle, Service.ConcatParams), Process.ResetParams).Length)
                {
                    return;
                }
                ChooseClass = (Class)next;
                ShowChosenClass();
                ColorPageArrows();
            }
            /// <summary>
            /// Stops at 0; at that index nothing changes or redraws.
            /// </summary>
            private static void ShowPreviousClass()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                int num = (int)ChooseClass;
                if (num <= 0)
                {
                    return;
                }
                num--;
                ChooseClass = (Class)num;
                ShowChosenClass();
                ColorPageArrows();
            }
            private static void OnExit()
            {
                Algo.SetParams(AUsrc, Algo.IncludeSingleton);
                Close();
            }
            /// <summary>
            /// Redraws the window for ChooseClass: name, level, colour, and four sprite and
            /// description pairs.
            /// </summary>
            public static void ShowChosenClass()
            {
                Dispatcher.SetParams(ClassName, mainData[ChooseClass.ToString()].ClassNAME, Dispatcher.PublishParams);
                Text obj = ClassLvl;
                // The class whose value is 0 gets empty level text. Every other class formats its
                // Level from MagicSkillData, which therefore needs an entry under the same enum
                // name.
                string lvl = ((ChooseClass != 0) ? (Instance.SetParams(_magicLocalization[RuntimeSupport.HiddenStrings.MoveWriter(46012)], RuntimeSupport.HiddenStrings.MoveWriter(46024), ParamsParams.SetParams(ref MagicSkillData[ChooseClass.ToString()].Level, ParamsParams.CompareIndexer), Instance.LoginParams)) : "");
                Dispatcher.SetParams(obj, lvl, Dispatcher.PublishParams);
                // A class whose IsEnabled is false has its name text overwritten with a fixed
                // string.
                if (!mainData[ChooseClass.ToString()].IsEnabled)
                {
                    Dispatcher.SetParams(ClassName, RuntimeSupport.HiddenStrings.MoveWriter(46032), Dispatcher.PublishParams);
                }
                Color foregroundColor = default;
                // The class's color entry is converted into foregroundColor, which is written
                // through ref. That colour then tints both the name and the level text.
                PageParams.SetParams(Registry.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(42492), mainData[ChooseClass.ToString()].color, Registry.PrepareIndexer), ref foregroundColor, PageParams.PublishSingleton);
                Importer.SetParams(ClassName, foregroundColor, Importer.TestParams);
                Importer.SetParams(ClassLvl, foregroundColor, Importer.TestParams);
                // Each class's sprite and description arrays in mainData need at least 4 entries
                // to match the four UI slots.
                for (int i = 0; i < 4; i++)
                {
                    RulesParams.SetParams(Sprites[i], mainData[ChooseClass.ToString()].sprite[i], RulesParams.SearchSingleton);
                    Dispatcher.SetParams(Description[i], mainData[ChooseClass.ToString()].description[i], Dispatcher.PublishParams);
                }
            }
            /// <summary>
            /// Green (0,1,0,1) marks an arrow that can still move and red (1,0,0,1) marks an end.
            /// With 5 values: index 0 gives next green and previous red, indexes 1 to 3 give both
            /// green, and index 4 gives next red and previous green.
            /// </summary>
            private static void ColorPageArrows()
            {
                int num = (int)ChooseClass;
                if (num == 0)
                {
                    Importer.SetParams(NextPage.GetComponent<Image>(), new Color(0f, 1f, 0f, 1f), Importer.TestParams);
                    Importer.SetParams(PrevoiusPage.GetComponent<Image>(), new Color(1f, 0f, 0f, 1f), Importer.TestParams);
                }
                else if (num < Process.SetParams(Service.SetParams(typeof(Class).TypeHandle, Service.ConcatParams), Process.ResetParams).Length - 1)
                {
                    Importer.SetParams(NextPage.GetComponent<Image>(), new Color(0f, 1f, 0f, 1f), Importer.TestParams);
                    Importer.SetParams(PrevoiusPage.GetComponent<Image>(), new Color(0f, 1f, 0f, 1f), Importer.TestParams);
                }
                else
                {
                    Importer.SetParams(NextPage.GetComponent<Image>(), new Color(1f, 0f, 0f, 1f), Importer.TestParams);
                    Importer.SetParams(PrevoiusPage.GetComponent<Image>(), new Color(0f, 1f, 0f, 1f), Importer.TestParams);
                }
            }
            /// <summary>
            /// ChooseClass is reset to CurrentClass, so the window always opens on the active class
            /// rather than the last one browsed.
            /// </summary>
            public static void Open()
            {
                Bridge.SetParams(UI, true, Bridge.ConnectIndexer);
                ChooseClass = CurrentClass;
                ShowChosenClass();
                SetCursorFree(true);
                ColorPageArrows();
            }
            /// <summary>
            /// Also ends any pending rebind by hiding PressAnyKey and clearing IsHotkeyChange.
            /// CurrentChoosenButton is left as it is and the labels are not refreshed.
            /// </summary>
            public static void Close()
            {
                Bridge.SetParams(global::Config.SetParams(PressAnyKey, global::Config.MoveProperty), false, Bridge.ConnectIndexer);
                IsHotkeyChange = false;
                Bridge.SetParams(UI, false, Bridge.ConnectIndexer);
                SetCursorFree(false);
            }
            /// <summary>
            /// Runs the two initialisation calls first, then sets the static defaults; ChooseClass
            /// starts at Class.NONE.
            /// </summary>
            static AtlasHandler()
            {
                RuntimeSupport.HiddenStrings.CalculateWriter();
                RuntimeState.AssetField();
                // Both arrays are created empty here. Their elements must be assigned before
                // ShowChosenClass runs.
                Sprites = new Image[4];
                Description = new Text[4];
                ChooseClass = Class.NONE;
            }
        }

        /// <summary>
        /// Coroutine state machine that waits until the end of the frame, then hides the player's
        /// visual and sets an animator bool to false. Both are skipped when the Context check on
        /// player fails.
        /// </summary>
        private sealed class HideVisualRoutine : IEnumerator<object>, IDisposable, IEnumerator
        {
            /// <summary>
            /// State values: 0 means not started, 1 means resume after the end-of-frame wait, and
            /// -1 means finished or currently running.
            /// </summary>
            private int state;

            private object current;
            /// <summary>
            /// Must be set by whoever creates the routine before Unity first calls MoveNext.
            /// </summary>
            public Player player;

            public MagicOverhaul owner;

            [System.Diagnostics.DebuggerHidden]
            void IDisposable.Dispose()
            {
            }

            /// <summary>
            /// The first call yields a WaitForEndOfFrame and moves to state 1. The second call does
            /// the hiding work once and returns false, which ends the coroutine. Any later call
            /// falls to default and also returns false.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        current = new WaitForEndOfFrame();
                        state = 1;
                        return true;
                    case 1:
                        state = -1;
                        // The visual and animator changes happen only when this Context check on
                        // player passes.
                        if (Context.SetParams(player, Context.ExcludeProperty))
                        {
                            Bridge.SetParams(player.m_visual, false, Bridge.ConnectIndexer);
                            GetterParams.SetParams(player.m_animator, RuntimeSupport.HiddenStrings.MoveWriter(41320), false, GetterParams.FlushIndexer);
                        }
                        return false;
                    default:
                        return false;
                }
            }

            object IEnumerator<object>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }

            /// <summary>
            /// Reset throws, so a finished routine cannot be restarted; a new instance is needed
            /// for each run.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void IEnumerator.Reset() => throw new NotSupportedException();

            object IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }
        }

        /// <summary>
        /// Holds one shared instance, created in the static constructor, that exposes a type
        /// filter.
        /// </summary>
        [Serializable]
        private sealed class ComponentTypes
        {
            public static readonly ComponentTypes Instance;
            public static Func<Type, bool> kt;

            static ComponentTypes()
            {
                RuntimeSupport.HiddenStrings.CalculateWriter();
                RuntimeState.AssetField();
                Instance = new ComponentTypes();
            }

            public ComponentTypes()
            {
                RuntimeSupport.HiddenStrings.CalculateWriter();
                RuntimeState.AssetField();
            }

            /// <summary>
            /// Returns true only when all three checks pass in order: the Struct check on type, an
            /// AlgoParams check of type against MonoBehaviour, and an AlgoParams check with IClass
            /// first and type second. The first check that fails returns false and skips the rest.
            /// </summary>
            internal bool IsClassComponent(Type type)
            {
                if (!Struct.SetParams(type, Struct.ManageSingleton))
                {
                    return false;
                }
                if (!AlgoParams.SetParams(type, Service.SetParams(typeof(MonoBehaviour).TypeHandle, Service.ConcatParams), AlgoParams.SelectSingleton))
                {
                    return false;
                }
                return AlgoParams.SetParams(Service.SetParams(typeof(IClass).TypeHandle, Service.ConcatParams), type, AlgoParams.CollectSingleton);
            }
        }
    }
}
