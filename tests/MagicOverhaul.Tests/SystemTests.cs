using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>Server settings, class animations, registrations, the altar's paging and the bar's UI.</summary>
public class SystemTests : World
{
    [Fact]
    public void ServerSendsItsSettingsToPeersAndAppliesThemItself()
    {
        Patch(Nested("ZnetSyncJson"), Nested("ZrouteMethodsClient"));
        ZNetScene.instance.Awake();
        var before = Get<Dictionary<string, Plugin.ClassData>>("mainData");
        Data(Plugin.Class.Mage).values[1] = 77f;
        Data(Plugin.Class.Mage).ClassNAME = "Wizard";
        Set("CurrentClass", Plugin.Class.Mage);

        // As server, this both sends and applies the settings. mainData becomes a new dictionary
        // that keeps the edited value 77. The mana costs are 30, 15, 30, 12, and the current
        // Mage's name "Wizard" is shown.
        ZNet.instance.RPC_PeerInfo(new ZRpc(), new ZPackage());
        Assert.NotSame(before, Get<Dictionary<string, Plugin.ClassData>>("mainData"));
        Assert.Equal(77f, Data(Plugin.Class.Mage).values[1]);
        Assert.Equal(new[] { 30, 15, 30, 12 }, Data(Plugin.Class.Mage).Manacost);
        Assert.Equal("Wizard", Static<GameObject>("UIHandler", "UI").transform.Find("CLASSNAME").GetComponent<Text>().text);
    }

    [Fact]
    public void PeerThatIsNotTheServerSendsNothing()
    {
        Patch(Nested("ZnetSyncJson"), Nested("ZrouteMethodsClient"));
        ZNetScene.instance.Awake();
        var before = Get<Dictionary<string, Plugin.ClassData>>("mainData");
        // A non-server peer leaves the very same mainData instance in place.
        ZNet.instance.m_isServer = false;
        ZNet.instance.RPC_PeerInfo(new ZRpc(), new ZPackage());
        Assert.Same(before, Get<Dictionary<string, Plugin.ClassData>>("mainData"));
    }

    [Fact]
    public void ClassControllersSwapTheMappedClips()
    {
        Patch(Nested("TESTPATCHPLAYERANIMS"));
        Set("CurrentClass", Plugin.Class.Ninja);
        // One frame lets the patch put the class controller on the animator.
        Engine.Frame();
        var controller = Assert.IsType<AnimatorOverrideController>(Me.m_animator.runtimeAnimatorController);
        var clips = controller.animationClips;
        // Ninja maps Attack1 to a loaded clip and keeps Run.
        Assert.Equal("DwarfMage_troll", controller[clips[0]].name);
        // The override is a copy of the loaded clip, not the same object.
        Assert.NotSame(Get<Dictionary<string, AnimationClip>>("ExternalAnimations")["DwarfMage_troll"], controller[clips[0]]);
        Assert.Same(clips[1], controller[clips[1]]);
    }

    [Fact]
    public void OtherPlayersSeeTheClassAnimationsAndDebugFlight()
    {
        Patch(Nested("TESTPATCHPLAYERANIMS"), Nested("ZrouteMethodsClient"));
        ZNetScene.instance.Awake();
        Engine.Frame();
        var controllers = Get<RuntimeAnimatorController[]>("ClassControllers");
        var other = MakeCharacter<Player>("Other", new Vector3(3, 0, 0));
        var pkg = new ZPackage();
        // Package order is ZDOID, then class number. The receiver picks ClassControllers at that
        // number.
        pkg.Write(other.GetZDOID());
        pkg.Write((int)Plugin.Class.Mage);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "sender_VFX", pkg);
        Assert.Same(controllers[(int)Plugin.Class.Mage], other.m_animator.runtimeAnimatorController);

        // The local player's debug flight is announced, with the value 100, in the form the receiver reads.
        var sent = new List<(ZDOID, int)>();
        // Registered after the first call, so only the sends that follow are captured.
        ZRoutedRpc.instance.Register<ZPackage>("sender_VFX", (sender, p) => sent.Add((p.ReadZDOID(), p.ReadInt())));
        Me.m_debugFly = true;
        Call("FlyCheckMethod");
        Assert.Same(Get<RuntimeAnimatorController>("CustomDebugFly"), Me.m_animator.runtimeAnimatorController);
        Me.m_debugFly = false;
        Set("CurrentClass", Plugin.Class.Druid);
        Call("FlyCheckMethod");
        Assert.Same(controllers[(int)Plugin.Class.Druid], Me.m_animator.runtimeAnimatorController);
        Assert.Contains("ChangeClass", Me.m_zanim.m_triggers);
        Assert.Equal(new[] { (Me.GetZDOID(), 100), (Me.GetZDOID(), (int)Plugin.Class.Druid) }, sent);
    }

    [Fact]
    public void ClassPrefabsAreRegisteredOnTheNetworkedScene()
    {
        Patch(Nested("ShamanZnet"), Nested("MageZnet"), Nested("MainZnet"));
        UseClass<Plugin.SHAMAN>(Plugin.Class.Shaman);
        UseClass<Plugin.MAGE>(Plugin.Class.Mage);
        Set("ALTAR", Bundle.LoadAsset<GameObject>("Altar"));
        // The Shaman and Mage Use calls set the prefab statics first, so Awake has something to
        // register. The Altar also joins the Hammer's piece table.
        ZNetScene.instance.Awake();
        Assert.Same(Plugin.SHAMAN.Shaman2Projectile, ZNetScene.instance.GetPrefab("Shaman2Projectile"));
        Assert.Same(Plugin.MAGE.Portal, ZNetScene.instance.GetPrefab("Portal"));
        Assert.Contains(Bundle.LoadAsset<GameObject>("Altar"), ZNetScene.instance.GetPrefab("Hammer").GetComponent<PieceTable>().m_pieces);
    }

    [Fact]
    public void StatusEffectsAreRegisteredOnceAndOnlyInTheFullDatabase()
    {
        Patch(typeof(Plugin.MageDBPatches.ObjectDBAwake), typeof(Plugin.MageDBPatches.ObjectDBCopyOtherDB),
            typeof(Plugin.NinjaDBPatches.ObjectDBAwake), typeof(Plugin.ShamanDBPatches.ObjectDBAwake), typeof(Plugin.PaladinDBPatches.ObjectDBAwake));
        var db = ObjectDB.instance;
        db.Awake();
        // Copying the database into itself must not add any effect a second time.
        db.CopyOtherDB(db);
        Assert.Single(db.m_StatusEffects, s => s.name == "SE_MageSlow");
        Assert.Single(db.m_StatusEffects, s => s.name == "ninjaburning");
        Assert.Single(db.m_StatusEffects, s => s.name == "SE_ShamanDebuff2");
        Assert.Single(db.m_StatusEffects, s => s.name == "paladin_skill2");

        // Without the "PrefabName" item, Awake no longer adds the Mage effect.
        db.m_items.RemoveAll(i => i.name == "PrefabName");
        db.m_StatusEffects.Clear();
        db.Awake();
        Assert.DoesNotContain(db.m_StatusEffects, s => s.name == "SE_MageSlow");
    }

    [Fact]
    public void AltarPagingStopsAtBothEnds()
    {
        var altar = Static<GameObject>("AtlasHandler", "UI").transform;
        // Previous from NONE stays at NONE. Next from Shaman stays at Shaman, the last page.
        altar.Find("PrevoisoulyPage").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Plugin.Class.NONE, Static<Plugin.Class>("AtlasHandler", "ChooseClass"));

        SetStatic("AtlasHandler", "ChooseClass", Plugin.Class.Shaman);
        altar.Find("NextPage").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Plugin.Class.Shaman, Static<Plugin.Class>("AtlasHandler", "ChooseClass"));
    }

    [Fact]
    public void AltarPanelFreesTheCursorWhileOpen()
    {
        var altar = Static<GameObject>("AtlasHandler", "UI");
        altar.SetActive(true);
        Assert.True((bool)Static("AtlasHandler", "IsOpen"));
        // Exit hides the panel and locks the cursor. Feedback opens its own panel and frees the
        // cursor again.
        altar.transform.Find("Exit_Button").GetComponent<Button>().onClick.Invoke();
        Assert.False(altar.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        altar.transform.Find("Feedback_button").GetComponent<Button>().onClick.Invoke();
        Assert.True((bool)Static("FeedbackUI", "IsOpen"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void BarDragsOnlyInsideTheScreenAndKeepsItsPlace()
    {
        var main = Static<Transform>("UIHandler", "MAIN");
        var rect = main.GetComponent<RectTransform>();
        var drag = main.GetComponent<Plugin.DragUI>();
        // From (330, 140), a drag of (100, 10) gives (430, 150). The next drag would leave the
        // screen and is refused whole.
        drag.OnDrag(new PointerEventData { delta = new Vector2(100, 10) });
        Assert.Equal(new Vector2(430, 150), rect.anchoredPosition);
        drag.OnDrag(new PointerEventData { delta = new Vector2(-300, 0) });
        Assert.Equal(new Vector2(430, 150), rect.anchoredPosition);

        // Ending the drag writes the position to the config file.
        drag.OnEndDrag(new PointerEventData());
        Assert.Contains("X = 430", File.ReadAllText(Path.Combine(BepInEx.Paths.GameRootPath, "MagicOverhaul.cfg")));
    }

    [Fact]
    public void BarResizesNoSmallerThanThreeQuarters()
    {
        var resize = Static<Transform>("UIHandler", "MAIN").Find("RESIZE");
        var panel = resize.GetComponent<Plugin.ResizePanel>();
        // x grows to 1.5, while y stops at the 0.75 minimum. Ending the drag saves 0.75.
        panel.OnDrag(new PointerEventData { delta = new Vector2(99, -61) });
        Assert.Equal(new Vector3(1.5f, 0.75f, 1f), resize.localScale);
        panel.OnEndDrag(new PointerEventData());
        Assert.Equal(0.75f, Get<BepInEx.Configuration.ConfigEntry<float>>("UIscaleY").Value);
    }

    [Fact]
    public void BarShowsForTheLocalPlayerAndHidesOnLogout()
    {
        Patch(Nested("InitUIPlayer"), Nested("CloseUIMenuLogout"));
        Assert.False((bool)Static("UIHandler", "IsShown"));
        // The bar shows once the player becomes local and hides on logout.
        Me.SetLocalPlayer();
        Assert.True((bool)Static("UIHandler", "IsShown"));
        Make<Menu>("Menu").OnLogoutYes();
        Assert.False((bool)Static("UIHandler", "IsShown"));
    }
}
