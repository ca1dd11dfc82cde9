/*
 * Drives ability timing for a game plugin. Spells fire after an optional animation delay.
 * Cooldown, duration and energy-drain coroutines then update every frame and copy their progress
 * into UI fill images, while a separate loop refills shared energy once per real-time second.
 * These routines share state through UIHandler arrays indexed by ability slot, so clearing
 * DurationUse or EnergyUse from elsewhere ends the matching coroutine early. A small async helper
 * downloads a page as text.
 */
using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Net;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        internal enum Class
        {
            NONE, Ninja, Mage, Archer, Berserker, Rogue, Warlock,
            Monk, Paladin, Druid, Shaman
        }

        interface IClass
        {
            void Use(int index);
        }

        /// <summary>
        /// Awaits the response and then reads the whole body. Nothing here catches errors, so a
        /// failed request surfaces as an exception from the awaited task.
        /// </summary>
        private async Task<string> GetWebPage(string uri)
        {
            string html;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            using (HttpWebResponse resp = (HttpWebResponse)await webRequest.GetResponseAsync())
            using (Stream stream = resp.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                html = await reader.ReadToEndAsync();
            }
            return html;
        }

        IEnumerator UpdateDurationBar(int index, int duration)
        {
            // Fill is remaining divided by duration, so a 10 s duration shows 0.75 after 2.5 s. A
            // duration of zero skips the loop and hides the bar immediately.
            float remaining = duration;
            UIHandler.DurationUse[index] = true;
            UIHandler.DurationBar[index].gameObject.SetActive(true);
            Image bar = UIHandler.DurationBar[index].GetChild(0).GetComponent<Image>();
            bar.fillAmount = 1;
            while (remaining > 0 && UIHandler.DurationUse[index])
            {
                remaining -= Time.deltaTime;
                bar.fillAmount = Mathf.Clamp01(remaining / duration);
                yield return null;
            }
            // Reached both on expiry and on early cancellation, so the bar is always hidden
            // afterwards.
            UIHandler.DurationUse[index] = false;
            UIHandler.DurationBar[index].gameObject.SetActive(false);
        }

        IEnumerator UpdateCooldown(int index, Image img)
        {
            int cooldown = mainData[CurrentClass.ToString()].Cooldowns[index];
            float reduction = MagicSkillData[CurrentClass.ToString()].Level * 0.005f;
            // Truncating cast: with Level 10, reduction is 0.05, so a 30 s cooldown loses (int)1.5 =
            // 1 s and becomes 29 s; at Level 200 or more the cooldown reaches zero or below and
            // ends on the first frame.
            cooldown -= (int)(cooldown * reduction);
            CurrentCooldowns[index] = cooldown;
            img.fillAmount = 1;
            while (true)
            {
                CurrentCooldowns[index] -= Time.deltaTime;
                // Breaking before the division means a cooldown reduced to zero or below never
                // divides by zero.
                if (CurrentCooldowns[index] <= 0)
                    break;
                img.fillAmount = Mathf.Clamp01(CurrentCooldowns[index] / cooldown);
                yield return null;
            }
            // Reset to exactly zero because the last frame's subtraction can leave a negative
            // remainder.
            CurrentCooldowns[index] = 0;
            img.fillAmount = 0;
        }

        IEnumerator ManageEnergy(Image img)
        {
            while (true)
            {
                // Regeneration pauses while the status effect is active. Each tick adds 10, so an
                // empty bar refills in 10 seconds of real time, unaffected by the time scale.
                if (UIHandler.Energy < 100 && !UIHandler.SE_Man.HaveStatusEffect(Constants.BELTREGENEBOOST_SE))
                {
                    UIHandler.Energy += 10f;
                    // Fill is set before the cap, so 95 becomes 105, fill clamps to 1, and the
                    // stored value is then cut back to 100.
                    img.fillAmount = Mathf.Clamp01(UIHandler.Energy / 100f);
                    if (UIHandler.Energy >= 100f)
                        UIHandler.Energy = 100f;
                }
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        private IEnumerator UpdateEnergyDrain(int index, float drain, Image img)
        {
            UIHandler.EnergyUse[index] = true;
            img.fillAmount = 1;
            while (UIHandler.EnergyUse[index])
            {
                // Drain is in energy per second, so a drain of 20 empties a full bar in 5 s.
                UIHandler.Energy -= Time.deltaTime * drain;
                if (UIHandler.Energy <= 0f)
                {
                    UIHandler.Energy = 0f;
                    img.fillAmount = 0;
                    UIHandler.EnergyUse[index] = false;
                    yield break;
                }
                img.fillAmount = Mathf.Clamp01(UIHandler.Energy / 100f);
                yield return null;
            }
        }

        IEnumerator Delayed(int index, float time, string animation)
        {
            if (animation != null)
            {
                Player.m_localPlayer.m_zanim.SetTrigger(animation);
            }
            // A zero delay casts in the same frame and leaves IsInDelayedInvoke untouched. A
            // positive delay raises the flag until the cast.
            if (time == 0f)
            {
                SpellUse?.Invoke(index);
                yield break;
            }
            IsInDelayedInvoke = true;
            while (time > 0f)
            {
                time -= Time.deltaTime;
                yield return null;
            }
            SpellUse?.Invoke(index);
            IsInDelayedInvoke = false;
        }
    }
}
