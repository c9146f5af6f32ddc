using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using PrivoNex.Util;
using System.IO;
using System.Windows.Resources;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;

namespace PrivoNex.App
{
    public class ESApplication : Application
    {
        private string _Company = "PrivoNex";
        private string _Product = "-";
        private bool _SingleInstance = false;
        private static ProgramManager _Manager;
        private Mutex _Mutex;

        private object _ThemeLock = new object();
        private object _LocalizationLock = new object();

        private Dictionary<string, Theme> _Themes = new Dictionary<string, Theme>();
        private Languages _Languages = new Languages();

        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        public string Product
        {
            get { return _Product; }
            set { _Product = value; }
        }

        public bool SingleInstance
        {
            get { return _SingleInstance; }
            set { _SingleInstance = value; }
        }

        public ProgramManager Manager
        {
            get { return _Manager; }
        }

        public Dictionary<string, Theme> Themes
        {
            get { return _Themes; }
        }

        protected virtual void main()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _Manager = new ProgramManager(Company, Product);
            Log("Starting {0} {1}...", Company, Product);
            Log(MachineInfo.Print());
            Log("Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            Log("Executing Path: {0}", AppDomain.CurrentDomain.BaseDirectory);

            Log("Searching for language files...");
            _Languages.FindLanguages();
            ChangeLocalization(_Languages.GetLanguage());

            FindThemes();

            if (SingleInstance)
                OnlyAllowSingleInstance();
        }

        private void OnlyAllowSingleInstance()
        {
            var attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
            string appid = ((GuidAttribute)attributes.GetValue(0)).Value.ToString();

#if DEBUG
            appid = new Guid().ToString();
#endif
            var mutexName = string.Format("Global\\{{{0}}}", appid);

            _Mutex = new Mutex(false, mutexName);

            var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            _Mutex.SetAccessControl(securitySettings);

            bool hasHandle = false;
            try
            {
                hasHandle = _Mutex.WaitOne(5000, false);
                if (hasHandle == false)
                {
                    MessageBox.Show(string.Format("{0} is already running", Product), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    _Mutex.Dispose();
                    _Mutex = null;
                    Shutdown();
                    return;
                }
            }
            catch (AbandonedMutexException)
            {
                hasHandle = true;
            }

            main();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);


            if (_Mutex != null)
            {
                _Mutex.ReleaseMutex();
                _Mutex.Dispose();
            }
        }

        public static void Log(string line)
        {
            _Manager.Log(line);
        }

        public static void Log(string format, params object[] args)
        {
            _Manager.Log(format, args);
        }

        #region Threads

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _Manager.Exception((Exception)e.ExceptionObject);
        }

        #endregion

        #region Themes

        public void FindThemes()
        {
            _Themes.Clear();

            string themesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Themes");
            DirectoryInfo themeDir = new DirectoryInfo(themesPath);
            if (themeDir.Exists == false)
                return;

            foreach (FileInfo file in themeDir.GetFiles())
            {
                if (file.Name.Contains("Theme.xaml"))
                {
                    Theme nTheme = new Theme(file.FullName);
                    _Themes.Add(nTheme.Name, nTheme);
                }
            }
        }

        public void ChangeTheme(Theme theme)
        {
            if (theme == null)
                return;

            lock (_ThemeLock)
            {
                UnloadThemeFiles();
                LoadThemeFile(theme.Uri);
            }
        }

        private void UnloadThemeFiles()
        {
            List<int> indexesToRemove = new List<int>();

            for (int i = 0; i < Resources.MergedDictionaries.Count; i++)
            {
                if (Resources.MergedDictionaries[i].Source.ToString().Contains("Themes/"))
                {
                    indexesToRemove.Add(i);
                }
            }

            // Removed from the highest index down, so each index still points at its dictionary.
            foreach (int x in Enumerable.Reverse(indexesToRemove))
            {
                Resources.MergedDictionaries.RemoveAt(x);
            }
        }

        private void LoadThemeFile(Uri themeFile)
        {
            ResourceDictionary theme = new ResourceDictionary() { Source = themeFile };
            string name = (string)theme["ThemeName"];
            Log("Theme Loaded: {0}", name);
            Resources.MergedDictionaries.Add(theme);
        }

        #endregion

        #region Localization

        public Languages Languages
        {
            get { return _Languages; }
        }

        public void ChangeLocalization(Language localization)
        {
            if (localization == null)
                return;

            lock (_LocalizationLock)
            {
                UnloadLocalizationFiles();
                LoadLocalizationFile(localization.Uri);
            }
        }

        private void UnloadLocalizationFiles()
        {
            List<int> indexesToRemove = new List<int>();

            for (int i = 0; i < Resources.MergedDictionaries.Count; i++)
            {
                if (Resources.MergedDictionaries[i].Source.ToString().Contains("Localization/"))
                {
                    indexesToRemove.Add(i);
                }
            }

            foreach (int x in Enumerable.Reverse(indexesToRemove))
            {
                Resources.MergedDictionaries.RemoveAt(x);
            }
        }

        private void LoadLocalizationFile(Uri localizationFile)
        {
            ResourceDictionary loc = new ResourceDictionary() { Source = localizationFile };
            Resources.MergedDictionaries.Add(loc);
        }
        #endregion
    }
}
