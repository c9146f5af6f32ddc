/*
 * Keeps the languages found in Assets/Localization under the application's base directory and
 * picks one either by name or by the current UI culture. FindLanguages must run first, because
 * both lookups only search the list it fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace PrivoNex.App
{
    public class Languages
    {
        private List<Language> _Languages = new List<Language>();

        public Language GetLanguage()
        {
            Language enUs = null;

            string currentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

            foreach (Language l in _Languages)
            {
                if (l.Name.Equals("English"))
                    enUs = l;

                foreach (string code in l.LanguageCodes)
                {
                    // Each code is a regular expression matched anywhere in the culture name, so
                    // the code en matches en-US and en-GB, and the first language in file order
                    // that has a matching code wins.
                    Regex rx = new Regex(code);
                    var m = rx.Match(currentCulture);

                    if (m.Success)
                    {
                        return l;
                    }
                }
            }
            // With no match, this falls back to the language named English, or to null if there is
            // none.
            return enUs;
        }

        public Language GetLanguage(string name)
        {
            foreach (Language l in _Languages)
            {
                if (l.Name.Equals(name))
                    return l;
            }
            return null;
        }

        public void FindLanguages()
        {
            _Languages.Clear();

            string localizationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Localization");
            DirectoryInfo lngDir = new DirectoryInfo(localizationPath);
            if (lngDir.Exists == false)
                return;

            foreach (FileInfo file in lngDir.GetFiles())
            {
                if (file.Name.Contains(".xaml"))
                {
                    ESApplication.Log("\t-{0}", file.Name);
                    Language nLanguage = new Language(file.FullName);
                    _Languages.Add(nLanguage);
                }
            }
        }
    }
}
