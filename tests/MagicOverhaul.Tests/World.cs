using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Plugin = MagicOverhaul.MagicOverhaul;

namespace MagicOverhaul.Tests;

/// <summary>
/// Sets up, for each test, what the plugin's start and the game would have: the game's singletons,
/// a local player on flat ground, the plugin component, and the plugin's static state built by the
/// plugin's own members (WriteDefaultOptions, BuildMainData, the UI builders, LoadExternalAnimations, BuildSkillData). The start itself
/// stops at its first hidden string, so the fields it assigns are assigned here.
/// </summary>
public abstract class World : IDisposable
{
    /// <summary>
    /// Reaches every member, whatever its access and whether it is static or not.
    /// </summary>
    const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Type P = typeof(Plugin);
    /// <summary>
    /// All LoadAsset calls use this one bundle, and the plugin gets it as "asset", so it finds the
    /// prefabs that BuildUi prepares.
    /// </summary>
    private protected readonly AssetBundle Bundle = AssetBundle.LoadFromStream(Stream.Null);
    private protected readonly Player Me;
    private protected readonly Plugin PluginInstance;
    readonly List<Harmony> patches = new List<Harmony>();

    protected World()
    {
        // The plugin's state is static and outlives a test, so it is cleared before anything
        // builds on it; otherwise one test's callbacks and cooldowns would leak into the next.
        Engine.Reset();
        UnityEngine.Debug.Logged.Clear();
        Player.m_localPlayer = null;
        foreach (var e in new[] { "SpellUse", "SpellCooldown", "SpellToggle", "SpellDuration" }) Set(e, null);
        Array.Clear(Get<float[]>("CurrentCooldowns"));
        Set("IsInDelayedInvoke", false);
        Set("CurrentClass", Plugin.Class.NONE);
        Array.Clear(Static<bool[]>("UIHandler", "EnergyUse"));
        Array.Clear(Static<bool[]>("UIHandler", "DurationUse"));

        // Each test gets a fresh root, so the config file starts empty and tests never share
        // files.
        Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "MagicOverhaulTests", Guid.NewGuid().ToString());
        Make<ZNet>("ZNet");
        var hammer = Bundle.LoadAsset<GameObject>("Hammer");
        hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammer.AddComponent<PieceTable>();
        // The callback runs while the object is inactive, so the component's Awake already sees
        // these fields set.
        Make<ZNetScene>("ZNetScene", s => s.m_prefabs.Add(hammer));
        // The database holds the items whose presence the status-effect registrations check for.
        Make<ObjectDB>("ObjectDB", db => db.m_items.AddRange(new[] { "_ABC6B536", "PrefabName", "skillData.json", "bundles", "LimpToggle" }.Select(n => Bundle.LoadAsset<GameObject>(n))));
        Make<ZoneSystem>("ZoneSystem");
        Make<MessageHud>("MessageHud");
        var text = Bundle.LoadAsset<GameObject>("WorldText");
        text.AddComponent<RectTransform>();
        text.AddComponent<Text>();
        Make<DamageText>("DamageText", d => d.m_worldTextBase = text);
        // A 1 m thick box centred at y = -0.5 has its top face at y = 0, where the player stands.
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Default") };
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);

        Me = MakeCharacter<Player>("Player", Vector3.zero);
        Me.m_unarmedWeapon = Bundle.LoadAsset<GameObject>("PlayerUnarmed").AddComponent<ItemDrop>();
        Me.m_unarmedWeapon.m_itemData.m_shared.m_skillType = Skills.SkillType.Unarmed;
        var hands = Me.gameObject.AddComponent<VisEquipment>();
        hands.m_leftHand = Child(Me.transform, "LeftHand");
        hands.m_rightHand = Child(Me.transform, "RightHand");
        var camera = Make<GameCamera>("GameCamera");
        camera.gameObject.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 1, 0);
        // This comes after the hands and camera exist, since the local player is expected to have
        // them.
        Me.SetLocalPlayer();

        PluginInstance = (Plugin)new GameObject("MagicOverhaul").AddComponent(P);
        // The second argument saves the file at once. The rebind test reads it back from disk.
        var config = new ConfigFile(Path.Combine(Paths.GameRootPath, "MagicOverhaul.cfg"), true);
        PluginInstance.Config = config;
        Set("_thistype", PluginInstance);
        var hotkeys = Get<ConfigEntry<KeyCode>[]>("SpellHotkey");
        // Index i is bound as "Spell i+1", which matches the "Spell 3 = J" line the rebind test
        // looks for.
        for (int i = 0; i < 4; i++) hotkeys[i] = config.Bind("Hotkeys", "Spell " + (i + 1), Get<KeyCode[]>("defaultHotkeys")[i], "");
        Set("UseAltHotkey", config.Bind("Hotkeys", "Alt", false));
        Set("UIx", config.Bind("UI", "X", 330, ""));
        Set("UIy", config.Bind("UI", "Y", 140, ""));
        Set("UIscaleX", config.Bind("UI", "ScaleX", 1f, ""));
        Set("UIscaleY", config.Bind("UI", "ScaleY", 1f, ""));
        Set("asset", Bundle);
        Set("AUsrc", new GameObject("Click").AddComponent<AudioSource>());
        Set("FirstInit", false);
        var words = Get<Dictionary<string, string>>("_magicLocalization");
        // Each text maps to its own key, so the UI shows the raw token that the tests compare
        // against.
        foreach (var key in new[] { "$MO_hotkey_button_text_placeholder", "$MO_gui_player_name", "$MO_gui_player_class_name_text", "$MO_gui_player_class_name_text_placeholder" }) words[key] = key;
        // This must run before the UI builders below, because they look up these children.
        BuildUi();

        Call("WriteDefaultOptions");
        // The null is wrapped in an array so it is passed as one argument rather than as a null
        // argument list.
        Call("BuildMainData", new object[] { null });
        Static("UIHandler", "Build");
        Static("AtlasHandler", "Build");
        Static("FeedbackUI", "Build");
        Call("LoadExternalAnimations");
        Call("BuildSkillData");
    }

    public void Dispose()
    {
        // Each Harmony id is unique to this test, so only this test's patches are removed.
        foreach (var h in patches) h.UnpatchAll(h.Id);
    }

    // ---- plugin members, reached the way the plugin's own code would ----

    private protected static MemberInfo Member(Type t, string name) => t.GetMember(name, Any).First();

    /// <summary>
    /// A null target reads a static member.
    /// </summary>
    private protected static T Get<T>(string name, object target = null) => (T)Value(P, name, target);
    private protected static void Set(string name, object value, object target = null) => SetValue(P, name, value, target);

    static object Value(Type t, string name, object target) => Member(t, name) switch
    {
        FieldInfo f => f.GetValue(target),
        PropertyInfo p => p.GetValue(target),
        _ => throw new ArgumentException(name)
    };

    static void SetValue(Type t, string name, object value, object target)
    {
        if (Member(t, name) is FieldInfo f) f.SetValue(target, value);
        else ((PropertyInfo)Member(t, name)).SetValue(target, value);
    }

    private protected static Type Nested(string type) => P.GetNestedType(type, Any);
    private protected static T Static<T>(string type, string name) => (T)Value(Nested(type), name, null);
    private protected static void SetStatic(string type, string name, object value) => SetValue(Nested(type), name, value, null);
    private protected static object Static(string type, string method, params object[] args) => Invoke(Nested(type), null, method, args);

    private protected object Call(string method, params object[] args) => Invoke(P, PluginInstance, method, args);
    private protected static object Call(object target, string method, params object[] args) => Invoke(target.GetType(), target, method, args);

    static object Invoke(Type t, object target, string method, object[] args)
    {
        // The first method with this name and argument count wins, so overloads with the same
        // count cannot be told apart.
        var m = t.GetMethods(Any).First(x => x.Name == method && x.GetParameters().Length == args.Length);
        try
        {
            return m.Invoke(m.IsStatic ? null : target, args);
        }
        catch (TargetInvocationException e)
        {
            // The plugin's own exception is rethrown, so tests see it instead of the reflection
            // wrapper.
            throw e.InnerException;
        }
    }

    /// <summary>
    /// Both dictionaries are keyed by the class enum's name.
    /// </summary>
    private protected static Plugin.ClassData Data(Plugin.Class c) => Get<Dictionary<string, Plugin.ClassData>>("mainData")[c.ToString()];
    private protected static Plugin.SkillData Skill(Plugin.Class c) => Get<Dictionary<string, Plugin.SkillData>>("MagicSkillData")[c.ToString()];
    private protected static float Energy { get => Static<float>("UIHandler", "Energy"); set => SetStatic("UIHandler", "Energy", value); }
    private protected static bool[] EnergyUse => Static<bool[]>("UIHandler", "EnergyUse");
    private protected static bool[] DurationUse => Static<bool[]>("UIHandler", "DurationUse");
    private protected static float[] Cooldowns => Get<float[]>("CurrentCooldowns");
    private protected static HitData HitBy(Character attacker, float damage)
    {
        var hit = new HitData();
        hit.m_damage.m_damage = damage;
        hit.SetAttacker(attacker);
        return hit;
    }

    private protected static void Cast(int slot) => Get<Action<int>>("SpellUse")(slot);

    /// <summary>Applies one of the plugin's patch classes until the test ends.</summary>
    private protected void Patch(params Type[] patchClasses)
    {
        // A fresh id keeps this test's patches apart from those of every other test.
        var h = new Harmony("MagicOverhaul.Tests." + Guid.NewGuid());
        foreach (var t in patchClasses) h.CreateClassProcessor(t).Patch();
        patches.Add(h);
    }

    /// <summary>Makes a class current and adds its component, so its Awake runs.</summary>
    private protected T UseClass<T>(Plugin.Class c) where T : Component
    {
        Set("CurrentClass", c);
        // The object is active, so Awake runs inside AddComponent with CurrentClass already set.
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // ---- the scene ----

    private protected static void Frames(float seconds, float step = 0.02f)
    {
        // The 1e-4 margin absorbs float drift in t, so 0.5 s at 0.02 runs 25 frames, not 26.
        for (float t = 0; t < seconds - 1e-4f; t += step) Engine.Frame(step);
    }

    private protected static T Make<T>(string name, Action<T> before = null) where T : Component
    {
        var go = new GameObject(name);
        // The object stays inactive until the callback has run; Awake fires on SetActive(true).
        go.SetActive(false);
        var c = go.AddComponent<T>();
        before?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    private protected static Transform Child(Transform parent, string path, params Type[] components)
    {
        var t = parent;
        // Existing children are reused, so "StartKeyHotkey" and "StartKeyHotkey/Alt" end up
        // sharing one node.
        foreach (var part in path.Split('/'))
        {
            var next = t.Find(part);
            if (next == null)
            {
                next = new GameObject(part).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        // Components go on the last path segment only.
        foreach (var c in components) t.gameObject.AddComponent(c);
        return t;
    }

    /// <summary>A character with the parts the game gives one: view, animation, body, collider, visual.</summary>
    private protected static T MakeCharacter<T>(string name, Vector3 position) where T : Character
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("character") };
        // The object stays inactive until every part is added, so the character's Awake finds them
        // all.
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        go.AddComponent<ZSyncAnimation>();
        go.AddComponent<Rigidbody>();
        var box = go.AddComponent<CapsuleCollider>();
        // A 2 m capsule centred 1 m up spans y 0 to 2, with the feet at the given position.
        box.height = 2f;
        box.center = Vector3.up;
        var visual = Child(go.transform, "Visual", typeof(Animator), typeof(CharacterAnimEvent));
        visual.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "Attack1" }, new AnimationClip { name = "Run" });
        var c = go.AddComponent<T>();
        go.SetActive(true);
        return c;
    }

    private protected static Humanoid Creature(Vector3 position)
    {
        var c = MakeCharacter<Humanoid>("Creature", position);
        c.gameObject.AddComponent<MonsterAI>();
        return c;
    }

    /// <summary>The bundle's UI prefabs with the parts the UI builders look up.</summary>
    void BuildUi()
    {
        var bar = Bundle.LoadAsset<GameObject>("MagicUI").transform;
        Child(bar, "MAIN", typeof(RectTransform));
        Child(bar, "MAIN/RESIZE", typeof(RectTransform));
        Child(bar, "ENERGYBAR", typeof(Image));
        Child(bar, "CLASSNAME", typeof(Text));
        for (int i = 1; i <= 4; i++)
        {
            // There is one child per slot, named "SKILL (1)" to "SKILL (4)".
            var skill = Child(bar, $"SKILL ({i})", typeof(Image));
            Child(skill, "Cooldown", typeof(Image));
            Child(skill, "Cancel");
            Child(skill, "ManaBackground/MANA", typeof(Text));
            Child(skill, "DurationBarBG/DurationBar/Fill", typeof(Image));
            Child(skill, "HOTKEY", typeof(Text));
        }

        var altar = Bundle.LoadAsset<GameObject>("Class Name").transform;
        foreach (var n in new[] { "Class Name", "Class name LVL", "Name text", "Class type", "Class name text" }) Child(altar, n, typeof(Text));
        foreach (var n in new[] { "Exit_Button", "Feedback_button", "Skip_button", "Change_button", "Set_button", "Visit_button", "StartKeyHotkey", "SelectButton/Button" }) Child(altar, n, typeof(Button));
        foreach (var n in new[] { "NextPage", "PrevoisoulyPage" }) Child(altar, n, typeof(Button), typeof(Image));
        Child(altar, "StartKeyHotkey/Alt");
        Child(altar, "StartKeyHotkey/Default");
        Child(altar, "PressKeyText");
        for (int i = 1; i <= 4; i++)
        {
            Child(altar, $"LVL{i}/LVL (1)", typeof(Image));
            Child(altar, $"Level_{i}/Text", typeof(Text));
            Child(altar, $"Level_{i}/Key", typeof(Text));
        }

        var skills = Bundle.LoadAsset<GameObject>("Skill_UI").transform;
        Child(skills, "Main");
        // There are ten panels, "Panel1" to "Panel10"; the skill panel test reads Panel2.
        for (int i = 1; i <= 10; i++)
        {
            Child(skills, $"Panel{i}/Name", typeof(Text));
            Child(skills, $"Panel{i}/Level", typeof(Text));
            Child(skills, $"Panel{i}/Level/Slider", typeof(Image));
            Child(skills, $"Panel{i}/EXP/Slider", typeof(Image));
        }
    }
}
