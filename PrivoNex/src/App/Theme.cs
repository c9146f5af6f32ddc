/*
 * Describes one theme file. The constructor loads its XAML resource dictionary once to read
 * ThemeName, and Load builds a fresh dictionary from the same Uri on each call.
 */
using System;
using System.Windows;

namespace PrivoNex.App
{
    public class Theme
    {
        private Uri _Uri;
        private string _Name;

        public Theme(string path)
        {
            _Uri = new Uri(path);

            ResourceDictionary theme = Load();
            _Name = (string)theme["ThemeName"];
        }

        public Uri Uri
        {
            get { return _Uri; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public ResourceDictionary Load()
        {
            return new ResourceDictionary() { Source = _Uri };
        }
    }
}
