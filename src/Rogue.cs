/*
 * Adds a Rogue class to the game through BepInEx and Harmony patches. Its prefabs are registered
 * with the network scene, and a Mark status effect is added to the object database. Damage patches
 * turn knife hits from behind and hits on marked targets into multiplied damage. Ability presses
 * on the ROGUE component start a grenade, toggle a clone, or mark a character found by a camera
 * raycast. The two Character patches share state through HitData: the Damage prefix tags a
 * backstab with tool tier 995, and the ApplyDamage prefix reads that tag.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using System.Collections;
using static Skills;
using Vector3 = UnityEngine.Vector3;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal partial class DRUID : MonoBehaviour, IClass
        {
            internal sealed partial class Locals
            {
                /// <summary>
                /// Both range checks measure straight-line distance from this player to the other
                /// and accept up to 20 units, edge included.
                /// </summary>
                internal bool InBuffRange(Player other) => Vector3.Distance(player.transform.position, other.transform.position) <= 20f;
                internal bool InHealRange(Player other) => Vector3.Distance(player.transform.position, other.transform.position) <= 20f;
            }
        }

        // ROGUE trigger
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal abstract class RogueZnet
        {
            /// <summary>
            /// Adds each Rogue prefab to the scene's list and to its name-hash lookup, so instances
            /// can be resolved by name hash. Every ROGUE prefab field must already be assigned,
            /// because the name of each one is read here.
            /// </summary>
            static void Postfix(ZNetScene __instance)
            {
                var check = false;
                if (__instance == null) check = true;
                if (check) return;
                __instance.m_prefabs.Add(ROGUE.MarkEffect);
                __instance.m_namedPrefabs.Add(ROGUE.MarkEffect.name.GetStableHashCode(), ROGUE.MarkEffect);
                __instance.m_prefabs.Add(ROGUE.GrenadePrefab);
                __instance.m_namedPrefabs.Add(ROGUE.GrenadePrefab.name.GetStableHashCode(), ROGUE.GrenadePrefab);
                __instance.m_prefabs.Add(ROGUE.GrenadeExplosion);
                __instance.m_namedPrefabs.Add(ROGUE.GrenadeExplosion.name.GetStableHashCode(), ROGUE.GrenadeExplosion);
                __instance.m_prefabs.Add(ROGUE.RogueClone);
                __instance.m_namedPrefabs.Add(ROGUE.RogueClone.name.GetStableHashCode(), ROGUE.RogueClone);
                __instance.m_prefabs.Add(ROGUE.RogueTeleport);
                __instance.m_namedPrefabs.Add(ROGUE.RogueTeleport.name.GetStableHashCode(), ROGUE.RogueTeleport);
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private abstract class RogueMarkPatch1
        {
            /// <summary>
            /// Runs only for hits made by the local player while holding a Knives-skill item in the
            /// right hand.
            /// </summary>
            static void Prefix(Character __instance, ref HitData hit)
            {
                if (Player.m_localPlayer == null) return;
                var player = Player.m_localPlayer;
                var activate = false;
                if (player == hit.GetAttacker() && player.GetRightItem() != null)
                    activate = player.GetRightItem().m_shared.m_skillType == SkillType.Knives;
                if (activate)
                {
                    // The first angle is the yaw from player to target and the second is the
                    // target's facing yaw. When they are within 50 degrees, the player is behind
                    // the target. Example: a target facing 90° with the player directly behind
                    // gives an attack yaw of 90°, a delta of 0, and a backstab. From the front the
                    // attack yaw is 270°, the delta is 180°, and there is no backstab.
                    var direct = (__instance.transform.position - player.transform.position).normalized;
                    var attackAngle = Quaternion.LookRotation(direct).eulerAngles.y;
                    var facingAngle = Quaternion.LookRotation(__instance.transform.forward).eulerAngles.y;
                    if (Mathf.Abs(Mathf.DeltaAngle(attackAngle, facingAngle)) <= 50f)
                    {
                        MagicOverhaul.CreateWorldText(player.transform.position + player.transform.forward * 0.8f + Vector3.up * 1.5f);
                        // Tool tier 995 marks this hit as a backstab for the ApplyDamage prefix.
                        // The push force slot carries the Rogue multiplier that the prefix later
                        // applies to the damage.
                        hit.m_toolTier = 995;
                        var pushForce = MagicOverhaul.mainData[MagicOverhaul.Class.Rogue.ToString()].values[2];
                        hit.m_pushForce = MagicOverhaul.SlotValue(pushForce, 2);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        private abstract class RogueMarkPatch2
        {
            /// <summary>
            /// A marked target has its damage scaled by the Rogue value at index 3. A backstab is
            /// then also scaled by the value held in m_pushForce, so a backstab on a marked target
            /// gets both multipliers.
            /// </summary>
            static void Prefix(Character __instance, ref HitData hit)
            {
                if (__instance.GetSEMan().HaveStatusEffect("Mark"))
                    hit.ApplyModifier(MagicOverhaul.mainData[MagicOverhaul.Class.Rogue.ToString()].values[3]);
                if (hit.m_toolTier == 995)
                {
                    var push = hit.m_pushForce;
                    hit.ApplyModifier(push);
                }
            }
        }

        // Add ROGUE's StatusEffect Mark
        internal abstract class RogueDBPatches
        {
            /// <summary>
            /// Skips the database when it has no items or lacks the LimpToggle prefab. It also
            /// skips when an effect named Mark already exists, so running after both Awake and
            /// CopyOtherDB adds the effect only once.
            /// </summary>
            private static void AddMarkEffect(ObjectDB objectDB)
            {
                if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0) return;
                if (ObjectDB.instance.GetItemPrefab("LimpToggle") == null) return;
                if (objectDB.m_StatusEffects.Find(se => se.name == "Mark")) return;
                objectDB.m_StatusEffects.Add(ScriptableObject.CreateInstance<SE_RogueMark>());
            }

            [HarmonyPatch(typeof(ObjectDB), "Awake")]
            internal abstract class ObjectDBAwake
            {
                public static void Postfix(ObjectDB __instance)
                {
                    AddMarkEffect(__instance);
                }
            }

            [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
            internal abstract class ObjectDBCopyOtherDB
            {
                public static void Postfix(ObjectDB __instance)
                {
                    AddMarkEffect(__instance);
                }
            }
        }

        internal class SE_RogueMark : StatusEffect
        {
            /// <summary>
            /// The Mark lasts 10 seconds, takes its icon from the fourth Rogue sprite, and on start
            /// attaches MarkEffect to the marked character, following its rotation and scale.
            /// </summary>
            public SE_RogueMark()
            {
                name = "Mark";
                m_icon = MagicOverhaul.mainData[MagicOverhaul.Class.Rogue.ToString()].sprite[3];
                m_name = "Mark";
                m_ttl = 10.0f;
                m_tooltip = "";
                m_startEffects = new EffectList
                {
                    m_effectPrefabs = new[]
                    {
                        new EffectList.EffectData
                        {
                            m_prefab = ROGUE.MarkEffect,
                            m_enabled = true,
                            m_attach = true,
                            m_inheritParentRotation = true,
                            m_inheritParentScale = true,
                            m_randomRotation = false,
                            m_scale = true
                        }
                    }
                };
            }
        }

        // Scripts for ROGUE
        internal partial class ROGUE : MonoBehaviour, IClass
        {
            public static GameObject MarkEffect;
            public static GameObject GrenadePrefab;
            public static GameObject GrenadeExplosion;
            public static GameObject RogueClone;
            public static GameObject RogueTeleport;
            /// <summary>
            /// Static, so the clone state is shared by every ROGUE instance.
            /// </summary>
            static bool IsCloneActive = false;

            /// <summary>
            /// Raycasts for the mark ability use the same layer mask as the SHAMAN class.
            /// </summary>
            public static int Script_Layermask = SHAMAN.Script_Layermask2;

            /// <summary>
            /// Does nothing unless Rogue is the current class and a local player exists. Index
            /// values other than 0, 1 and 3 fall through without effect. The cooldown and duration
            /// delegates are called only when they are assigned.
            /// </summary>
            public void Use(int index)
            {
                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Rogue) return;
                Player player = Player.m_localPlayer;
                if (!player) return;
                if (index == 0)
                {
                    // The cooldown begins as soon as the grenade routine starts, not when it ends.
                    StartCoroutine(Grenade());
                    if (MagicOverhaul.SpellCooldown != null) MagicOverhaul.SpellCooldown(index);
                    return;
                }
                if (index == 1)
                {
                    // While the flag is false, a press starts the clone routine from the current
                    // position, spawns the teleport effect one unit up, and reports a 10-second
                    // duration. While the flag is true, a press clears it and reports the duration
                    // as ended.
                    if (!IsCloneActive)
                    {
                        StartCoroutine(CloneAndReturn(index, player.transform.position));
                        Instantiate(RogueTeleport, Player.m_localPlayer.transform.position + Vector3.up, Quaternion.identity);
                        if (MagicOverhaul.SpellDuration != null) MagicOverhaul.SpellDuration(index, true, 10);
                    }
                    else
                    {
                        IsCloneActive = false;
                        if (MagicOverhaul.SpellDuration != null) MagicOverhaul.SpellDuration(index, false, 10);
                    }
                    return;
                }
                if (index == 3)
                {
                    // The player's own collider is turned off for the cast so the ray cannot stop
                    // on the caster, then turned back on straight away.
                    Player.m_localPlayer.GetComponent<Collider>().enabled = false;
                    var found = Physics.Raycast(GameCamera.instance.transform.position, player.GetLookDir(),
                        out RaycastHit hit, 80f, Script_Layermask);
                    Player.m_localPlayer.GetComponent<Collider>().enabled = true;
                    var valid = false;
                    if (found && hit.collider && hit.collider.GetComponentInParent<Character>()
                        && hit.collider.GetComponentInParent<Character>() != player)
                        valid = !player.IsDead();
                    if (!valid)
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "", 0, null);
                        return;
                    }
                    // The ray reaches 80 units, but a target whose hit point is more than 50 units
                    // away is still rejected with a message.
                    if (Vector3.Distance(hit.point, player.transform.position) > 50f)
                    {
                        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "", 0, null);
                        return;
                    }
                    var character = hit.collider.GetComponentInParent<Character>();
                    character.GetSEMan().AddStatusEffect("Mark", false);
                    // The cooldown is set only after a Mark is actually applied; invalid or
                    // distant targets cost nothing.
                    if (MagicOverhaul.SpellCooldown != null) MagicOverhaul.SpellCooldown(index);
                }
            }

            /// <summary>
            /// Returns a routine object that carries this component, the ability index and the
            /// start position, so StartCoroutine can drive it as the enumerator.
            /// </summary>
            private IEnumerator CloneAndReturn(int index, Vector3 position)
            {
                var routine = new CloneRoutine(0);
                routine.owner = this;
                routine.index = index;
                routine.vec = position;
                return routine;
            }

            private IEnumerator Grenade()
            {
                var routine = new GrenadeRoutine(0);
                routine.owner = this;
                return routine;
            }
        }
    }
}
