using System;
using UnityEngine;
using Xunit;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>The energy bar and the slots behind SpellCooldown, SpellToggle and SpellDuration.</summary>
public class EnergyTests : World
{
    /// <summary>
    /// Resolves the plugin's private SpellCooldown by name, so renaming it breaks every test that
    /// uses this.
    /// </summary>
    static Action<int> SpellCooldown => Get<Action<int>>("SpellCooldown");

    [Fact]
    public void CastCostIsTakenOnlyWhenEnergyCoversIt()
    {
        Set("CurrentClass", Plugin.Class.Mage);
        // From a full bar of 100 the cast leaves 70, so Mage slot 0 costs 30 here. It also grants
        // 10 Mage exp.
        SpellCooldown(0);
        Assert.Equal(70f, Energy);
        Assert.Equal(10f, Skill(Plugin.Class.Mage).CurrentExp);

        Energy = 20f;
        // The cooldown is cleared so only the energy check can refuse this cast: 20 is below the
        // cost of 30, and the bar stays at 20.
        Cooldowns[0] = 0f;
        SpellCooldown(0);
        Assert.Equal(20f, Energy);
    }

    [Fact]
    public void CooldownIsShortenedByClassLevelAndRunsOut()
    {
        Set("CurrentClass", Plugin.Class.Mage);
        Skill(Plugin.Class.Mage).Level = 10;
        SpellCooldown(0);
        // 30 s less (int)(30 × 10 × 0.5 %) = 29 s.
        Assert.InRange(Cooldowns[0], 28.9f, 29f);

        Frames(29.1f);
        Assert.Equal(0f, Cooldowns[0]);
    }

    [Fact]
    public void EnergyRegeneratesTenPerSecondUpToFull()
    {
        Energy = 50f;
        Frames(1.1f);
        Assert.Equal(60f, Energy);

        // 95 plus ten would be 105; the bar is clamped at 100.
        Energy = 95f;
        Frames(1f);
        Assert.Equal(100f, Energy);
    }

    [Fact]
    public void ToggleDrainsEnergyUntilEmptyThenSwitchesOff()
    {
        Set("CurrentClass", Plugin.Class.Mage);
        Data(Plugin.Class.Mage).Manacost[3] = 50;
        Get<Action<int, bool>>("SpellToggle")(3, true);
        Assert.True(EnergyUse[3]);

        Frames(1f);
        Assert.InRange(Energy, 40f, 70f);
        // At a cost of 50, three seconds of drain empty the bar. The toggle then switches itself
        // off and clears its EnergyUse flag.
        Frames(2f);
        Assert.False(EnergyUse[3]);
        Assert.True(Energy < 15f);
    }

    [Fact]
    public void DurationEndsEarlyWhenItsSlotIsSwitchedOff()
    {
        var bar = Static<Transform[]>("UIHandler", "DurationBar")[1];
        Get<Action<int, bool, int>>("SpellDuration")(1, true, 10);
        Frames(1f);
        Assert.True(DurationUse[1]);
        Assert.True(bar.gameObject.activeSelf);

        Get<Action<int, bool, int>>("SpellDuration")(1, false, 0);
        // One short frame is enough for the switched-off slot to clear its flag and hide its bar.
        Frames(0.02f);
        Assert.False(DurationUse[1]);
        Assert.False(bar.gameObject.activeSelf);
    }

    [Fact]
    public void ClassLevelRisesWhenExpCoversTheNeedAndStopsAtOneHundred()
    {
        var skill = Skill(Plugin.Class.Ninja);
        skill.AddExp(250f);
        // 100 for level 0, 110 for level 1: 40 left over at level 2.
        Assert.Equal(2, skill.Level);
        Assert.Equal(40f, skill.CurrentExp);

        // The level is capped at 100, however much exp is added.
        skill.Level = 100;
        skill.AddExp(10000f);
        Assert.Equal(100, skill.Level);
    }
}
