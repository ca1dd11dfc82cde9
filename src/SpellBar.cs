/*
 * Builds and runs an on-screen bar with four spell slots inside a panel that the player can drag
 * and resize, and it saves the panel's position and scale to the plugin config when a drag ends.
 * UIHandler creates the panel from an asset bundle once in Build and caches the image, text and
 * transform of each slot. It also subscribes to the plugin's cooldown, toggle and duration events
 * and starts the coroutine that manages energy. Build must run before Show, Hide, RefreshClass,
 * SpendEnergy or RefreshHotkeyLabels, because they all read the cached fields.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MagicOverhaul
{
	internal partial class MagicOverhaul : BaseUnityPlugin
	{
		internal partial class DragUI : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler
		{
			/// <summary>
			/// A move is accepted only if the new anchored position stays inside fixed margins on
			/// all four sides; otherwise the whole delta is dropped rather than clamped. For
			/// example, on a 1920-wide screen with x at 1760, a delta of 20 gives 1780, which is
			/// past 1770, so the panel does not move.
			/// </summary>
			public void OnDrag(PointerEventData eventData)
			{
				Vector2 position = dragRect.anchoredPosition + eventData.delta;
				
				bool inside = ((position.x > 180) &&
				(position.x < Screen.width - 150) &&
				(position.y > 50) &&
				(position.y < Screen.height - 57));

				if (inside)
				{
					dragRect.anchoredPosition += eventData.delta;
				}
			}

			public void OnEndDrag(PointerEventData eventData)
			{
				// The casts to int truncate any fractional part, so the saved position can differ
				// slightly from the live one.
				MagicOverhaul.UIx.Value = (int)dragRect.anchoredPosition.x;
				MagicOverhaul.UIy.Value = (int)dragRect.anchoredPosition.y;
				_thistype.Config.Save();
			}
		}

		internal class ResizePanel : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler
		{
			private RectTransform rectTransform;

			private void Awake()
			{
				rectTransform = GetComponent<RectTransform>();
			}

			public void OnDrag(PointerEventData eventData)
			{
				if (rectTransform == null)
				{
					return;
				}

				Vector3 localPosition = rectTransform.localScale;

				// The pointer delta is scaled per axis, so dragging 198 pixels right adds 1.0 to
				// the x scale and dragging 61 pixels up adds 1.0 to the y scale.
				localPosition += new Vector3(eventData.delta.x / 198, eventData.delta.y / 61, 0);

				// The scale can't go below 0.75 on either axis, and it has no upper limit.
				if (localPosition.x < 0.75f)
				{
					localPosition.x = 0.75f;
				}
				if (localPosition.y < 0.75f)
				{
					localPosition.y = 0.75f;
				}

				rectTransform.localScale = localPosition;
			}
			public void OnEndDrag(PointerEventData eventData)
			{
				MagicOverhaul.UIscaleX.Value = rectTransform.localScale.x;
				MagicOverhaul.UIscaleY.Value = rectTransform.localScale.y;
				_thistype.Config.Save();
			}
		}
		

		private abstract class UIHandler
		{
			private static GameObject UI;
			/// <summary>
			/// These arrays are indexed by slot 0 to 3, which map to the children named "SKILL (1)"
			/// to "SKILL (4)".
			/// </summary>
			private static Image[] Sprites = new Image[4];
			private static Image[] Cooldowns = new Image[4];
			private static Transform[] Cancel = new Transform[4];
			private static Text[] ManaValue = new Text[4];
			private static Image EnergyBar;

			public static bool[] EnergyUse = new bool[4];
			public static float Energy = 0;
			
			private static Text ClassName;
			
			public static Transform MAIN;

			public static Transform[] DurationBar = new Transform[4];
			public static bool[] DurationUse = new bool[4];

			/// <summary>
			/// The local player's status effects; without a player, none.
			/// </summary>
			public static SEMan SE_Man => Player.m_localPlayer ? Player.m_localPlayer.GetSEMan() : new SEMan(null);

			public static bool IsShown()
			{
				return UI == null ? false : UI.activeSelf;
			}

			public static void RefreshHotkeyLabels()
			{
				string label;
				Transform skillSlot;
				KeyCode keycode;
				int slot = 0;
				while (slot < 4)
				{
					keycode = MagicOverhaul.SpellHotkey[slot].Value;
					label = keycode.ToString().Replace("LvlBar", "").Replace("Image", "HealthImage");
					// Slot 0 reads "SKILL (1)", so the name is always one higher than the index.
					skillSlot = UI.transform.Find("SKILL (" + (slot + 1) + ")");
					skillSlot.Find("HOTKEY").GetComponent<Text>().text = label;
					slot++;
				}
				return;
			}
			public static void Build()
			{
				// This guard makes Build run only once, so events are subscribed and the energy
				// coroutine is started a single time.
				if (UI != null)
				{
					return;
				}

				UI = UnityEngine.Object.Instantiate(MagicOverhaul.asset.LoadAsset<GameObject>("MagicUI"));
				// The panel survives scene loads, so Build does not have to run again after a
				// scene change.
				UnityEngine.Object.DontDestroyOnLoad(UI);
				MAIN = UI.transform.Find("MAIN");
				MAIN.gameObject.AddComponent<DragUI>();
				MAIN.Find("RESIZE").gameObject.AddComponent<ResizePanel>();
				MAIN.GetComponent<RectTransform>().anchoredPosition = new Vector2(MagicOverhaul.UIx.Value, MagicOverhaul.UIy.Value);
				MAIN.GetComponent<RectTransform>().localScale = new Vector3(MagicOverhaul.UIscaleX.Value, MagicOverhaul.UIscaleY.Value, 1f);
				EnergyBar = UI.transform.Find("ENERGYBAR").GetComponent<Image>();
				ClassName = UI.transform.Find("CLASSNAME").GetComponent<Text>();
				// Energy starts full; SpendEnergy treats 100 as a full bar.
				Energy = 100f;

				int slot = 0;
				while (slot < 4)
				{
					var skill = UI.transform.Find("SKILL (" + (slot + 1) + ")");
					Sprites[slot] = skill.GetComponent<Image>();
					// This relies on the prefab's child order: child 0 is the cooldown overlay and
					// child 1 is the cancel marker.
					Cooldowns[slot] = skill.GetChild(0).GetComponent<Image>();
					Cancel[slot] = skill.GetChild(1);
					ManaValue[slot] = skill.Find("ManaBackground/MANA").GetComponent<Text>();
					DurationBar[slot] = skill.transform.Find("DurationBarBG/DurationBar");
					slot++;
				}

				MagicOverhaul.SpellCooldown += OnSpellCooldown;
				MagicOverhaul.SpellToggle += OnSpellToggle;
				MagicOverhaul.SpellDuration += OnSpellDuration;
				MagicOverhaul._thistype.StartCoroutine(MagicOverhaul._thistype.ManageEnergy(EnergyBar));
				RefreshHotkeyLabels();
				RefreshClass();
				// The panel starts hidden until Show is called.
				Hide();
			}

			public static void SpendEnergy(int cost)
			{
				// Energy is deducted only if the result stays at zero or above. For example, with
				// 30 energy and a cost of 40, nothing is taken, but the bar is still redrawn.
				bool enough = GetEnergy() - cost >= 0f;

				if (enough)
				{
					Energy -= cost;
				}

				EnergyBar.fillAmount = Mathf.Clamp01(Energy / 100f);
			}
			
			/// <summary>
			/// The class name, the colour, the slot sprites and the mana labels all come from the
			/// mainData entry for the current class, and every slot's DurationUse flag is cleared.
			/// </summary>
			public static void RefreshClass()
			{
				ClassName.text = MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].ClassNAME;

				Color color;
				ColorUtility.TryParseHtmlString("#" + MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].color, out color);
				EnergyBar.color = color;
				
				int index = 0;
				while (index < 4)
				{
					DurationBar[index].GetChild(0).GetComponent<Image>().color = color;
					Sprites[index].sprite = MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].sprite[index];
					ManaValue[index].text = MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].Manacost[index].ToString();
					DurationUse[index] = false;
					index++;
				}
				return;
			}

			private static void OnSpellCooldown(int index)
			{
				MagicOverhaul.MagicSkillData[MagicOverhaul.CurrentClass.ToString()].AddExp(10f);
				SpendEnergy(MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].Manacost[index]);
				// A new cooldown coroutine starts only when the slot is not already cooling down,
				// so casting again does not stack overlays. Experience and energy are still
				// applied on every call.
				if (CurrentCooldowns[index] <= 0f)
				{
					MagicOverhaul._thistype.StartCoroutine(MagicOverhaul._thistype.UpdateCooldown(index, Cooldowns[index]));
				}
				return;
				
			}
			
			
			private static void OnSpellToggle(int index, bool active)
			{
				// Turning a spell off hides its cancel marker and clears its drain flag. Turning
				// it on shows the marker and starts a drain coroutine with that slot's mana cost.
				if (!active)
				{
					Cancel[index].gameObject.SetActive(false);
					EnergyUse[index] = false;
					return;
				}
				Cancel[index].gameObject.SetActive(true);
				float Cost = MagicOverhaul.mainData[MagicOverhaul.CurrentClass.ToString()].Manacost[index];
				MagicOverhaul._thistype.StartCoroutine(MagicOverhaul._thistype.UpdateEnergyDrain(index, Cost, EnergyBar));
			}

			private static void OnSpellDuration(int index, bool active, int duration)
			{
				// An active event starts the duration bar coroutine; an inactive one only clears
				// the slot's DurationUse flag.
				if (active)
				{
					MagicOverhaul._thistype.StartCoroutine(MagicOverhaul._thistype.UpdateDurationBar(index, duration));
					return;
				}
				DurationUse[index] = false;
				return;
			}
			
			
			public static bool IsDrainingEnergy()
			{
				// This returns true as soon as any of the four slots is flagged as draining.
				if (EnergyUse[0])
				{
					return true;
				}
				if (EnergyUse[1])
				{
					return true;
				}
				if (EnergyUse[2])
				{
					return true;
				}
				if (EnergyUse[3])
				{
					return true;
				}
				return false;
			}

			public static float GetEnergy()
			{
				return Energy;
			}

			public static void Show()
			{
				// UI must already exist, so Build has to run first.
				UI.SetActive(true);
				return;
			}
			public static void Hide()
			{
				// Like Show, this needs Build to have run first; Build itself ends by calling
				// Hide.
				UI.SetActive(false);
				return;
			}
		}
	}
}
