// Stand-in for the game's own classes (assembly_valheim), written for MagicOverhaul from how the
// plugin calls them: the networked scene in one process, the item and status-effect database,
// hits and the world's helpers. It is not the game's code, and nothing goes over a network: the
// local peer is the only one, and every call addressed to it is dispatched to what it registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID o && Equals(o);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>A networked object's key/value store.</summary>
public class ZDO
{
    static uint nextID = 1;
    public ZDOID m_uid;
    public long m_owner;
    public Vector3 m_position;
    readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public ZDO(long owner)
    {
        m_owner = owner;
        m_uid = new ZDOID(owner, nextID++);
    }

    public void SetPosition(Vector3 pos) => m_position = pos;
    public void Set(string name, Vector3 value) => values[name] = value;
    public void Set(string name, int value) => values[name] = value;
    public void Set(string name, bool value) => values[name] = value;
    public Vector3 GetVec3(string name, Vector3 defaultValue) => values.TryGetValue(name, out var v) ? (Vector3)v : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => values.TryGetValue(name, out var v) ? (int)v : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => values.TryGetValue(name, out var v) ? (bool)v : defaultValue;
}

/// <summary>Bytes written and read back in the same order, at one position that both move on.</summary>
public class ZPackage
{
    readonly MemoryStream stream = new MemoryStream();
    readonly BinaryWriter writer;
    readonly BinaryReader reader;

    public ZPackage()
    {
        writer = new BinaryWriter(stream);
        reader = new BinaryReader(stream);
    }

    public ZPackage(byte[] data) : this()
    {
        writer.Write(data);
        stream.Position = 0;
    }

    public byte[] GetArray() => stream.ToArray();
    public void SetPos(int pos) => stream.Position = pos;

    public void Write(bool data) => writer.Write(data);
    public void Write(int data) => writer.Write(data);
    public void Write(long data) => writer.Write(data);
    public void Write(float data) => writer.Write(data);
    public void Write(string data) => writer.Write(data);
    public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
    public void Write(ZDOID id) { Write(id.UserID); writer.Write(id.ID); }

    public bool ReadBool() => reader.ReadBoolean();
    public int ReadInt() => reader.ReadInt32();
    public long ReadLong() => reader.ReadInt64();
    public float ReadSingle() => reader.ReadSingle();
    public string ReadString() => reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    public ZDOID ReadZDOID() => new ZDOID(ReadLong(), reader.ReadUInt32());
}

static class Rpc
{
    /// <summary>Each delivery gets its own copy of a package or hit, read from the start.</summary>
    internal static object Copy(object arg) => arg switch
    {
        ZPackage p => new ZPackage(p.GetArray()),
        HitData h => h.Clone(),
        _ => arg
    };

    internal static void Dispatch(Dictionary<string, Delegate> handlers, long sender, string method, object[] parameters)
    {
        if (handlers.TryGetValue(method, out var handler))
            handler.DynamicInvoke(new object[] { sender }.Concat(parameters.Select(Copy)).ToArray());
    }
}

public class ZNetView : MonoBehaviour
{
    public static long Everybody = 0L;
    public ZDO m_zdo;
    public bool m_persistent = true;
    readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

    void Awake() => m_zdo = new ZDO(ZNet.LocalPeer);

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => IsValid() && m_zdo.m_owner == ZNet.LocalPeer;
    public void SetPersistent(bool persistent) => m_persistent = persistent;
    public void Register<T>(string name, Action<long, T> f) => handlers[name] = f;

    /// <summary>Sent to the object's owner, which is this peer when it owns the object.</summary>
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.m_owner, method, parameters);

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (targetID == Everybody || targetID == ZNet.LocalPeer) Rpc.Dispatch(handlers, ZNet.LocalPeer, method, parameters);
    }

    public void Destroy()
    {
        if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else UnityEngine.Object.Destroy(gameObject);
    }
}

public class ZRoutedRpc
{
    public static long Everybody = 0L;
    public static ZRoutedRpc instance { get; private set; }
    readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

    public ZRoutedRpc() => instance = this;

    public void Register<T>(string name, Action<long, T> f) => handlers[name] = f;

    /// <summary>Without a target the call goes to the server, which is this peer when it serves.</summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        // On a peer that is not the server, this stub delivers nothing, whereas the game sends the
        // call to the server.
        if (ZNet.instance && ZNet.instance.IsServer()) InvokeRoutedRPC(ZNet.LocalPeer, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID == Everybody || targetPeerID == ZNet.LocalPeer) Rpc.Dispatch(handlers, ZNet.LocalPeer, methodName, parameters);
    }
}

public class ZRpc { }

public class ZNet : MonoBehaviour
{
    public static long LocalPeer = 1L;
    public static ZNet instance;
    public ZRoutedRpc m_routedRpc;
    public bool m_isServer = true;
    public bool m_isDedicated;
    public readonly List<ZRpc> m_peers = new List<ZRpc>();

    void Awake()
    {
        instance = this;
        m_routedRpc = new ZRoutedRpc();
    }

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;

    /// <summary>A peer's handshake: the peer is taken in.</summary>
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg) => m_peers.Add(rpc);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out var go) ? go : null;
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);

    public GameObject FindInstance(ZDOID id)
    {
        var view = UnityEngine.Object.FindObjectsOfType<ZNetView>().FirstOrDefault(v => v.IsValid() && v.m_zdo.m_uid == id);
        return view ? view.gameObject : null;
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    public readonly List<string> m_triggers = new List<string>();
    public readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
    public readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public static int GetHash(string name) => name.GetStableHashCode();
    public void SetTrigger(string name) => m_triggers.Add(name);
    public void SetBool(int hash, bool value) => m_bools[hash] = value;
    public void SetFloat(int hash, float value) => m_floats[hash] = value;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i && i.name == name);
    public StatusEffect GetStatusEffect(string name) => m_StatusEffects.FirstOrDefault(s => s && s.name == name);

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
    }
}

/// <summary>A character's running status effects.</summary>
public class SEMan
{
    readonly Character character;
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => this.character = character;

    /// <summary>Starts a copy of the database's effect of that name, or refreshes a running one.</summary>
    public StatusEffect AddStatusEffect(string name, bool resetTime = false)
    {
        var running = m_statusEffects.FirstOrDefault(s => s.name == name);
        if (running != null)
        {
            if (resetTime) running.m_time = 0f;
            return running;
        }
        var template = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(name) : null;
        if (template == null) return null;
        var se = UnityEngine.Object.Instantiate(template);
        se.name = template.name;
        se.Setup(character);
        m_statusEffects.Add(se);
        return se;
    }

    public bool HaveStatusEffect(string name) => m_statusEffects.Any(s => s.name == name);

    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToList())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone())
            {
                se.Stop();
                m_statusEffects.Remove(se);
            }
        }
    }

    public void ApplyStatusEffectSpeedMods(ref float speed)
    {
        foreach (var se in m_statusEffects) se.ModifySpeed(ref speed);
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (var se in m_statusEffects) se.ModifyAttack(skill, ref hitData);
    }

    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (var se in m_statusEffects) se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse);
    }

    public void ModifyRunStaminaDrain(float baseDrain, ref float drain)
    {
        foreach (var se in m_statusEffects) se.ModifyRunStaminaDrain(baseDrain, ref drain);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public EffectList m_startEffects = new EffectList();
    public Character m_character;
    GameObject[] startEffectInstances = new GameObject[0];

    public virtual void Setup(Character character)
    {
        m_character = character;
        startEffectInstances = m_startEffects.Create(character.transform.position, character.transform.rotation, character.transform);
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public void Stop()
    {
        foreach (var go in startEffectInstances) UnityEngine.Object.Destroy(go);
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifySpeed(ref float speed) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain) { }
}

public class SE_Frost : StatusEffect { }

/// <summary>Burns its character for m_damage every second it runs.</summary>
public class SE_Burning : StatusEffect
{
    public HitData.DamageTypes m_damage;
    float tick;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        tick += dt;
        if (tick < 1f) return;
        tick -= 1f;
        m_character.Damage(new HitData { m_damage = m_damage });
    }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale = 1f)
    {
        return m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab).Select(e =>
            UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot, e.m_attach ? baseParent : null)).ToArray();
    }

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled, m_attach, m_inheritParentRotation, m_inheritParentScale, m_randomRotation, m_scale;
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public int m_toolTier;
    public float m_pushForce;
    public Skills.SkillType m_skill;
    public string m_statusEffect = "";
    public ZDOID m_attacker;

    public HitData Clone() => (HitData)MemberwiseClone();
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);
    public void SetAttacker(Character attacker) => m_attacker = attacker ? attacker.GetZDOID() : ZDOID.None;

    public Character GetAttacker()
    {
        if (m_attacker == ZDOID.None || !ZNetScene.instance) return null;
        var go = ZNetScene.instance.FindInstance(m_attacker);
        return go ? go.GetComponent<Character>() : null;
    }

    public enum DamageModifier { Normal, Resistant, Weak, Immune }

    public struct DamageTypes
    {
        public float m_damage, m_chop, m_fire, m_frost, m_lightning;

        public float GetTotalDamage() => m_damage + m_chop + m_fire + m_frost + m_lightning;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_chop *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
        }
    }
}

/// <summary>Takes chop damage from hits whose tool tier reaches m_minToolTier; gone at 0 health.</summary>
public class TreeBase : MonoBehaviour
{
    public int m_minToolTier;
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit.m_toolTier < m_minToolTier) return;
        m_health -= hit.m_damage.m_chop;
        if (m_health <= 0f) UnityEngine.Object.Destroy(gameObject);
    }
}

public class TreeLog : TreeBase { [MethodImpl(MethodImplOptions.NoInlining)] public new void Damage(HitData hit) => base.Damage(hit); }

public class Destructible : TreeBase { [MethodImpl(MethodImplOptions.NoInlining)] public new void Damage(HitData hit) => base.Damage(hit); }

/// <summary>Destroys its object once the timeout has passed after Trigger.</summary>
public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;

    public void Trigger() => Trigger(m_timeout);
    public void Trigger(float timeout) => StartCoroutine(DestroyAfter(timeout));

    System.Collections.IEnumerator DestroyAfter(float timeout)
    {
        yield return new WaitForSecondsRealtime(timeout);
        var view = GetComponent<ZNetView>();
        if (view) view.Destroy();
        else UnityEngine.Object.Destroy(gameObject);
    }
}

/// <summary>Flies by its velocity each physics step and hits the first other character it reaches.</summary>
public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public Skills.SkillType m_skill;
    public string m_statusEffect = "";
    public float m_ttl = 4f;
    public Character m_owner;
    public Vector3 m_vel;

    /// <summary>
    /// This stub ignores hitNoise, hitData and item, so damage, skill and status effect come only
    /// from the fields set on the projectile; the game takes them from hitData.
    /// </summary>
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item)
    {
        m_owner = owner;
        m_vel = velocity;
    }

    void FixedUpdate()
    {
        transform.position = transform.position + m_vel * Time.fixedDeltaTime;
        m_ttl -= Time.fixedDeltaTime;
        var near = new List<Character>();
        Character.GetCharactersInRange(transform.position, 1f, near);
        var target = near.FirstOrDefault(c => c != m_owner);
        if (target)
        {
            var hit = new HitData { m_damage = m_damage, m_skill = m_skill, m_statusEffect = m_statusEffect };
            hit.SetAttacker(m_owner);
            target.Damage(hit);
        }
        if (target || m_ttl <= 0f) ZNetScene.instance.Destroy(gameObject);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft, Center }
    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(text);
        UnityEngine.Debug.Log("[" + type + "] " + text);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    void Awake() => instance = this;
}

/// <summary>Flat ground at m_groundHeight; solid height is the top of what stands on it.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_groundHeight;

    void Awake() => instance = this;

    /// <summary>
    /// This stub returns m_groundHeight wherever p lies, whereas the game samples the terrain
    /// height at p.
    /// </summary>
    public float GetGroundHeight(Vector3 p) => m_groundHeight;

    public float GetSolidHeight(Vector3 p)
    {
        int mask = LayerMask.GetMask("Default", "static_solid", "terrain", "piece");
        return Physics.Raycast(new Vector3(p.x, p.y + 1000f, p.z), -Vector3.up, out var hit, 2000f, mask)
            ? System.Math.Max(hit.point.y, m_groundHeight) : m_groundHeight;
    }
}

public class Localization
{
    static Localization current;
    public static Localization instance => current ??= new Localization();
    public string m_language = "English";
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;

    /// <summary>Replaces each known "$word" with its text; unknown words stay.</summary>
    public string Localize(string text) => m_words.Aggregate(text, (t, w) => t.Replace("$" + w.Key, w.Value));
}

public static class ZInput
{
    static readonly HashSet<string> held = new HashSet<string>();
    static readonly HashSet<string> down = new HashSet<string>();
    static int downFrame;

    public static bool GetButton(string name) => held.Contains(name);
    public static bool GetButtonDown(string name) => downFrame == Engine.FrameCount && down.Contains(name);

    /// <summary>The host presses (true) or releases (false) a button; a press counts as down for this frame.</summary>
    public static void SetButton(string name, bool pressed)
    {
        if (downFrame != Engine.FrameCount) down.Clear();
        downFrame = Engine.FrameCount;
        if (pressed && held.Add(name)) down.Add(name);
        if (!pressed) held.Remove(name);
    }
}

public class DamageText : MonoBehaviour
{
    public static DamageText instance;
    public GameObject m_worldTextBase;
    public List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();
    public float m_textDuration = 1.5f;

    void Awake() => instance = this;

    /// <summary>Each text's timer counts up; past the duration the text is removed.</summary>
    void Update()
    {
        foreach (var t in m_worldTexts.ToList())
        {
            t.m_timer += Time.deltaTime;
            if (t.m_timer <= m_textDuration) continue;
            UnityEngine.Object.Destroy(t.m_gui);
            m_worldTexts.Remove(t);
        }
    }

    public class WorldTextInstance
    {
        public Vector3 m_worldPos;
        public GameObject m_gui;
        public float m_timer;
        public Text m_textField;
    }
}

public class Menu : MonoBehaviour
{
    /// <summary>The player confirmed the logout: there is no local player any more.</summary>
    public void OnLogoutYes() => Player.m_localPlayer = null;
}

public class InventoryGui : MonoBehaviour
{
    public bool m_open;

    void Update()
    {
        if (ZInput.GetButton("Inventory")) m_open = !m_open;
    }
}

/// <summary>Turns the movement buttons into the local player's move direction.</summary>
public class PlayerController : MonoBehaviour
{
    void FixedUpdate()
    {
        var player = GetComponent<Player>();
        if (player != Player.m_localPlayer) return;
        var dir = Vector3.zero;
        if (ZInput.GetButton("Forward")) dir = dir + player.transform.forward;
        if (ZInput.GetButton("Backward")) dir = dir - player.transform.forward;
        if (ZInput.GetButton("Left")) dir = dir - player.transform.right;
        if (ZInput.GetButton("Right")) dir = dir + player.transform.right;
        player.m_moveDir = dir.normalized;
    }
}
