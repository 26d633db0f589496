/*
 * The preview's languages, from the target's resx files. One language is current; its values,
 * over those of the default language for keys it lacks, are the Resources object that
 * LocalizeExtension binds with the path "Resources.Key". Resources is loaded through the player's
 * IJsonLoader, like sample data, so its keys bind as properties. Picking another language stores
 * it in the preferences, replaces Resources and raises CultureChanged; a new set of languages
 * keeps the stored language when it has it, else starts with the default one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace UXDivers.Gorilla
{
    public class CultureManager : INotifyPropertyChanged
    {
        static CultureManager _instance;

        readonly IJsonLoader _jsonLoader;
        ResxLanguage[] _languages = new ResxLanguage[0];
        int _currentLanguageIndex = -1;
        object _resources;

        CultureManager(IJsonLoader jsonLoader)
        {
            _jsonLoader = jsonLoader;
        }

        /// <summary>
        /// Creates the manager on the first call; later calls keep it and its languages.
        /// </summary>
        public static void Initialize(IJsonLoader jsonLoader)
        {
            if (_instance == null)
                _instance = new CultureManager(jsonLoader);
        }

        public static CultureManager Instance
        {
            get { return _instance; }
        }

        public event EventHandler<CultureChangedEventArgs> CultureChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The current language's values as an object with one property per key; null without
        /// languages.
        /// </summary>
        public object Resources
        {
            get { return _resources; }
        }

        /// <summary>
        /// Names of the languages, in order; the neutral language shows as "Default".
        /// </summary>
        public string[] Languages
        {
            get
            {
                var names = new string[_languages.Length];
                for (int i = 0; i < names.Length; i++)
                    names[i] = String.IsNullOrEmpty(_languages[i].name) ? "Default" : _languages[i].name;
                return names;
            }
        }

        public bool HasLanguages
        {
            get { return _languages.Length > 0; }
        }

        /// <summary>
        /// Index of the current language in <see cref="Languages"/>, -1 without languages. Setting
        /// an index out of range is ignored.
        /// </summary>
        public int CurrentLanguageIndex
        {
            get { return _currentLanguageIndex; }
            set
            {
                if (value < 0 || value >= _languages.Length || value == _currentLanguageIndex)
                    return;
                string previous;
                bool previousIsDefault;
                GetCurrentLanguage(out previous, out previousIsDefault);
                Preferences.LastSelectedCulture = _languages[value].name;
                Select(value, previous);
            }
        }

        /// <summary>
        /// The current culture name and whether it is the default language; null and true without
        /// languages.
        /// </summary>
        public void GetCurrentLanguage(out string language, out bool isDefault)
        {
            if (_currentLanguageIndex < 0)
            {
                language = null;
                isDefault = true;
                return;
            }
            var current = _languages[_currentLanguageIndex];
            language = current.name;
            isDefault = IsDefault(current);
        }

        public void SetLanguages(ResxLanguage[] languages)
        {
            string previous, stored = Preferences.LastSelectedCulture;
            bool previousIsDefault;
            GetCurrentLanguage(out previous, out previousIsDefault);

            _languages = languages ?? new ResxLanguage[0];
            int index = -1;
            for (int i = 0; i < _languages.Length && index < 0; i++)
            {
                if (stored != null && _languages[i].name == stored)
                    index = i;
            }
            if (index < 0)
                index = DefaultIndex();
            _currentLanguageIndex = -1;
            RaisePropertyChanged(nameof(Languages));
            RaisePropertyChanged(nameof(HasLanguages));
            Select(index, previous);
        }

        int DefaultIndex()
        {
            for (int i = 0; i < _languages.Length; i++)
            {
                if (IsDefault(_languages[i]))
                    return i;
            }
            return _languages.Length > 0 ? 0 : -1;
        }

        static bool IsDefault(ResxLanguage language)
        {
            return language.isDefault || String.IsNullOrEmpty(language.name);
        }

        /// <summary>
        /// Makes index current and rebuilds Resources; CultureChanged is raised when the culture
        /// differs from previousCulture.
        /// </summary>
        void Select(int index, string previousCulture)
        {
            _currentLanguageIndex = index;
            _resources = BuildResources();
            RaisePropertyChanged(nameof(Resources));
            RaisePropertyChanged(nameof(CurrentLanguageIndex));

            string culture;
            bool isDefault;
            GetCurrentLanguage(out culture, out isDefault);
            if (index >= 0 && culture != previousCulture)
                CultureChanged?.Invoke(this, new CultureChangedEventArgs(culture, isDefault));
        }

        object BuildResources()
        {
            if (_currentLanguageIndex < 0)
                return null;
            var values = new Dictionary<string, string>();
            var defaultIndex = DefaultIndex();
            if (defaultIndex >= 0 && _languages[defaultIndex].values != null)
            {
                foreach (var pair in _languages[defaultIndex].values)
                    values[pair.Key] = pair.Value;
            }
            var current = _languages[_currentLanguageIndex].values;
            if (current != null)
            {
                foreach (var pair in current)
                    values[pair.Key] = pair.Value;
            }
            return _jsonLoader.LoadObject(JsonConvert.SerializeObject(values));
        }

        void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
