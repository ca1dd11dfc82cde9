/*
 * Turns a spell slot index into one of the Warlock's four spells for the local player and loads
 * the prefabs those spells spawn. Awake loads the prefabs from the asset bundle and subscribes Use
 * to SpellUse, so every spell request reaches Use, which first filters on the current class. Each
 * damaging branch builds a HitData from the Warlock entry of mainData at the same index, scaled by
 * SlotValue. It then collects characters in a radius and skips players. The drain and
 * burning-field spells hand their ongoing work to DrainProjectiles and BurningField and keep no
 * state here except UltimateMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BepInEx.BaseUnityPlugin
    {
        internal partial class WARLOCK : MonoBehaviour, IClass
        {
            /// <summary>
            /// Runs once before any instance is used, so HealthMinus and the ray mask are ready
            /// before the first cast.
            /// </summary>
            static WARLOCK()
            {
                Warlock4EffectOnPlayer = new GameObject[2];
                // Health floor for starting the ultimate; Use compares the truncated health
                // against it with a strict greater-than.
                HealthMinus = 20f;
                // Mask built from two named layers and passed to the targeting cast in the
                // area-strike branch.
                Script_Layermask = Server.SetParams(new string[] { RuntimeSupport.HiddenStrings.MoveWriter(39028), RuntimeSupport.HiddenStrings.MoveWriter(39010) }, Server.InvokeProperty);
            }

            /// <summary>
            /// Deals the damage configured at index to every non-player within 25 units of position,
            /// and spawns the explosion effect on each one hit.
            /// </summary>
            void DamageAround(Vector3 position, int index)
            {

                HitData hitData = new HitData();
                // The damage for slot index comes from the Warlock entry; a missing key or an
                // index past the values list throws here.
                float Damage = MagicOverhaul.mainData[MagicOverhaul.Class.Warlock.ToString()].values[index];
                hitData.m_damage.m_damage = MagicOverhaul.SlotValue(Damage, index);

                List<Character> characters = new List<Character>();

                // Fills characters with everything found within 25 units of position.
                Method.SetParams(position, 25f, characters, Method.SetupProperty);

                foreach (Character character in characters)
                {
                    // This is the same test the local player must pass in Use, applied to the
                    // cast; for non-players the cast gives null.
                    if (Context.SetParams(character as Player, Context.ExcludeProperty))
                    {
                        continue;
                    }
                    Role.SetParams(character, hitData, Role.ConnectProperty);
                    // One explosion is spawned per character that was damaged, placed at that
                    // character's position.
                    UnityEngine.Object.Instantiate<GameObject>(Warlock4Explosion, Client.SetParams(Callback.SetParams(character, Callback.LogoutParams), Client.VisitProperty), Account.SetParams(Account.PatchProperty));
                }
            }

            /// <summary>
            /// index selects the spell: 0 projectiles, 1 targeted area strike, 2 summon ring, 3
            /// ultimate toggle. Any other value does nothing.
            /// </summary>
            public void Use(int index)
            {
                // Every class's spells arrive through SpellUse, so this filter keeps other
                // classes' casts from firing Warlock spells.
                if (MagicOverhaul.CurrentClass != MagicOverhaul.Class.Warlock)
                {
                    return;
                }
                Player player = Player.m_localPlayer;
                // The local player must pass the same test that the hit loops use to skip players;
                // otherwise nothing is cast and no cooldown starts.
                if (!Context.SetParams(player, Context.ExcludeProperty))
                {
                    return;
                }
                bool castDrain = index == 0;
                if (castDrain)
                {
                    List<Character> characters = new List<Character>();
                    Dictionary<GameObject, Vector3> keyValuePairs = new Dictionary<GameObject, Vector3>();
                    // Targets are gathered within 20 units of the player, a smaller radius than
                    // the 25 used by DamageAround.
                    Method.SetParams(Client.SetParams(Callback.SetParams(player, Callback.LogoutParams), Client.VisitProperty), 20f, characters, Method.SetupProperty);

                    HitData hitData = new HitData();
                    float Damage = MagicOverhaul.mainData[MagicOverhaul.Class.Warlock.ToString()].values[index];
                    hitData.m_damage.m_damage = MagicOverhaul.SlotValue(Damage, index);

                    foreach (Character character in characters)
                    {
                        if (Context.SetParams(character as Player, Context.ExcludeProperty))
                        {
                            continue;
                        }
                        Role.SetParams(character, hitData, Role.ConnectProperty);
                        // Damage is applied at once; the projectile is only visual and is spawned
                        // offset from the target's position.
                        GameObject clone_active = UnityEngine.Object.Instantiate<GameObject>(Warlock1Projectile, Info.SetParams(Client.SetParams(Callback.SetParams(character, Callback.LogoutParams), Client.VisitProperty), Collection.SetParams(Collection.WriteProperty), Info.ResolveProperty), Account.SetParams(Account.PatchProperty));
                        // Each clone is a new object, so Add never meets a duplicate key; the
                        // stored vector is read from the clone just after it spawns.
                        keyValuePairs.Add(clone_active, Client.SetParams(Callback.SetParams(clone_active, Callback.PopProperty), Client.VisitProperty));
                    }

                    // DrainProjectiles only starts when at least one target was hit, but the
                    // cooldown below runs either way.
                    if (keyValuePairs.Count > 0)
                    {
                        Broadcaster.SetParams(this, DrainProjectiles(keyValuePairs), Broadcaster.PublishProperty);
                    }
                    MagicOverhaul.SpellCooldown?.Invoke(index);
                    return;

                }
                bool castBlast = index == 1; 
                if(castBlast)
                { 
                    RaycastHit raycastHit = default(RaycastHit);
                    // The cast starts from a point taken from another object and reaches a range
                    // read from mainData at this index, using Script_Layermask.
                    bool hasHit = Watcher.SetParams(Client.SetParams(Callback.SetParams(Strategy.SetParams(Strategy.QueryProperty), Callback.LogoutParams), Client.VisitProperty), Client.SetParams(player, Client.GetProperty), ref raycastHit, MagicOverhaul.mainData[MagicOverhaul.Class.Mage.ToString()].values[index], Script_Layermask, Watcher.SearchProperty);
                    // All three conditions must hold; on a miss the strike is refused before any
                    // effect spawns.
                    bool validTarget = hasHit && Context.SetParams(Stub.SetParams(ref raycastHit, Stub.ReflectProperty), Context.ExcludeProperty) && !Struct.SetParams(player, Struct.CloneProperty);
                    if (!validTarget)
                    {
                        // A refused strike returns before SpellCooldown, so a failed target costs
                        // no cooldown.
                        Order.SetParams(Order.FlushProperty).ShowMessage(MessageHud.MessageType.Center, RuntimeSupport.HiddenStrings.MoveWriter(38764), 0, null);
                        return;
                    }
                    // The impact point is taken from the hit, and the effect and damage radius are
                    // both centred there.
                    Vector3 blastPosition = Utils.SetParams(ref raycastHit, Utils.DestroyProperty);
                    UnityEngine.Object.Instantiate<GameObject>(Warlock2AOE, blastPosition, Account.SetParams(Account.PatchProperty));
                    List<Character> characters = new List<Character>();
                    // The strike hits only within 4 units of the impact point.
                    Method.SetParams(blastPosition, 4f, characters, Method.SetupProperty);

                    HitData hitData = new HitData();
                    float Damage = MagicOverhaul.mainData[MagicOverhaul.Class.Warlock.ToString()].values[index];
                    hitData.m_damage.m_damage = MagicOverhaul.SlotValue(Damage, index);

                    foreach (Character character in characters)
                    {
                        if (Context.SetParams(character as Player, Context.ExcludeProperty))
                        {
                            continue;
                        }
                        Role.SetParams(character, hitData, Role.ConnectProperty);
                        // Besides the damage, each non-player that was hit gets one more call with
                        // a value from Collection.
                        Reponse.SetParams(character, Collection.SetParams(Collection.ViewProperty), Reponse.ViewIndexer);
                    }
                    // The cooldown starts only after a valid strike.
                    MagicOverhaul.SpellCooldown?.Invoke(index);
                    return;
                }

                bool castSummons = index == 2;
                if (castSummons)
                {
                    GameObject summonPrefab = Page.SetParams(Attr.SetParams(Attr.CalculateParams), RuntimeSupport.HiddenStrings.MoveWriter(41834), Page.CompareParams);
                    UnityEngine.Object.Instantiate<GameObject>(Warlock3AOE, Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Account.SetParams(Account.PatchProperty));
                    // The stored float is truncated to a count; for example 4.7 gives 4 summons at
                    // 0, 90, 180 and 270 degrees, and a count of zero or less spawns none but
                    // still starts cooldown and duration.
                    int reg = (int)MagicOverhaul.mainData[MagicOverhaul.Class.Warlock.ToString()].values[index];
                    for (int i = 0; i < reg; i++)
                    {
                        // Each step is 360 / reg degrees, so the summons form an even ring.
                        Quaternion rotation = Printer.SetParams(0f, 360f / reg * i, 0f, Printer.AwakeProperty);
                        Vector3 direction = InterceptorParams.SetParams(rotation, Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.CancelProperty), InterceptorParams.ListIndexer);
                        // Each summon is placed 4 units from the player along its rotated
                        // direction and faces that way.
                        GameObject summon = UnityEngine.Object.Instantiate<GameObject>(summonPrefab, Info.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Iterator.SetParams(direction, 4f, Iterator.ChangeProperty), Info.ResolveProperty), rotation);
                        Bridge.SetParams(summon.GetComponent<ZNetView>(), false, Bridge.LoginIndexer);
                        // GetComponent returns null if the prefab has no Humanoid, and this line
                        // then throws; the faction is set so the summon sides with players.
                        summon.GetComponent<Humanoid>().m_faction = Character.Faction.Players;
                        TimedDestruction timedDestruction = summon.AddComponent<TimedDestruction>();
                        // The 30-second timeout matches the 30 passed to SpellDuration below, so
                        // the summons vanish when the shown duration ends.
                        timedDestruction.m_timeout = 30f;
                        Algo.SetParams(timedDestruction, Algo.PrintIndexer);
                    }
                    MagicOverhaul.SpellCooldown?.Invoke(index);
                    MagicOverhaul.SpellDuration?.Invoke(index, true, 30);
                    return;
                }

                bool castField = index == 3;
                if (!castField)
                {
                    return;
                }
                // A second cast while the ultimate is active turns it off and returns without
                // calling SpellToggle or checking health.
                if (UltimateMode)
                {
                    UltimateMode = false;
                    return;
                }
                // Health is truncated before the strict comparison; with HealthMinus at 20, health
                // of 20.9 gives 20 and is refused, while 21 passes.
                bool healthEnough = (int)Creator.SetParams(Player.m_localPlayer, Creator.ResolveIndexer) > HealthMinus;
                if (healthEnough)
                {
                    MagicOverhaul.SpellToggle?.Invoke(index, true);
                    // BurningField takes over from here; this branch never calls SpellCooldown.
                    Broadcaster.SetParams(this, BurningField(index), Broadcaster.PublishProperty);
                }
                else
                {
                    Order.SetParams(Order.FlushProperty).ShowMessage(MessageHud.MessageType.Center, RuntimeSupport.HiddenStrings.MoveWriter(41848), 0, null);
                }
            }

            private void Awake()
            {
                // Prefabs are loaded from the bundle before any spell can be used; a missing name
                // leaves that field null and the spawn that uses it fails.
                Warlock4Effect = asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(42088));
                Warlock4Explosion = asset.LoadAsset<GameObject>("Warlock4ExplosionAOE");
                Warlock4Field = asset.LoadAsset<GameObject>("Warlock4Field");
                Warlock1Projectile = asset.LoadAsset<GameObject>("Warlock1Projectile");
                Warlock1ProjectilExplosion = asset.LoadAsset<GameObject>("Warlock1ProjectileExplosion");
                Warlock2AOE = asset.LoadAsset<GameObject>("Warlock2AOE");
                Warlock3AOE = asset.LoadAsset<GameObject>("Warlock3AOE");


                // Each Awake adds one subscription; when SpellUse is raised, Use runs with the
                // slot index and ignores it unless the Warlock class is current.
                SpellUse = SpellUse += Use;
            }
        }
    }
}
