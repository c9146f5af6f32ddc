/*
 * Describes one localization file. The constructor loads its XAML resource dictionary once to read
 * LanguageName and the comma-separated LanguageCodes, and Load builds a fresh dictionary from the
 * same Uri on each call.
 */
using System;
using System.Windows;

namespace PrivoNex.App
{
    public class Language
    {
        private Uri _Uri;
        private string _Name;
        private string[] _LanguageCodes;

        public Language(string path)
        {
            _Uri = new Uri(path);

            ResourceDictionary loc = Load();
            _Name = (string)loc["LanguageName"];
            _LanguageCodes = ((string)loc["LanguageCodes"]).Split(new char[] { ',' });
        }

        public Uri Uri
        {
            get { return _Uri; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public string[] LanguageCodes
        {
            get { return _LanguageCodes; }
        }

        public ResourceDictionary Load()
        {
            return new ResourceDictionary() { Source = _Uri };
        }
    }
}
