/*
 * Holds a translation table deserialized from an XML text asset and returns strings by key for the
 * current language. The language is copied into the profile's settings whenever it is set, and
 * OnLanguageChanged tells listeners to refresh. Entries are kept in a list and searched in order.
 * Add, UpdateTranslation and Remove change only memory; Save writes to the path that Load
 * computes, so DoInit must have run first.
 */
using quarefen.VSS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    public class LanguageService : Service<LanguageServiceData>
    {
        public enum Language
        {
            English, French, Spanish, Italian, German
        }

        /// <summary>
        /// Set in Load to Resources/Xml/Languages.xml under Application.dataPath. Only Save uses
        /// it; Load itself reads from the text asset's bytes.
        /// </summary>
        private static string g_filePath;

        [XmlRoot("LanguageSettings")]
        public class LanguageSettings
        {
            /// <summary>
            /// The root LanguageSettings element wraps an inner LanguageSettings element that holds
            /// one Translation element per entry.
            /// </summary>
            [XmlArray("LanguageSettings"), XmlArrayItem("Translation")]
            public List<Translation> translations = new List<Translation>();
        }

        public event Action OnLanguageChanged;

        private Language currentLanguage;
        public Language CurrentLanguage
        {
            get
            {
                return currentLanguage;
            }
            // Always fires OnLanguageChanged, even when the value is unchanged. The profile is
            // updated only when the service, the profile and its perudoSettings all exist.
            set
            {
                currentLanguage = value;
                ProfileService ps = Services.Instance.GetService<ProfileService>();
                if (ps != null && ps.Profile != null && ps.Profile.perudoSettings != null)
                {
                    ps.Profile.perudoSettings.language = value;
                }
                OnLanguageChanged?.Invoke();
            }
        }

        public LanguageSettings languageSettings;

        public LanguageService()
        {
        }

        protected override void DoInit()
        {
            // Load must come first because every lookup reads languageSettings.
            Load();
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null && ps.Profile != null && ps.Profile.perudoSettings != null)
            {
                currentLanguage = ps.Profile.perudoSettings.language;
            }
            // Without a profile, currentLanguage keeps its default, English. Assigning through the
            // property writes it back to the profile and fires the change event.
            CurrentLanguage = currentLanguage;
        }

        public bool ContainsKey(string key)
        {
            return FindEntry(key) >= 0;
        }

        public string this[string key]
        {
            get
            {
                return GetString(key);
            }
        }

        public string GetString(string key)
        {
            if (key == null)
                return "KEY IS NULL";
            if (key == string.Empty)
                return "NO KEY GIVEN";

            int entry = FindEntry(key);
            if (entry >= 0)
            {
                // Turns ² into < and ° into >, so "²b°Hi²/b°" is returned as "<b>Hi</b>".
                return languageSettings.translations[entry].GetValue(currentLanguage).Replace('²', '<').Replace('°', '>');
            }

            // A missing key does not throw: it logs a warning and returns visible text such as
            // "MISSING KEY play".
            Kilogger.Warn("Missing Key in Translation file : " + key);
            return "MISSING KEY " + key;
        }

        /// <summary>
        /// Same lookup, but in the given language instead of currentLanguage.
        /// </summary>
        public string GetString(string key, Language language)
        {
            if (key == null)
                return "KEY IS NULL";
            if (key == string.Empty)
                return "NO KEY GIVEN";

            int entry = FindEntry(key);
            if (entry >= 0)
            {
                return languageSettings.translations[entry].GetValue(language).Replace('²', '<').Replace('°', '>');
            }

            Kilogger.Warn("Missing Key in Translation file : " + key);
            return "MISSING KEY " + key;
        }

        public string GetString(string key, params string[] vars)
        {
            if (key == null)
                return "KEY IS NULL";
            if (key == string.Empty)
                return "NO KEY GIVEN";
            if (vars.Length > 0)
            {
                string base_string = GetString(key);
                // Replaces each #N with vars[N]: for "#0 bids #1" with ("P1", "3") the result is
                // "P1 bids 3". An N at or beyond vars.Length becomes "REPLACEMENT ERROR". With no
                // vars, #N markers are left unchanged.
                Regex regex = new Regex("#(\\d+)");
                return regex.Replace(base_string, m =>
                {
                    if (m.Groups.Count > 0)
                    {
                        int index = int.Parse(m.Groups[1].Value);
                        if (vars.Length > index) { return vars[index]; }
                    }
                    return "REPLACEMENT ERROR";
                });
            }
            else
            {
                return GetString(key);
            }
        }

        /// <summary>
        /// When add is true, an existing key makes it do nothing. When add is false, it replaces
        /// the entry at the same index and does nothing if the key is absent.
        /// </summary>
        private void Insert(Translation translation, bool add)
        {
            int entry = FindEntry(translation.Key);

            if (entry >= 0)
            {
                if (add) { return; } // Don't add duplicates
                languageSettings.translations[entry] = translation;
            }

            if (add)
            {
                languageSettings.translations.Add(translation);
            }
        }

        public void Add(Translation translation)
        {
            Insert(translation, true);
        }

        public void UpdateTranslation(Translation translation)
        {
            Insert(translation, false);
        }

        public void Remove(Translation translation)
        {
            // Translation does not override Equals, so this removes only that exact instance.
            languageSettings.translations.Remove(translation);
        }

        public void Remove(int index)
        {
            languageSettings.translations.RemoveAt(index);
        }

        public void Remove(string key)
        {
            int index = FindEntry(key);
            if (index >= 0)
            {
                Remove(index);
            }
        }

        /// <summary>
        /// Linear search with ordinal string equality. It returns the first matching index or -1.
        /// </summary>
        private int FindEntry(string key)
        {
            for (int i = 0; i < languageSettings.translations.Count; i++)
            {
                if (languageSettings.translations[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LanguageSettings));
            // FileMode.Create overwrites any existing file.
            using (FileStream stream = new FileStream(g_filePath, FileMode.Create))
            {
                serializer.Serialize(stream, languageSettings);
            }
        }

        private void Load()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LanguageSettings));
            g_filePath = Path.Combine(Application.dataPath, @"Resources/Xml/Languages.xml");
            using (MemoryStream stream = new MemoryStream(data.languages.bytes))
            {
                languageSettings = serializer.Deserialize(stream) as LanguageSettings;
            }
        }
    }
}
