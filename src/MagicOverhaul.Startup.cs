/*
 * Sets up the plugin when Unity starts it, and applies class settings that a server sends. Awake
 * binds config entries, loads an embedded assembly and reads localization entries for the selected
 * language. It then creates the AES transforms and loads the asset bundle, and after that builds
 * the altar, default options, class data, UI and Harmony patches in a fixed order. Update handles
 * hotkeys, casting and panels each frame. AcceptServerMagicSettings can pull the altar out of a
 * build-piece table and then rebuilds the shared mainData table from the server's JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;
using LitJson;

namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
#pragma warning disable
        /// <summary>
        /// The package is read in a fixed order: a bool first, then a JSON string. The sender must
        /// write them in that same order.
        /// </summary>
        private static void AcceptServerMagicSettings(long sender, ZPackage pkg)
        {
            bool altarBuildable = pkg.ReadBool();

            // Only a false flag changes anything. The altar is taken out of the piece table of the
            // item that GetItemPrefab returns, and it is marked as not removable. A true flag does
            // not put back an altar that an earlier package removed.
            if (!altarBuildable)
            {
                var ItemAvailableForAltar = ObjectDB.instance.GetItemPrefab(RuntimeSupport.HiddenStrings.MoveWriter(2792)).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
                // Because of the Contains check, a second identical package leaves the table as it
                // is.
                if (ItemAvailableForAltar.m_pieces.Contains(ALTAR))
                {
                    ItemAvailableForAltar.m_pieces.Remove(ALTAR);
                    ALTAR.GetComponent<Piece>().m_canBeRemoved = false;
                }
            }

            var json = pkg.ReadString();
            // Each key is a Class enum name. BuildMainData looks up every enum value, so a package
            // missing any class throws KeyNotFoundException.
            var content = LitJson.JsonMapper.ToObject<Dictionary<string, ClassData>>(json);
            // A static handler reaches the instance method through _thistype, which Awake sets.
            // Awake must therefore have run before any package arrives.
            _thistype.BuildMainData(content);
            // The UI is refreshed after mainData has been replaced, so it shows the server's
            // values and not the local defaults.
            UIHandler.RefreshClass();
        }
#pragma warning restore




        /// <summary>
        /// Replaces mainData with a new table that has one entry per Class value, keyed by the enum
        /// name. Sprite and delayed-animation fields always come from the local CustomOptionsSside,
        /// even when config is given.
        /// </summary>
        private void BuildMainData(Dictionary<string, ClassData> config)
        {
            mainData = new Dictionary<string, ClassData>();
            // Each index i is cast to Class, so this assumes the enum values run 0, 1, 2 and so on
            // in order, and that CustomOptionsSside.CLASS has at least that many entries. For
            // example, with three values, CLASS[0..2] are read and the keys are the three enum
            // names.
            for (int i = 0; i < (Enum.GetValues(typeof(Class)) as Class[]).Length; i++)
            {
                var data = new ClassData();
                var c = (Class)i;
                data.sprite = CustomOptionsSside.CLASS[i].icons;
                data.DelayedAnimation = CustomOptionsSside.CLASS[i].DelayedAnimation;
                data.DelayedInvoke = CustomOptionsSside.CLASS[i].DelayedInvoke;
                // A null config means the local defaults. The four-slot arrays are copied element
                // by element, so later edits to data do not change CustomOptionsSside. Each source
                // array needs at least four entries.
                if (config == null)
                {
                    data.ClassNAME = CustomOptionsSside.CLASS[i].Name;
                    data.NeededItem = CustomOptionsSside.CLASS[i].NeededItemPrefab;
                    data.description = CustomOptionsSside.CLASS[i].description;
                    data.EXTERNALVALUE = CustomOptionsSside.CLASS[i].EXTERNALVALUE;
                    data.IsEnabled = CustomOptionsSside.CLASS[i].IsEnabled;
                    data.color = CustomOptionsSside.CLASS[i].Color;
                    data.Manacost = new int[] { CustomOptionsSside.CLASS[i].Manacost[0],
                    CustomOptionsSside.CLASS[i].Manacost[1],
                    CustomOptionsSside.CLASS[i].Manacost[2],
                    CustomOptionsSside.CLASS[i].Manacost[3]};
                    data.Cooldowns = new int[] { CustomOptionsSside.CLASS[i].Cooldowns[0],
                    CustomOptionsSside.CLASS[i].Cooldowns[1],
                    CustomOptionsSside.CLASS[i].Cooldowns[2],
                    CustomOptionsSside.CLASS[i].Cooldowns[3]};
                    data.values = new float[] { CustomOptionsSside.CLASS[i].Values[0],
                    CustomOptionsSside.CLASS[i].Values[1],
                    CustomOptionsSside.CLASS[i].Values[2],
                    CustomOptionsSside.CLASS[i].Values[3]};
                }
                else
                {
                    data.ClassNAME = config[c.ToString()].ClassNAME;
                    data.IsEnabled = config[c.ToString()].IsEnabled;
                    data.color = config[c.ToString()].color;
                    // Unlike the default branch, these arrays are assigned directly, so mainData
                    // shares them with the deserialized config dictionary.
                    data.Manacost = config[c.ToString()].Manacost;
                    data.Cooldowns = config[c.ToString()].Cooldowns;
                    data.values = config[c.ToString()].values;
                    data.description = config[c.ToString()].description;
                    data.EXTERNALVALUE = config[c.ToString()].EXTERNALVALUE;
                    data.NeededItem = config[c.ToString()].NeededItem;
                }

                // mainData is new on every call, and enum names are distinct, so Add never meets
                // an existing key.
                mainData.Add(c.ToString(), data);
            }
        }

        /// <summary>
        /// Encrypts a string: UTF-8 bytes, through Encryptor, then Base64. DecryptText reverses
        /// this. Both need Awake to have created the transforms first.
        /// </summary>
        public static string EncryptText(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            data = Encryptor.TransformFinalBlock(data, 0, data.Length);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Input that is not Base64 throws a FormatException from Convert.FromBase64String before
        /// any decryption happens.
        /// </summary>
        public static string DecryptText(string text)
        {
            var data = Convert.FromBase64String(text);
            data = Decryptor.TransformFinalBlock(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }
        private void Awake()
        {
            Config = new ConfigFile(Path.Combine(Paths.GameRootPath, RuntimeSupport.HiddenStrings.MoveWriter(17954)), true);
            _thistype = this;

            // The whole resource is read into a byte array of its length and then loaded as an
            // assembly, before anything later in Awake runs.
            var embeddedStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RuntimeSupport.HiddenStrings.MoveWriter(18004));
            var rawAssembly = new byte[embeddedStream.Length];
            embeddedStream.Read(rawAssembly, 0, rawAssembly.Length);
            Assembly.Load(rawAssembly);
            embeddedStream.Close();

            var cfgfile = Path.Combine(Paths.GameRootPath, RuntimeSupport.HiddenStrings.MoveWriter(18094));
            _localizeFile = Path.Combine(cfgfile, RuntimeSupport.HiddenStrings.MoveWriter(18148));
            if (!Directory.Exists(cfgfile))
            {
                Directory.CreateDirectory(cfgfile);
            }
            // The file is seeded with Base64-decoded default contents only when it is missing. An
            // existing file, even one that was edited, is kept as it is.
            if (!File.Exists(_localizeFile))
            {
                File.Create(_localizeFile).Close();
                File.WriteAllBytes(_localizeFile, Convert.FromBase64String(RuntimeSupport.HiddenStrings.MoveWriter(18222)));
            }

            var lines = File.ReadAllLines(_localizeFile).ToList();
            var language = Localization.instance.GetSelectedLanguage();
            if (!lines.Contains(string.Concat(RuntimeSupport.HiddenStrings.MoveWriter(38370), language, RuntimeSupport.HiddenStrings.MoveWriter(38376))))
            {
                language = RuntimeSupport.HiddenStrings.MoveWriter(38382);
            }
            int index = lines.IndexOf(string.Concat(RuntimeSupport.HiddenStrings.MoveWriter(38370), language, RuntimeSupport.HiddenStrings.MoveWriter(38376))) + 1;
            // Entries are read until a blank line, the next header or the end of the file.
            while (index < lines.Count && !string.IsNullOrEmpty(lines[index]) && !lines[index].StartsWith(RuntimeSupport.HiddenStrings.MoveWriter(38370)))
            {
                // A line such as " Foo = Bar " gives the key "Foo" and the value "Bar". A line
                // with no '=' throws when it reads part[1], and a repeated key throws in Add.
                var part = lines[index].Split(new char[] { '=' });
                var part0 = part[0].Trim(new char[] { ' ' });
                var part1 = part[1].Trim(new char[] { ' ' });
                _magicLocalization.Add(part0, part1);
                index++;
            }

            // The encryptor and decryptor come from one Aes instance, so text written by
            // EncryptText can be read back by DecryptText.
            var aes = MagicOverhaul.CreateAes();
            Encryptor = aes.CreateEncryptor();
            Decryptor = aes.CreateDecryptor();

            // Binds one hotkey for each of the four spell slots, formatting the key name with the
            // slot numbers 1 to 4. Both defaultHotkeys and SpellHotkey need at least four entries.
            for (int i = 0; i < 4; i++)
            {
                SpellHotkey[i] = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38400), string.Format(RuntimeSupport.HiddenStrings.MoveWriter(38418), i + 1), defaultHotkeys[i], RuntimeSupport.HiddenStrings.MoveWriter(38438));
            }
            UseAltHotkey = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38400), RuntimeSupport.HiddenStrings.MoveWriter(38454), true);
            // The UI position defaults to 330 by 140, and both scale factors default to 1.
            UIx = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38486), RuntimeSupport.HiddenStrings.MoveWriter(38512), 330, "");
            UIy = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38486), RuntimeSupport.HiddenStrings.MoveWriter(38518), 140, "");
            UIscaleX = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38524), RuntimeSupport.HiddenStrings.MoveWriter(38544), 1f, "");
            UIscaleY = Config.Bind(RuntimeSupport.HiddenStrings.MoveWriter(38524), RuntimeSupport.HiddenStrings.MoveWriter(38560), 1f, "");

            // The player starts with no class until one is chosen or applied.
            CurrentClass = Class.NONE;
            // The asset bundle must be loaded before LoadAltar and the audio setup, which load from
            // it.
            asset = LoadBundle(RuntimeSupport.HiddenStrings.MoveWriter(38576));
            LoadAltar();
            WriteDefaultOptions();
            // Local defaults fill mainData here, after WriteDefaultOptions. A later server package
            // replaces them through AcceptServerMagicSettings.
            BuildMainData(null);
            UIHandler.Build();
            AtlasHandler.Build();
            FeedbackUI.Build();
            LoadExternalAnimations();
            BuildSkillData();
            // Patches are applied only after the data and UI they may touch have been built.
            harm.PatchAll();

            // Each type in this assembly that IsAutoCreatedComponent accepts gets its own new
            // GameObject with that component added.
            var list = Assembly.GetExecutingAssembly().GetTypes().Where(IsAutoCreatedComponent);
            foreach (Type type in list)
            {
                new GameObject().AddComponent(type);
            }

            // Setting spatialBlend to 0 makes the source non-positional. With doppler off and
            // reverb zones and effects bypassed, the clip plays the same wherever the listener is.
            AUsrc = new GameObject().AddComponent<AudioSource>();
            AUsrc.clip = asset.LoadAsset<AudioClip>(RuntimeSupport.HiddenStrings.MoveWriter(38594));
            AUsrc.dopplerLevel = 0f;
            AUsrc.spatialBlend = 0f;
            AUsrc.bypassReverbZones = true;
            AUsrc.bypassEffects = true;
            AUtypesrc = new GameObject().AddComponent<AudioSource>();
            // The typing clip is also kept in a static field, so other code can reach it without
            // going through this source.
            MagicOverhaul.TypingClip = asset.LoadAsset<AudioClip>(RuntimeSupport.HiddenStrings.MoveWriter(38614));
            AUtypesrc.clip = MagicOverhaul.TypingClip;
            AUtypesrc.dopplerLevel = 0f;
            AUtypesrc.spatialBlend = 0f;
            AUtypesrc.bypassReverbZones = true;
            AUtypesrc.bypassEffects = true;
        }
        /// <summary>
        /// Runs each frame in this order: rebinding is read first, then pressed spells are cast,
        /// then panel keys are handled.
        /// </summary>
        private void Update()
        {
            ReadHotkeyRebind();
            CastPressedSpells();
            HandlePanelKeys();
        }


        public static AssetBundle LoadBundle(string filename)
        {
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            // Single throws if no resource name ends with filename, or if more than one does.
            string resourceName = execAssembly.GetManifestResourceNames().Single(x => x.EndsWith(filename));

            // The bundle reads its assets from the stream for as long as it is loaded, so the
            // stream is left open.
            var stream = execAssembly.GetManifestResourceStream(resourceName);
            return AssetBundle.LoadFromStream(stream);
        }
        /// <summary>
        /// Needs asset to be loaded already. Transform.Find returns null when the named child is
        /// missing, and that would throw a NullReferenceException here.
        /// </summary>
        private static void LoadAltar()
        {
            ALTAR = MagicOverhaul.asset.LoadAsset<GameObject>(RuntimeSupport.HiddenStrings.MoveWriter(38642));
            MagicOverhaul.ALTAR.transform.Find(RuntimeSupport.HiddenStrings.MoveWriter(38668)).gameObject.AddComponent<AltarClass>();
        }



    }
}
