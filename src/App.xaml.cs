using System.IO;
using TordaVan.Driver;

namespace TordaVan
{
    public partial class App : Application
    {
        /// <summary>
        /// The language dictionary currently merged into the application resources.
        /// </summary>
        private ResourceDictionary languageDictionary;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DriverInstance.getInstance().LanguageChanged += ApplyLanguage;
            ApplyLanguage(DriverInstance.getInstance().GetCurrentLang());
        }

        /// <summary>
        /// Language dictionaries are loose files beside the exe: Resources\Language\{code}.xaml.
        /// </summary>
        private void ApplyLanguage(string code)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Language", code + ".xaml");
            ResourceDictionary dictionary = new ResourceDictionary { Source = new Uri(path, UriKind.Absolute) };
            Current.Resources.MergedDictionaries.Remove(languageDictionary);
            Current.Resources.MergedDictionaries.Add(dictionary);
            languageDictionary = dictionary;
        }
    }
}
