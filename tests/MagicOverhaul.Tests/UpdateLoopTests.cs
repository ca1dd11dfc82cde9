using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>The plugin's Update: casting on a hotkey, rebinding a hotkey, the skill panel.</summary>
public class UpdateLoopTests : World
{
    /// <summary>
    /// Holds every slot the plugin cast through SpellUse, in the order cast; the tests compare it
    /// against the slots they expect.
    /// </summary>
    readonly List<int> used = new List<int>();

    public UpdateLoopTests()
    {
        Set("CurrentClass", Plugin.Class.Mage);
        Static("UIHandler", "Show");
        // SpellUse is replaced with a recorder, so a cast only appends its slot and no spell
        // effect runs.
        Set("SpellUse", (Action<int>)used.Add);
    }

    static void Press(KeyCode key)
    {
        // The key is down for exactly one frame, so Update sees one press; releasing it keeps the
        // next Press from meeting a key still held.
        Input.SetKey(key, true);
        Engine.Frame();
        Input.SetKey(key, false);
    }

    [Fact]
    public void HotkeyCastsTheSpellInItsSlot()
    {
        Press(KeyCode.C);
        Assert.Equal(new[] { 1 }, used);
    }

    [Fact]
    public void CastIsRefusedOnCooldownOrShortOfEnergy()
    {
        // Slot 0 is still cooling down for 5 s. The test takes 10 energy to be below the cost of
        // the spell on T.
        Cooldowns[0] = 5f;
        Press(KeyCode.Z);
        Energy = 10f;
        Press(KeyCode.T);
        Assert.Empty(used);
    }

    [Fact]
    public void ActiveSpellIsSwitchedOffWithoutEnergy()
    {
        // An active spell on slot 3 is switched off by its key even at zero energy, so the press
        // still reaches SpellUse.
        EnergyUse[3] = true;
        Energy = 0f;
        Press(KeyCode.H);
        Assert.Equal(new[] { 3 }, used);
    }

    [Fact]
    public void DelayedCastPlaysItsAnimationAndFiresAfterItsWait()
    {
        Data(Plugin.Class.Mage).DelayedInvoke[0] = 0.5f;
        Data(Plugin.Class.Mage).DelayedAnimation[0] = "cast";
        Press(KeyCode.Z);
        Assert.Contains("cast", Me.m_zanim.m_triggers);
        Assert.Empty(used);
        Assert.True(Get<bool>("IsInDelayedInvoke"));

        // At the default 0.02 s step this is 25 frames, which is just long enough for the 0.5 s
        // wait.
        Frames(0.5f);
        Assert.Equal(new[] { 0 }, used);
        Assert.False(Get<bool>("IsInDelayedInvoke"));
    }

    [Fact]
    public void AltModifierIsNeededWhenSet()
    {
        Get<ConfigEntry<bool>>("UseAltHotkey").Value = true;
        Press(KeyCode.Z);
        Assert.Empty(used);

        // Alt stays held through the whole press, so Update sees the modifier and the hotkey in
        // the same frame.
        Input.SetKey(KeyCode.LeftAlt, true);
        Press(KeyCode.Z);
        Input.SetKey(KeyCode.LeftAlt, false);
        Assert.Equal(new[] { 0 }, used);
    }

    [Fact]
    public void RebindStoresTheNextKeyInTheHotkeySetting()
    {
        var altar = Static<GameObject>("AtlasHandler", "UI").transform;
        // Set_button rebinds slot index 2, which is saved as "Spell 3".
        altar.Find("Set_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(Static<bool>("AtlasHandler", "IsHotkeyChange"));

        Press(KeyCode.J);
        Assert.Equal(KeyCode.J, Get<ConfigEntry<KeyCode>[]>("SpellHotkey")[2].Value);
        Assert.False(Static<bool>("AtlasHandler", "IsHotkeyChange"));
        // The key that ends a rebind casts nothing.
        Assert.Empty(used);
        Assert.Contains("Spell 3 = J", File.ReadAllText(Path.Combine(BepInEx.Paths.GameRootPath, "MagicOverhaul.cfg")));
        Assert.Equal("$MO_hotkey_button_text_placeholder 3: J", altar.Find("Level_3/Key").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void EscapeCancelsARebind()
    {
        // Escape ends the rebind without storing Escape, so slot 0 keeps its default Z.
        Static<GameObject>("AtlasHandler", "UI").transform.Find("Skip_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Press(KeyCode.Escape);
        Assert.False(Static<bool>("AtlasHandler", "IsHotkeyChange"));
        Assert.Equal(KeyCode.Z, Get<ConfigEntry<KeyCode>[]>("SpellHotkey")[0].Value);
    }

    [Fact]
    public void SkillPanelOpensWithLevelsAndClosesOnItsKeyOrEscape()
    {
        Skill(Plugin.Class.Mage).Level = 50;
        Press(KeyCode.K);
        var panel = Static<GameObject>("SkillManagerUI", "UI");
        Assert.True(panel.activeSelf);
        Assert.Equal("50", panel.transform.Find("Panel2/Level").GetComponent<UnityEngine.UI.Text>().text);
        // The fill is level / 100, so level 50 gives 0.5.
        Assert.Equal(0.5f, panel.transform.Find("Panel2/Level/Slider").GetComponent<UnityEngine.UI.Image>().fillAmount);

        // While the panel is open, hotkeys cast nothing.
        Press(KeyCode.C);
        Assert.Empty(used);
        Press(KeyCode.K);
        Assert.False(panel.activeSelf);
        // The panel is reopened so that Escape has something to close.
        Press(KeyCode.K);
        Press(KeyCode.Escape);
        Assert.False(panel.activeSelf);
    }
}
