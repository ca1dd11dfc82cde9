/*
 * Runs the Paladin's timed abilities as Unity coroutines. AbsorbAndRelease opens a 20-second
 * ultimate window and waits frame by frame. If UltimateMode is cleared elsewhere during that
 * window, it spawns an explosion and hits characters within 17 units for whatever Skill4Damage
 * holds. Either way it then tears down its effects and fires SpellDuration and SpellCooldown.
 * RootSlam spawns its effect, waits 0.6 real seconds, then applies a Reg effect to characters
 * within the configured radius.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MagicOverhaul;
using UnityEngine;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul
    {
        internal partial class PALADIN : MonoBehaviour, IClass
        {
            private IEnumerator AbsorbAndRelease(int index)
            {
                PaladinPlayerText = UnityEngine.Object.Instantiate(PaladinText, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                // Reset so damage stored by an earlier cast is not released by this one.
                Skill4Damage = 0f;
                SpellDuration?.Invoke(index, true, 20);
                UltimateMode = true;
                // An existing effect is handed to Repository before the field is overwritten, so
                // the old instance is not orphaned.
                if (Context.SetParams(UltimateEffectPlayer, Context.ExcludeProperty))
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), UltimateEffectPlayer, Repository.SortProperty);
                }
                UltimateEffectPlayer = UnityEngine.Object.Instantiate(UltimateEffect, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                float elapsedTime = 0f;
                while (elapsedTime <= 20f)
                {
                    // Schema's value is added each frame; the loop ends when the sum passes 20 or
                    // on release.
                    elapsedTime += Schema.SetParams(Schema.LoginProperty);
                    // UltimateMode was set true above, so release happens only when other code
                    // clears it mid-window.
                    if (!UltimateMode)
                    {
                        UnityEngine.Object.Instantiate(Paladin4Explosion, Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), Account.SetParams(Account.PatchProperty));
                        List<Character> allCharactersInRange = new List<Character>();
                        Method.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), 17f, allCharactersInRange, Method.SetupProperty);
                        // One HitData is shared by every target; with Skill4Damage at 300, each
                        // target takes 300 generic damage.
                        HitData AutoAttackDamage = new HitData();
                        AutoAttackDamage.m_damage.m_damage = Skill4Damage;
                        foreach (Character effectedCharacter in allCharactersInRange)
                        {
                            // The cast is null for non-Player characters; any character passing
                            // this Context check is skipped.
                            if (Context.SetParams(effectedCharacter as Player, Context.ExcludeProperty))
                            {
                                continue;
                            }
                            Role.SetParams(effectedCharacter, AutoAttackDamage, Role.ConnectProperty);
                        }
                        // Breaking out makes the release fire at most once and falls through to
                        // the shared cleanup.
                        break;
                    }
                    yield return null;
                }
                Skill4Damage = 0f;
                if (Context.SetParams(UltimateEffectPlayer, Context.ExcludeProperty))
                {
                    Repository.SetParams(Attr.SetParams(Attr.CalculateParams), UltimateEffectPlayer, Repository.SortProperty);
                }
                SpellDuration?.Invoke(index, false, 0);
                // The cooldown starts only after the window ends, whether by timeout or release.
                SpellCooldown?.Invoke(index);
                UltimateMode = false;
                GlobalParams.SetParams(PaladinPlayerText, GlobalParams.VisitIndexer);
            }

            private IEnumerator RootSlam()
            {
                UnityEngine.Object.Instantiate(Paladin2Explosion, Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams));
                // WaitForSecondsRealtime ignores Time.timeScale, so the delay before targets are
                // affected stays 0.6 real seconds.
                yield return new WaitForSecondsRealtime(0.6f);
                List<Character> charactersInRange = new List<Character>();
                // The search radius is the second configured Paladin value.
                Method.SetParams(Client.SetParams(Callback.SetParams(Player.m_localPlayer, Callback.LogoutParams), Client.VisitProperty), mainData[Class.Paladin.ToString()].values[1], charactersInRange, Method.SetupProperty);
                foreach (Character effectedCharacter in charactersInRange)
                {
                    if (Context.SetParams(effectedCharacter as Player, Context.ExcludeProperty))
                    {
                        continue;
                    }
                    Reg.SetParams(Mapper.SetParams(effectedCharacter, Mapper.PopIndexer), RuntimeSupport.HiddenStrings.MoveWriter(40262), false, Reg.LogoutIndexer);
                }
            }
        }
    }
}
