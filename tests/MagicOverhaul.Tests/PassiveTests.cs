using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>The patches on the game's methods that carry the classes' passives.</summary>
public class PassiveTests : World
{
    [Fact]
    public void PaladinArmorIsMultiplied()
    {
        // Only the Paladin's armor is multiplied: the base 20 is returned unchanged for other
        // classes and becomes 30 (×1.5) for the Paladin.
        Patch(Nested("PaladinArmorGet"));
        Me.m_bodyArmor = 20f;
        Assert.Equal(20f, Me.GetBodyArmor());
        Set("CurrentClass", Plugin.Class.Paladin);
        Assert.Equal(30f, Me.GetBodyArmor());
    }

    [Fact]
    public void PaladinHitsAreHalved()
    {
        Patch(Nested("PaladinDamageNerf"));
        var target = Creature(new Vector3(0, 0, 5));
        // 100 health less 30 leaves 70. As Paladin the same 30 hit deals only 15, so 70 becomes
        // 55.
        target.Damage(HitBy(Me, 30f));
        Assert.Equal(70f, target.GetHealth());

        Set("CurrentClass", Plugin.Class.Paladin);
        target.Damage(HitBy(Me, 30f));
        Assert.Equal(55f, target.GetHealth());
    }

    [Fact]
    public void PaladinUltimateStoresAShareOfDamageTaken()
    {
        Patch(Nested("ADDDAMAGE"));
        Set("CurrentClass", Plugin.Class.Paladin);
        var text = new GameObject("PaladinPlayerText");
        new GameObject("text1").AddComponent<Text>().transform.SetParent(text.transform);
        Plugin.PALADIN.PaladinPlayerText = text;
        Plugin.PALADIN.Skill4Damage = 0f;
        // A hit with no attacker. Damage taken is stored only while slot 3's duration is on: 40
        // taken stores 10, a quarter, and shows "10" in the text1 child.
        var hit = HitBy(null, 40f);
        Me.Damage(hit);
        Assert.Equal(0f, Plugin.PALADIN.Skill4Damage);

        DurationUse[3] = true;
        Me.Damage(hit);
        Assert.Equal(10f, Plugin.PALADIN.Skill4Damage);
        Assert.Equal("10", text.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void BerserkerUsesLessStamina()
    {
        Patch(Nested("AddStamina_Patch"));
        Set("CurrentClass", Plugin.Class.Berserker);
        // 10 stamina used costs the Berserker only 7, so 100 becomes 93.
        Me.UseStamina(10f);
        Assert.Equal(93f, Me.m_stamina, 3);
    }

    [Fact]
    public void BerserkerUltimateSetsAttackSpeed()
    {
        Patch(Nested("CharacterAnimEvent_Awake_Patch"));
        Set("CurrentClass", Plugin.Class.Berserker);
        Me.m_rightItem = new ItemDrop.ItemData();
        Me.m_rightItem.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        Me.m_currentAttack = new Attack();
        var animEvent = Me.GetComponentInChildren<CharacterAnimEvent>();
        Plugin.WARRIOR.UltimateMode = false;
        // FixedUpdate is called directly. The animator speed stays 1 without the ultimate and
        // becomes 1.5 with it.
        animEvent.FixedUpdate();
        Assert.Equal(1f, animEvent.m_animator.speed);

        Plugin.WARRIOR.UltimateMode = true;
        animEvent.FixedUpdate();
        // The static flag is reset before asserting, so a failed assert cannot leave it set for
        // later tests.
        Plugin.WARRIOR.UltimateMode = false;
        Assert.Equal(1.5f, animEvent.m_animator.speed);
    }

    [Fact]
    public void MonkFistsBlockWithTheOffHandItem()
    {
        Patch(Nested("BlockMonkFist"));
        var shield = new ItemDrop.ItemData();
        shield.m_shared.m_blockPower = 10f;
        Me.m_inventory.AddItem(shield, 1, 0);
        var fists = Me.m_unarmedWeapon.m_itemData;
        // Bare fists block nothing. As Monk they use the off-hand item's 10 block power ×1.5,
        // giving 15, and the debug flag stays off.
        Assert.Equal(0f, fists.GetBlockPower(0f));

        Set("CurrentClass", Plugin.Class.Monk);
        Assert.Equal(15f, fists.GetBlockPower(0f));
        Assert.False(Plugin.DEBUGblock);
    }

    [Fact]
    public void MonkFistsChopTreesByLevel()
    {
        Patch(Nested("PUNCHTREEMONK"), Nested("PUNCHTREEMONK2"));
        var tree = new GameObject("Tree").AddComponent<TreeBase>();
        tree.m_minToolTier = 5;
        var hit = HitBy(Me, 0f);
        hit.m_skill = Skills.SkillType.Unarmed;
        // A tier-0 unarmed hit cannot harm a tier-5 tree, so its health stays 100.
        tree.Damage(hit);
        Assert.Equal(100f, tree.m_health);

        Set("CurrentClass", Plugin.Class.Monk);
        // Monk level 25 raises the hit to tool tier 10, and the tree then loses 10.
        Skill(Plugin.Class.Monk).Level = 25;
        tree.Damage(hit);
        Assert.Equal(90f, tree.m_health);
        Assert.Equal(10, hit.m_toolTier);

        var log = new GameObject("Log").AddComponent<TreeLog>();
        // The tier boost applies to unarmed hits only: a sword hit at tier 0 leaves the tier-5 log
        // at 100.
        hit.m_skill = Skills.SkillType.Swords;
        hit.m_toolTier = 0;
        log.m_minToolTier = 5;
        log.Damage(hit);
        Assert.Equal(100f, log.m_health);
    }

    [Fact]
    public void RogueBackstabWithAKnifeMultipliesTheHit()
    {
        Patch(Nested("RogueMarkPatch1"), Nested("RogueMarkPatch2"));
        Me.m_rightItem = new ItemDrop.ItemData();
        Me.m_rightItem.m_shared.m_skillType = Skills.SkillType.Knives;
        // The target faces +z by default, so the player at the origin is behind it. A 10 hit
        // doubled to 20 leaves 80.
        var target = Creature(new Vector3(0, 0, 2));
        target.Damage(HitBy(Me, 10f));
        // From behind: twice the damage and a text over the target.
        Assert.Equal(80f, target.GetHealth());
        Assert.Single(DamageText.instance.m_worldTexts);

        // Turned to face the player, the target takes the plain 10: 80 becomes 70.
        target.transform.rotation = Quaternion.Euler(0, 180, 0);
        target.Damage(HitBy(Me, 10f));
        Assert.Equal(70f, target.GetHealth());
    }

    [Fact]
    public void MarkedTargetTakesMoreFromAnyone()
    {
        Patch(Nested("RogueMarkPatch2"), typeof(Plugin.RogueDBPatches.ObjectDBAwake));
        // Awake registers the "Mark" effect so it can be added by name.
        ObjectDB.instance.Awake();
        var target = Creature(new Vector3(0, 0, 2));
        target.GetSEMan().AddStatusEffect("Mark");
        target.Damage(HitBy(null, 10f));
        // A marked target takes ×1.3 from any source, even with no attacker: 10 costs 13, leaving
        // 87.
        Assert.Equal(87f, target.GetHealth(), 3);
    }

    [Fact]
    public void ArcherAmmoIsRefundedOnlyForTheArcher()
    {
        Patch(Nested("USEAMMO"));
        var arrows = new ItemDrop.ItemData { m_stack = 10, m_dropPrefab = new GameObject("ArrowWood") };
        var attack = new Attack { m_character = Me, m_weapon = new ItemDrop.ItemData(), m_ammoItem = arrows };
        attack.OnAttackTrigger();
        Assert.Equal(9, arrows.m_stack);

        Set("CurrentClass", Plugin.Class.Archer);
        // As Archer with value 2 set to 99, a second shot leaves the stack at 9, so the arrow is
        // given back.
        Data(Plugin.Class.Archer).values[2] = 99f;
        attack.OnAttackTrigger();
        Assert.Equal(9, arrows.m_stack);
    }

    [Fact]
    public void NinjaHideSkipsGroundChecksFootstepsAttacksAndSwimming()
    {
        Patch(Nested("NinjutsuHide_Patch1"), Nested("NinjutsuHide_Patch2"), Nested("NinjutsuHide_Patch4"), Nested("NinjutsuHide_Patch5"));
        var steps = Me.gameObject.AddComponent<FootStep>();
        var attack = new Attack { m_character = Me, m_weapon = new ItemDrop.ItemData() };
        attack.m_weapon.m_shared.m_damages.m_damage = 10f;
        var target = Creature(new Vector3(0, 0, 1));
        Me.m_moveDir = Vector3.right;
        Plugin.NINJA.NinjutsuHide = true;
        // The player is placed 2 below ground. While hidden, the ground check does not lift him,
        // no steps are counted, the attack deals nothing, and the swim timer stays 0.
        Me.transform.position = new Vector3(0, -2, 0);
        Frames(0.1f);
        attack.OnAttackTrigger();
        Me.UpdateSwiming(0.1f);
        // The static flag is cleared before asserting so it cannot leak into later tests.
        Plugin.NINJA.NinjutsuHide = false;
        Assert.True(Me.transform.position.y < -1f);
        Assert.Equal(0, steps.m_steps);
        Assert.Equal(100f, target.GetHealth());
        Assert.Equal(0f, Me.m_swimTimer, 3);

        // With hide off, the ground check lifts him to 0, steps count, the 10 damage lands, and
        // the swim timer drops from 1 to 0.
        Me.m_swimTimer = 1f;
        Me.UpdateSwiming(0.1f);
        Frames(0.02f);
        attack.OnAttackTrigger();
        Assert.Equal(0f, Me.transform.position.y, 1);
        Assert.True(steps.m_steps > 0);
        Assert.Equal(90f, target.GetHealth());
        Assert.Equal(0f, Me.m_swimTimer);
    }

    [Fact]
    public void RavenFlightHoldsThePlayerStillAndSilencesSteps()
    {
        Patch(Nested("WalkCancelRaven"), Nested("WalkCancelRaven2"), Nested("WalkCancelRaven4"));
        var steps = Me.gameObject.AddComponent<FootStep>();
        // An upward velocity is set so that finding it zeroed shows the flight holds the player.
        Me.m_body.velocity = Vector3.up;
        Plugin.DRUID.UltimateMode = true;
        Me.m_moveDir = Vector3.forward;
        Frames(0.1f);
        Plugin.DRUID.UltimateMode = false;
        Assert.Equal(Vector3.zero, Me.m_body.velocity);
        Assert.False(Me.m_body.useGravity);
        Assert.Equal(Vector3.zero, Me.m_currentVel);
        Assert.Equal(0, steps.m_steps);
    }

    [Fact]
    public void MageWalksOnWaterWhileWaterWalkIsOn()
    {
        Patch(Nested("Swim_Patch"), Nested("UpdateFlying_Patch"));
        // Water surface at 1: the player is held at y 1, flagged as flying, and the animator is
        // told he is on ground.
        Me.m_waterLevel = 1f;
        Plugin.MAGE.WaterWalk = true;
        Frames(0.04f);
        Assert.Equal(1f, Me.transform.position.y, 3);
        Assert.True(Me.m_flying);
        Assert.True(Me.m_zanim.m_bools[Character.onGround]);

        // Leaving the water, or switching water walk off on it, ends the walk.
        Me.m_waterLevel = -10000f;
        Frames(0.02f);
        Assert.False(Me.m_flying);
        // Back on water at 2, then water walk switched off: flight ends and IsInWaterWalk clears.
        Me.m_waterLevel = 2f;
        Frames(0.02f);
        Plugin.MAGE.WaterWalk = false;
        Frames(0.02f);
        Assert.False(Me.m_flying);
        Assert.False(Plugin.MAGE.IsInWaterWalk);
    }

    [Fact]
    public void GameInputIsIgnoredOnTheFrameAltGoesDown()
    {
        Patch(Nested("Patch_Player_Update"));
        ZInput.SetButton("Jump", true);
        Input.SetKey(KeyCode.LeftAlt, true);
        // On the frame Alt goes down, the held jump is ignored and the velocity stays zero. On the
        // next frame the jump gives 8 upward.
        Engine.Frame();
        Assert.Equal(Vector3.zero, Me.m_body.velocity);

        Engine.Frame();
        ZInput.SetButton("Jump", false);
        Input.SetKey(KeyCode.LeftAlt, false);
        Assert.Equal(8f, Me.m_body.velocity.y);
    }
}
