/*
 * Adds a build-hammer altar to the game's scene and spreads the server's magic settings to every
 * peer. When ZNetScene wakes, the altar prefab is registered and clients hook up two routed RPCs.
 * One applies received JSON settings, and the other swaps another player's animator controller.
 * The player's stored class is copied into their network object when they become the local player.
 * The altar opens the class window, and a draggable window shows per-class levels and experience
 * from MagicSkillData.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MagicOverhaul;

internal partial class MagicOverhaul : BaseUnityPlugin
{
    internal partial class CustomClassOptions
    {
        public CustomClassOptions()
        {
            // One Options slot per Class enum value, indexed by the value's int; the slots stay
            // null until something fills them.
            CLASS = new Options[Enum.GetValues(typeof(Class)).Length];
        }

        internal class Options
        {
            /// <summary>
            /// Each per-ability array holds four entries, so index 0 to 3 addresses one of a
            /// class's four abilities.
            /// </summary>
            public Options()
            {
                Manacost = new int[4];
                Cooldowns = new int[4];
                Values = new float[4];
                icons = new Sprite[4];
                DelayedAnimation = new string[4];
                DelayedInvoke = new float[4];
                description = new string[4];
            }

            public string Name;
            public bool IsEnabled;
            public string Color;
            public int[] Manacost;
            public int[] Cooldowns;
            public float[] Values;
            public Sprite[] icons;
            public string[] DelayedAnimation;
            public float[] DelayedInvoke;
            public string[] description;
            public float EXTERNALVALUE;
            public string NeededItemPrefab;
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    internal abstract class MainZnet
    {
        /// <summary>
        /// Registers the altar in both the prefab list and the hash lookup, so it can be found by
        /// name over the network, then offers it as a Hammer build piece.
        /// </summary>
        private static void Postfix(ZNetScene __instance)
        {
            if (__instance == null) return;
            __instance.m_prefabs.Add(ALTAR);

            __instance.m_namedPrefabs.Add(ALTAR.name.GetStableHashCode(), ALTAR);

            var table = ZNetScene.instance.GetPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            // The Contains check keeps a repeated Awake from listing the altar twice in the build
            // menu.
            if (!table.m_pieces.Contains(ALTAR)) table.m_pieces.Add(ALTAR);
        }
    }

    /// <summary>
    /// Priority.Last makes this postfix run after other postfixes on RPC_PeerInfo.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
    internal abstract class ZnetSyncJson
    {
        private static void Postfix(ZNet __instance)
        {
            // Only the server pushes its JSON settings; the routed call reaches connected peers,
            // and AcceptServerMagicSettings with sender 0 applies the same package locally.
            if (!__instance.IsServer()) return;

            var pkg = new ZPackage();
            // True keeps the altar in the build list (AcceptServerMagicSettings).
            pkg.Write(true);
            pkg.Write(JsonData);
            __instance.m_routedRpc.InvokeRoutedRPC(ZRoutedRpc.Everybody, "sendConfig", pkg);
            // The routed call has already read through the package, so it is rewound for the local
            // handler to read the flag and JSON from the start.
            pkg.SetPos(0);
            AcceptServerMagicSettings(0L, pkg);
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    private abstract class ZrouteMethodsClient
    {
        private static void Postfix(ZNetScene __instance)
        {
            // Only a dedicated server skips this, so a listen server that hosts and plays still
            // registers the handlers.
            if (ZNet.instance.IsServer() && ZNet.instance.IsDedicated()) return;

            ZRoutedRpc.instance.Register("sender_VFX", new Action<long, ZPackage>(ChangeOtherPlayerAnimator));
            ZRoutedRpc.instance.Register("sendConfig", new Action<long, ZPackage>(AcceptServerMagicSettings));
        }

        /// <summary>
        /// The package holds the target player's ZDOID and then an int. Any int other than 100 is
        /// cast to Class and selects that entry of ClassControllers, while 100 selects
        /// CustomDebugFly. Nothing happens if the object is not found or has no Player.
        /// </summary>
        private static void ChangeOtherPlayerAnimator(long sender, ZPackage pkg)
        {
            var playerId = pkg.ReadZDOID();
            var classIndex = pkg.ReadInt();
            if (classIndex != 100)
            {
                var playerClass = (Class)classIndex;
                var selectedPlayer = ZNetScene.instance.FindInstance(playerId);
                if (selectedPlayer && selectedPlayer.GetComponent<Player>())
                {
                    selectedPlayer.GetComponent<Player>().m_animator.runtimeAnimatorController =
                        ClassControllers[(int)playerClass];
                }

                return;
            }

            var otherPlayer = ZNetScene.instance.FindInstance(playerId);
            if (otherPlayer && otherPlayer.GetComponent<Player>())
            {
                otherPlayer.GetComponent<Player>().m_animator.runtimeAnimatorController = CustomDebugFly;
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetLocalPlayer))]
    private abstract class SaveInfoInsidePlayerZDO
    {
        private static void Postfix()
        {
            // The class chosen at the altar is kept with the player's data; it is read back first.
            if (Player.m_localPlayer.m_knownTexts.TryGetValue(RuntimeSupport.HiddenStrings.MoveWriter(42730), out var classIndex))
            {
                CurrentClass = (Class)int.Parse(classIndex);
                UIHandler.RefreshClass();
            }
            // Writing the class into the player's ZDO lets other clients read it from the synced
            // object under this key.
            Player.m_localPlayer.m_nview.m_zdo.Set("MagicOverhaul_Class", (int)CurrentClass);
        }
    }

    /// <summary>
    /// Holds the same per-class values as Options; mainData looks these up by the Class name as a
    /// string.
    /// </summary>
    internal class ClassData
    {
        public ClassData()
        {
        }

        public string ClassNAME;
        public int[] Cooldowns;
        public int[] Manacost;
        public Sprite[] sprite;
        public string[] description;
        public float[] values;
        public string color;
        public float[] DelayedInvoke;
        public string[] DelayedAnimation;
        public float EXTERNALVALUE;
        public bool IsEnabled;
        public string NeededItem;
    }

    internal class AltarClass : MonoBehaviour, Interactable, Hoverable
    {
        public bool Interact(Humanoid user, bool hold)
        {
            // The altar counts as used only when IsOpen returns false; then Open
            // runs and the interaction is consumed.
            if (!AtlasHandler.IsOpen())
            {
                AtlasHandler.Open();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returning false means no item can be used on the altar.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        public string GetHoverText()
        {
            return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>]") + " " +
                   _magicLocalization["altar_hover"];
        }

        public string GetHoverName()
        {
            return "";
        }
    }

    internal class DragUI2 : MonoBehaviour, IDragHandler, IEventSystemHandler
    {
        public RectTransform dragRect;

        private void Awake()
        {
            dragRect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// The move is applied only if the new anchored position stays in bounds. On a 1920×1080
        /// screen, x must lie between 180 and 1770 and y between 50 and 1023. Otherwise the drag
        /// step is dropped and the window stays put.
        /// </summary>
        public void OnDrag(PointerEventData data)
        {
            var pos = dragRect.anchoredPosition + data.delta;
            var flag = pos.x > 180f && pos.y > 50f && pos.x < Screen.width - 150 &&
                       pos.y < Screen.height - 57;
            if (flag)
                dragRect.anchoredPosition = dragRect.anchoredPosition + data.delta;
        }
    }

    private static class SkillManagerUI
    {
        private static GameObject UI;
        private static readonly Transform[] Panels = new Transform[10];
        private static readonly Text[] BarLevel = new Text[10];
        private static readonly Image[] LevelSlider = new Image[10];
        private static readonly Image[] ExpSlider = new Image[10];

        public static bool IsOpen()
        {
            return UI && UI.activeSelf;
        }

        /// <summary>
        /// Must run after mainData is loaded, since each of the ten panels reads the name and
        /// colour of Class values 1 through 10. Panel i+1 maps to Class i+1.
        /// </summary>
        public static void Build()
        {
            UI = Instantiate(asset.LoadAsset<GameObject>("Skill_UI"));
            UI.transform.Find("Main").gameObject.AddComponent<DragUI2>();
            DontDestroyOnLoad(UI);
            for (var i = 0; i < 10; i++)
            {
                var @class = (Class)(i + 1);
                var t = Panels[i] = UI.transform.Find("Panel" + (i + 1));
                var text = mainData[@class.ToString()].ClassNAME;
                // Names are cut to seven characters to fit the panel, so "Elementalist" shows as
                // "Element".
                if (text.Length > 7) text = text.Substring(0, 7);
                t.Find("Name").GetComponent<Text>().text = text;
                // The stored colour has no leading '#', so one is added before parsing. The parsed
                // colour tints both the name and the level bar.
                ColorUtility.TryParseHtmlString(
                    "#" + mainData[@class.ToString()].color, out var val);
                t.Find("Name").GetComponent<Text>().color = val;
                LevelSlider[i] = t.Find("Level/Slider").GetComponent<Image>();
                ExpSlider[i] = t.Find("EXP/Slider").GetComponent<Image>();
                BarLevel[i] = t.Find("Level").GetComponent<Text>();
                LevelSlider[i].color = val;
            }

            UI.SetActive(false);
        }

        public static void Close()
        {
            UI.SetActive(false);
        }

        public static void Open()
        {
            for (var i = 0; i < 10; i++)
            {
                var @class = (Class)(i + 1);
                var level = MagicSkillData[@class.ToString()].Level;
                var exp = MagicSkillData[@class.ToString()].CurrentExp;
                BarLevel[i].text = "" + level;
                // The level bar fills over 0 to 100, so level 25 gives 0.25. The exp bar is the
                // share of the current level's requirement, so 50 of 200 gives 0.25.
                LevelSlider[i].fillAmount = level / 100f;
                ExpSlider[i].fillAmount = exp / SkillLevelData.NeededEXP[level];
            }

            UI.SetActive(true);
        }
    }

    private static class SkillLevelData
    {
        public static float StartEXP = 0;
        /// <summary>
        /// Indexed by level; it needs an entry for every level that MagicSkillData can hold, or
        /// Open fails on the lookup.
        /// </summary>
        public static float[] NeededEXP;
    }

    internal partial class SkillData
    {
        public int Level;
        public float CurrentExp;
    }
}
