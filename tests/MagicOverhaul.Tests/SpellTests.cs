using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>
/// Each class's spells through its Use, with the class current and the player, targets and aim set
/// up. The player stands at the origin looking along +z; the camera is one unit above it.
/// Archer, Monk and Warlock are left out: their static constructors read hidden strings.
/// </summary>
public class SpellTests : World
{
    GameObject Prefab(string name, params System.Type[] components)
    {
        // Loads the bundle asset and adds the components the spell code looks for on it.
        var go = Bundle.LoadAsset<GameObject>(name);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    // ---- Berserker ----

    [Fact]
    public void BerserkerTornadoFliesToTheAimAndDamages()
    {
        Prefab("vfx_IceShardExplosion_Hit", typeof(Projectile));
        UseClass<Plugin.WARRIOR>(Plugin.Class.Berserker);
        var target = Creature(new Vector3(0, 0, 10));
        Cast(0);
        // The tornado costs 20 of 100 energy. Within 1.5 s it deals 40, leaving 60.
        Assert.Equal(80f, Energy);
        Frames(1.5f);
        Assert.Equal(60f, target.GetHealth());
    }

    [Fact]
    public void BerserkerPullsATargetInRangeInFrontOfHim()
    {
        Patch(typeof(Plugin.TestSkill2SZNV));
        UseClass<Plugin.WARRIOR>(Plugin.Class.Berserker);
        var target = Creature(new Vector3(0, 0, 20));
        Cast(1);
        // The target at 20 is pulled to 1.5 in front of the player and set to y 1.
        Assert.Equal(new Vector3(0, 1, 1.5f), target.transform.position);
        Assert.True(Cooldowns[1] > 0f);
    }

    [Fact]
    public void BerserkerPullIsRefusedOutOfRangeOrWithoutTarget()
    {
        Patch(typeof(Plugin.TestSkill2SZNV));
        UseClass<Plugin.WARRIOR>(Plugin.Class.Berserker);
        // The first cast finds no creature. The second finds one at 50, out of range. Neither
        // moves the target nor starts the cooldown.
        Cast(1);
        var target = Creature(new Vector3(0, 0, 50));
        Cast(1);
        Assert.Equal(new[] { "$msg_berserker_notarget", "$msg_berserker_outofrange" }, MessageHud.instance.m_messages);
        Assert.Equal(new Vector3(0, 0, 50), target.transform.position);
        Assert.Equal(0f, Cooldowns[1]);
    }

    [Fact]
    public void BerserkerUltimateIsSwitchedOffByASecondPress()
    {
        UseClass<Plugin.WARRIOR>(Plugin.Class.Berserker);
        Cast(3);
        Frames(0.1f);
        Assert.True(Plugin.WARRIOR.UltimateMode);
        Assert.True(EnergyUse[3]);
        Assert.NotNull(Me.transform.Find("BERSERK_HIT_GET_EFFECT(Clone)"));

        // A second press ends the ultimate, clears its flag and removes its effect child.
        Cast(3);
        Frames(0.04f);
        Assert.False(EnergyUse[3]);
        Assert.Null(Me.transform.Find("BERSERK_HIT_GET_EFFECT(Clone)"));
    }

    // ---- Mage ----

    [Fact]
    public void MageFrostBoltDamagesWithFrost()
    {
        // The Awake patch registers SE_MageSlow so the bolt can apply it by name.
        Patch(typeof(Plugin.MageDBPatches.ObjectDBAwake));
        ObjectDB.instance.Awake();
        Prefab("Mage2Projectile", typeof(Projectile));
        UseClass<Plugin.MAGE>(Plugin.Class.Mage);
        var target = Creature(new Vector3(0, 0, 8));
        Cast(1);
        Frames(1.5f);
        Assert.Equal(60f, target.GetHealth());
        Assert.True(target.GetSEMan().HaveStatusEffect("SE_MageSlow"));
    }

    [Fact]
    public void MagePortalsCarryThePlayerToTheFarSide()
    {
        Prefab("Portal", typeof(ZNetView));
        UseClass<Plugin.MAGE>(Plugin.Class.Mage);
        Creature(new Vector3(0, 0, 10));
        Cast(0);
        var portals = UnityEngine.Object.FindObjectsOfType<Plugin.PortalMechanics>();
        Assert.Equal(2, portals.Length);
        Assert.True(DurationUse[0]);

        // Only the portal placed near the player is entered.
        var near = portals.Single(p => p.transform.position.z < 5f);
        near.Interact(Me, false);
        // The far portal is raised to 30; the exit is 3 units past it.
        Assert.Equal(new Vector3(0, 30, 12.5f), Me.transform.position);
    }

    [Fact]
    public void MageAreaPushesCreaturesButNotPlayers()
    {
        UseClass<Plugin.MAGE>(Plugin.Class.Mage);
        var target = Creature(new Vector3(3, 0, 0));
        Cast(2);
        Frames(0.2f);
        // A creature at x 3 is pushed out to 4.5. The caster at the origin stays put.
        Assert.Equal(4.5f, target.transform.position.x, 2);
        Assert.Equal(Vector3.zero, Me.transform.position);
        Assert.True(DurationUse[2]);
    }

    [Fact]
    public void MageWaterWalkIsSwitchedOffByASecondPress()
    {
        UseClass<Plugin.MAGE>(Plugin.Class.Mage);
        Cast(3);
        Assert.True(Plugin.MAGE.WaterWalk);
        Assert.True(EnergyUse[3]);

        // A second press switches water walk off, clears its energy flag and ends flight.
        Cast(3);
        Frames(0.04f);
        Assert.False(Plugin.MAGE.WaterWalk);
        Assert.False(EnergyUse[3]);
        Assert.False(Me.m_flying);
    }

    // ---- Shaman ----

    [Fact]
    public void ShamanDebuffsCreaturesAtTheAimSoTheirHitsDoNothing()
    {
        Patch(typeof(Plugin.ShamanDBPatches.ObjectDBAwake));
        ObjectDB.instance.Awake();
        UseClass<Plugin.SHAMAN>(Plugin.Class.Shaman);
        var target = Creature(new Vector3(0, 0, 10));
        Cast(0);
        Assert.True(target.GetSEMan().HaveStatusEffect("SE_ShamanDebuff1"));
        Assert.True(Cooldowns[0] > 0f);

        // A creature with the debuff deals nothing: its 30 hit leaves the player at 100.
        Me.Damage(HitBy(target, 30f));
        Assert.Equal(100f, Me.GetHealth());
    }

    [Fact]
    public void ShamanDebuffWithoutATargetIsRefused()
    {
        UseClass<Plugin.SHAMAN>(Plugin.Class.Shaman);
        Creature(new Vector3(0, 0, 40));
        // A creature 40 away is not picked up: one message, and no cooldown.
        Cast(0);
        Assert.Single(MessageHud.instance.m_messages);
        Assert.Equal(0f, Cooldowns[0]);
    }

    [Fact]
    public void ShamanLightningChainsFromTheFirstCreatureToTheNext()
    {
        UseClass<Plugin.SHAMAN>(Plugin.Class.Shaman);
        var first = Creature(new Vector3(0, 0, 6));
        // The second creature stands off the aim line, within reach of the first. Each takes 20,
        // and the caster none.
        var second = Creature(new Vector3(4, 0, 7));
        Cast(1);
        Frames(2f);
        Assert.Equal(80f, first.GetHealth());
        Assert.Equal(80f, second.GetHealth());
        Assert.Equal(100f, Me.GetHealth());
    }

    [Fact]
    public void ShamanStormStrikesEverySecondUntilSwitchedOff()
    {
        UseClass<Plugin.SHAMAN>(Plugin.Class.Shaman);
        // Pitched 30° down, the aim meets the ground near the creature at 4. One strike in 1.1 s
        // costs it 15.
        Me.transform.rotation = Quaternion.Euler(30, 0, 0);
        var target = Creature(new Vector3(0, 0, 4));
        Cast(3);
        Frames(1.1f);
        Assert.Equal(85f, target.GetHealth());
        Assert.Equal(100f, Me.GetHealth());

        // The second press stops the strikes and starts the cooldown. The creature stays at 85
        // after another second.
        Cast(3);
        Frames(0.04f);
        Assert.False(EnergyUse[3]);
        Assert.True(Cooldowns[3] > 0f);
        Frames(1.1f);
        Assert.Equal(85f, target.GetHealth());
    }

    // ---- Paladin ----

    [Fact]
    public void PaladinTauntMakesCreaturesTargetHim()
    {
        Patch(typeof(Plugin.PaladinSkill1SZNV));
        UseClass<Plugin.PALADIN>(Plugin.Class.Paladin);
        var target = Creature(new Vector3(0, 0, 10));
        Cast(0);
        var ai = target.GetComponent<MonsterAI>();
        Assert.Equal(Me, ai.m_targetCreature);
        Assert.True(ai.m_alerted);
        Assert.Equal(Me.GetZDOID(), ai.m_targetInfo);
    }

    /// <summary>
    /// Gives the text1 Text child that the Paladin ultimate writes its stored damage into.
    /// </summary>
    void PaladinText() => Child(Prefab("PaladinPlayerText").transform, "text1", typeof(Text));

    [Fact]
    public void PaladinUltimateReleasesTheStoredDamage()
    {
        Patch(Nested("ADDDAMAGE"));
        PaladinText();
        UseClass<Plugin.PALADIN>(Plugin.Class.Paladin);
        var target = Creature(new Vector3(0, 0, 5));
        Cast(3);
        Me.Damage(HitBy(target, 40f));
        Assert.Equal(10f, Plugin.PALADIN.Skill4Damage);

        // The second press releases the stored 10 on the target (100 becomes 90), ends the
        // duration and starts the cooldown.
        Cast(3);
        Frames(0.04f);
        Assert.Equal(90f, target.GetHealth());
        Assert.False(DurationUse[3]);
        Assert.True(Cooldowns[3] > 0f);
    }

    [Fact]
    public void PaladinUltimateDealsNothingWhenItTimesOut()
    {
        PaladinText();
        UseClass<Plugin.PALADIN>(Plugin.Class.Paladin);
        var target = Creature(new Vector3(0, 0, 5));
        Cast(3);
        Plugin.PALADIN.Skill4Damage = 10f;
        // Past the duration, the stored 10 is never dealt, but the cooldown still starts.
        Frames(20.5f);
        Assert.Equal(100f, target.GetHealth());
        Assert.False(Plugin.PALADIN.UltimateMode);
        Assert.True(Cooldowns[3] > 0f);
    }

    // ---- Rogue (its Awake stops at a hidden string, so its prefabs are set as Awake would) ----

    [Fact]
    public void RogueMarksATargetWithinFiftyUnits()
    {
        Patch(typeof(Plugin.RogueDBPatches.ObjectDBAwake));
        ObjectDB.instance.Awake();
        var rogue = UseClass<Plugin.ROGUE>(Plugin.Class.Rogue);
        var far = Creature(new Vector3(0, 0, 60));
        // A creature at 60 is beyond the 50 reach: no mark, and no cooldown.
        rogue.Use(3);
        Assert.False(far.GetSEMan().HaveStatusEffect("Mark"));
        Assert.Equal(0f, Cooldowns[3]);

        var near = Creature(new Vector3(0, 0, 10));
        rogue.Use(3);
        Assert.True(near.GetSEMan().HaveStatusEffect("Mark"));
        Assert.True(Cooldowns[3] > 0f);
    }

    [Fact]
    public void RogueReturnsToHisCloneOnASecondPress()
    {
        Plugin.ROGUE.RogueClone = Prefab("RogueClone");
        Plugin.ROGUE.RogueTeleport = Prefab("RogueTeleport");
        var rogue = UseClass<Plugin.ROGUE>(Plugin.Class.Rogue);
        rogue.Use(1);
        Assert.True(DurationUse[1]);
        // Moved 5 along x. The second press returns the player to the origin, where the clone
        // stood, and removes the clone.
        Me.transform.position = new Vector3(5, 0, 0);
        rogue.Use(1);
        Frames(0.04f);
        Assert.Equal(Vector3.zero, Me.transform.position);
        Assert.True(Cooldowns[1] > 0f);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "RogueClone(Clone)");
    }

    [Fact]
    public void RogueGrenadeStaggersCreaturesAroundIt()
    {
        Plugin.ROGUE.GrenadePrefab = Prefab("GrenadePrefab");
        Plugin.ROGUE.GrenadeExplosion = Prefab("GrenadeExplosion");
        var rogue = UseClass<Plugin.ROGUE>(Plugin.Class.Rogue);
        var target = Creature(new Vector3(0, 0, 5));
        rogue.Use(0);
        // The grenade has not burst by 0.5 s and has by 1.1 s. The caster is never staggered.
        Frames(0.5f);
        Assert.DoesNotContain("stagger", target.m_zanim.m_triggers);
        Frames(0.6f);
        Assert.Contains("stagger", target.m_zanim.m_triggers);
        Assert.DoesNotContain("stagger", Me.m_zanim.m_triggers);
    }

    // ---- Ninja and Druid (their Awake stops at a hidden string) ----

    [Fact]
    public void NinjaBlinksBehindHisTargetButNotBehindABoss()
    {
        Plugin.NINJA.NinjutsuEffect3 = Prefab("NinjutsuEffect3");
        var ninja = UseClass<Plugin.NINJA>(Plugin.Class.Ninja);
        var target = Creature(new Vector3(0, 0, 10));
        // The target at 10 is passed by 3, to 13, and the player is turned 180° to face it.
        ninja.Use(1);
        Assert.Equal(new Vector3(0, 0, 13), Me.transform.position);
        Assert.Equal(180f, Me.transform.rotation.eulerAngles.y, 1);
        Assert.True(Cooldowns[1] > 0f);

        Me.transform.position = Vector3.zero;
        Me.transform.rotation = Quaternion.identity;
        target.m_boss = true;
        // The refusal's message is a hidden string.
        Assert.Throws<System.NotSupportedException>(() => ninja.Use(1));
        Assert.Equal(Vector3.zero, Me.transform.position);
    }

    [Fact]
    public void DruidHealsPlayersAroundHim()
    {
        Plugin.DRUID.Druid3Projectile = Prefab("Druid3Projectile");
        Plugin.DRUID.Druid3Impact = Prefab("Druid3Impact");
        var druid = UseClass<Plugin.DRUID>(Plugin.Class.Druid);
        // 50 health plus a 30 heal gives 80.
        Me.SetHealth(50f);
        druid.Use(2);
        Assert.True(Cooldowns[2] > 0f);
        Frames(1.2f);
        Assert.Equal(80f, Me.GetHealth());
    }
}
