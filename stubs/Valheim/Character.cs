// Stand-in for the game's own classes (assembly_valheim), written for MagicOverhaul from how the
// plugin calls them: characters, players and their items. It is not the game's code; members the
// game keeps private are public here because the plugin reaches them, and every method a Harmony
// patch targets exists with the parameter names the patch binds.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every run (FNV-1a over the UTF-16 code units).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None, Swords, Knives, Bows, Unarmed }
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, Monsters }

    static readonly List<Character> all = new List<Character>();
    public static int onGround = ZSyncAnimation.GetHash("onGround");
    public static int inWater = ZSyncAnimation.GetHash("inWater");
    public static int forward_speed = ZSyncAnimation.GetHash("forward_speed");

    public ZNetView m_nview;
    public ZSyncAnimation m_zanim;
    public Animator m_animator;
    public Rigidbody m_body;
    public GameObject m_visual;
    public Transform m_eye;
    public SEMan m_seman;
    public Faction m_faction = Faction.Monsters;
    public bool m_boss;
    public bool m_flying;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public float m_speed = 4f;
    public float m_lastGroundTouch;
    public float m_maxAirAltitude;
    public float m_swimTimer;
    public float m_waterLevel = -10000f;
    public Vector3 m_moveDir;
    public Vector3 m_currentVel;
    public Quaternion m_lookYaw = Quaternion.identity;

    public static List<Character> GetAllCharacters()
    {
        all.RemoveAll(c => !c);
        return all;
    }

    /// <summary>Every live character nearer than radius, players and the caller included.</summary>
    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        characters.AddRange(all.Where(c => c && Vector3.Distance(c.transform.position, point) < radius));
    }

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_animator = GetComponentInChildren<Animator>();
        m_body = GetComponent<Rigidbody>();
        m_visual = transform.Find("Visual")?.gameObject;
        m_eye = transform.Find("EyePos") ?? transform;
        m_seman = new SEMan(this);
        m_nview?.Register<HitData>("Damage", RPC_Damage);
        all.Add(this);
    }

    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_health <= 0f;
    public virtual bool InAttack() => false;
    public bool IsOnGround() => m_lastGroundTouch < 0.2f;
    /// <summary>
    /// This stub always returns false, whereas the game's player becomes encumbered once its
    /// carried weight passes its limit.
    /// </summary>
    public bool IsEncumbered() => false;
    public bool IsTeleporting() => false;
    public bool IsBoss() => m_boss;
    public bool InWater() => m_waterLevel > transform.position.y;
    public virtual bool IsDebugFlying() => false;
    public Vector3 GetMoveDir() => m_moveDir;
    public Vector3 GetLookDir() => m_eye.forward;
    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.m_zdo.m_uid : ZDOID.None;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public void SetHealth(float health) => m_health = Mathf.Clamp(health, 0f, m_maxHealth);
    /// <summary>
    /// This stub ignores showText, whereas the game shows the healed amount when it is set.
    /// </summary>
    public void Heal(float hp, bool showText = true) => SetHealth(m_health + hp);
    public void Stagger(Vector3 forceDirection) => m_zanim?.SetTrigger("stagger");

    /// <summary>
    /// This stub neither checks nor uses stamina, whereas the game's jump needs enough stamina and
    /// spends it.
    /// </summary>
    public void Jump()
    {
        if (!IsOnGround()) return;
        m_body.velocity = m_body.velocity + Vector3.up * 8f;
        m_lastGroundTouch = 1f;
    }

    /// <summary>The attacker's effects shape the hit, then it goes to the owner as its own copy.</summary>
    public void Damage(HitData hit)
    {
        hit.GetAttacker()?.GetSEMan().ModifyAttack(hit.m_skill, ref hit);
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("Damage", hit);
        else RPC_Damage(0L, hit.Clone());
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        if (this is Player player)
        {
            float total = hit.GetTotalDamage(), armor = player.GetBodyArmor();
            if (total > 0f) hit.ApplyModifier(System.Math.Max(total - armor, 0f) / total);
        }
        ApplyDamage(hit, true, true);
    }

    /// <summary>
    /// This stub ignores showDamageText, triggerEffects and mod, whereas the game uses them for the
    /// damage number and the hit effects.
    /// </summary>
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        SetHealth(m_health - hit.GetTotalDamage());
        if (!string.IsNullOrEmpty(hit.m_statusEffect)) m_seman.AddStatusEffect(hit.m_statusEffect, true);
    }

    public virtual void FixedUpdate()
    {
        if (m_nview != null && !m_nview.IsOwner()) return;
        float dt = Time.fixedDeltaTime;
        UpdateWater(dt);
        m_seman.Update(dt);
        if (IsDebugFlying()) UpdateDebugFly(dt);
        else if (InWater() && !m_flying) UpdateSwiming(dt);
        else if (m_flying) UpdateFlying(dt);
        else UpdateWalking(dt);
        UnderWorldCheck(dt);
        m_lastGroundTouch += dt;
    }

    float Speed()
    {
        float speed = m_speed;
        m_seman.ApplyStatusEffectSpeedMods(ref speed);
        return speed;
    }

    void Move(float dt)
    {
        m_currentVel = m_moveDir * Speed();
        transform.position = transform.position + m_currentVel * dt;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWalking(float dt)
    {
        Move(dt);
        if (m_body != null) m_body.useGravity = true;
        float ground = ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(transform.position) : 0f;
        if (transform.position.y <= ground + 0.1f) m_lastGroundTouch = 0f;
        m_zanim?.SetBool(onGround, IsOnGround());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWater(float dt) => m_zanim?.SetBool(inWater, InWater());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSwiming(float dt)
    {
        Move(dt);
        m_swimTimer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFlying(float dt) => Move(dt);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDebugFly(float dt) => Move(dt);

    /// <summary>A character below the ground is put back on it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnderWorldCheck(float dt)
    {
        if (!ZoneSystem.instance) return;
        var pos = transform.position;
        float ground = ZoneSystem.instance.GetGroundHeight(pos);
        if (pos.y < ground - 1f) transform.position = new Vector3(pos.x, ground, pos.z);
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory();
    public ItemDrop m_unarmedWeapon;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public Attack m_currentAttack;
    public float m_attackDrawTime;

    public ItemDrop.ItemData GetLeftItem() => m_leftItem;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? m_leftItem ?? m_unarmedWeapon?.m_itemData;
    public Inventory GetInventory() => m_inventory;
    public override bool InAttack() => m_currentAttack != null;

    public void HideHandItems(bool onlyRightHand = false, bool animation = true)
    {
        m_rightItem = null;
        if (!onlyRightHand) m_leftItem = null;
    }

    /// <summary>How far the bow is drawn, from 0 to 1 after a second of drawing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage() => Mathf.Clamp01(m_attackDrawTime);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static long nextID = 1;
    public long m_playerID;
    public bool m_debugFly;
    public bool m_ghostMode;
    public float m_lookPitch;
    public float m_stamina = 100f;
    public float m_bodyArmor;
    public float m_guardianPowerCooldown;
    public Dictionary<string, string> m_knownTexts = new Dictionary<string, string>();

    public static List<Player> GetAllPlayers() => GetAllCharacters().OfType<Player>().Where(p => p).ToList();

    public override void Awake()
    {
        m_playerID = nextID++;
        m_faction = Faction.Players;
        base.Awake();
    }

    /// <summary>Nothing to prepare once awake; it is here for the patch that follows it.</summary>
    public void Start() { }

    public override bool IsPlayer() => true;
    public override bool IsDebugFlying() => m_debugFly;
    public long GetPlayerID() => m_playerID;
    public void SetLocalPlayer() => m_localPlayer = this;

    public override void FixedUpdate() => base.FixedUpdate();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseStamina(float v) => m_stamina = System.Math.Max(m_stamina - v, 0f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBodyArmor() => m_bodyArmor;

    public bool StartGuardianPower()
    {
        if (m_guardianPowerCooldown > 0f) return false;
        m_guardianPowerCooldown = 300f;
        return true;
    }

    /// <summary>The local player's keys: jump, run (stamina) and the guardian power.</summary>
    void Update()
    {
        if (this != m_localPlayer) return;
        m_guardianPowerCooldown = System.Math.Max(m_guardianPowerCooldown - Time.deltaTime, 0f);
        if (ZInput.GetButton("Jump")) Jump();
        if (Input.GetKey(KeyCode.LeftShift) && m_moveDir.magnitude > 0f) UseStamina(10f * Time.deltaTime);
        if (ZInput.GetButton("GPower")) StartGuardianPower();
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Animator m_animator;

    void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
    }

    /// <summary>Outside an attack the animation plays at normal speed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (m_animator != null && !m_character.InAttack()) m_animator.speed = 1f;
    }
}

public class FootStep : MonoBehaviour
{
    public int m_steps;

    void FixedUpdate() => UpdateFootstep();

    /// <summary>Counts a step for each physics step the character moves.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFootstep()
    {
        var c = GetComponentInParent<Character>();
        if (c != null && c.m_currentVel.magnitude > 0f) m_steps++;
    }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;

    /// <summary>A shot takes one piece of ammo.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UseAmmo()
    {
        if (m_ammoItem != null && m_ammoItem.m_stack > 0) m_ammoItem.m_stack--;
    }

    /// <summary>The hit moment: ammo is used and every other character just ahead is struck.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        UseAmmo();
        var targets = new List<Character>();
        Character.GetCharactersInRange(m_character.transform.position + m_character.transform.forward, 1.5f, targets);
        foreach (var t in targets.Where(t => t != m_character))
        {
            var hit = new HitData { m_damage = m_weapon.GetDamage(), m_skill = m_weapon.m_shared.m_skillType };
            hit.SetAttacker(m_character);
            t.Damage(hit);
        }
    }
}

public class BaseAI : MonoBehaviour
{
    public bool m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;
}

public class MonsterAI : BaseAI
{
    public Character m_targetCreature;
    public ZDOID m_targetInfo;
    public void SetTargetInfo(ZDOID targetID) => m_targetInfo = targetID;
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand;
    public Transform m_rightHand;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;

        public HitData.DamageTypes GetDamage() => m_shared.m_damages;
        public float GetBlockPower(float skillFactor) => GetBlockPower(m_quality, skillFactor);

        /// <summary>The item's block power, raised by its quality and by the skill factor.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBlockPower(int quality, float skillFactor) => m_shared.m_blockPower * quality * (1f + skillFactor);

        public enum ItemType { None, OneHandedWeapon, TwoHandedWeapon, Bow, Ammo, Material }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public PieceTable m_buildPieces;
            public HitData.DamageTypes m_damages;
            public float m_blockPower;
        }
    }
}

public class Inventory
{
    readonly Dictionary<(int, int), ItemDrop.ItemData> slots = new Dictionary<(int, int), ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item, int x, int y) => slots[(x, y)] = item;
    public ItemDrop.ItemData GetItemAt(int x, int y) => slots.TryGetValue((x, y), out var item) ? item : null;
    public int CountItems(string name) => slots.Values.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount)
    {
        foreach (var pair in slots.Where(p => p.Value.m_shared.m_name == name).ToList())
        {
            int take = System.Math.Min(amount, pair.Value.m_stack);
            pair.Value.m_stack -= take;
            amount -= take;
            if (pair.Value.m_stack <= 0) slots.Remove(pair.Key);
            if (amount <= 0) return;
        }
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Piece : MonoBehaviour
{
    public bool m_canBeRemoved = true;
}
