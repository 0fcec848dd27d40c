/*
 * Picks the UI language and loads its dictionary. CurrentLanguage makes the choice, and IsChinese,
 * the LCID getter, ReadLanguageName and LoadLanguageResource all go through it. A saved LCID that
 * matches a supported entry wins; otherwise the current UI culture picks between the two entries.
 * Settings and culture are read again on each call, so a changed setting shows up on the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using GarroTra.Core.Data;

namespace GarroTra.Service
{
    /// <summary>
    /// The language dictionaries (Resources/Lang/&lt;name&gt;.xaml): the one saved in the settings,
    /// else the system's when it is Chinese, else English.
    /// </summary>
    public static class LanguageLoader
    {
        /// <summary>
        /// Order matters: CurrentLanguage takes index 1 as Simplified Chinese and index 0 as the
        /// fallback, so inserting an entry ahead of them changes those picks.
        /// </summary>
        private static readonly List<Language> _languages = new List<Language>
        {
            new Language { LCID = 1033, Name = "en", DisplayName = "English" },
            new Language { LCID = 2052, Name = "zh_CN", DisplayName = "简体中文" }
        };

        /// <summary>
        /// True only for zh_CN, the only name here that starts with zh.
        /// </summary>
        public static bool IsChinese => ReadLanguageName().StartsWith("zh");

        /// <summary>
        /// Returns a copy, so callers cannot change the supported list.
        /// </summary>
        public static IList<Language> GetAvailableLanguages() => _languages.ToList();

        public static int GetCurrentLanguageLCID() => CurrentLanguage().LCID;

        public static string ReadLanguageName() => CurrentLanguage().Name;

        public static ResourceDictionary LoadLanguageResource()
        {
            // Name is also the file name, so zh_CN loads Resources/Lang/zh_CN.xaml.
            return new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/Resources/Lang/{ReadLanguageName()}.xaml", UriKind.Absolute)
            };
        }

        private static Language CurrentLanguage()
        {
            // An LCID that matches no entry falls through to the culture check below.
            int lcid = SettingManager.Instance.Data.SelectedLanguageLCID;
            var saved = _languages.FirstOrDefault(l => l.LCID == lcid);
            if (saved != null)
            {
                return saved;
            }
            var culture = CultureInfo.CurrentUICulture;
            // zh-CN, zh-SG and zh-Hans-HK match. zh-TW and zh-Hant-TW do not, so a Traditional
            // Chinese system gets English.
            bool isSimplifiedChinese = culture.Name.StartsWith("zh-CN") || culture.Name.StartsWith("zh-Hans") || culture.Name == "zh-SG";
            return isSimplifiedChinese ? _languages[1] : _languages[0];
        }
    }
}
