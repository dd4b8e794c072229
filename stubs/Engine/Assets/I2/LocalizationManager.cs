// Stand-in for I2 Localization's LocalizationManager (the asset is not available here): terms and
// languages come from a plain CSV data file (columns Key, then one per language) that ships with the
// app's own files; translations, global parameters, the current language and the change event.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>The key under which the chosen language is remembered, as the asset keeps it.</summary>
        private const string LanguagePrefsKey = "I2 Language";

        private static object world;
        private static string loadedFile;
        private static List<string> languages = new List<string>();
        private static Dictionary<string, string[]> terms = new Dictionary<string, string[]>();
        private static string currentLanguage;
        private static OnLocalizeCallback onLocalize;
        private static readonly List<RegisterGlobalParameters> paramManagers = new List<RegisterGlobalParameters>();

        /// <summary>
        /// The data file of terms (set by the host). When not set, "Localization/terms.csv" next to the
        /// streaming assets folder, i.e. Localization/terms.csv in this repository.
        /// </summary>
        public static string DataFile { get; set; }

        /// <summary>Raised after a language change, once every Localize component has been updated.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent
        {
            add
            {
                EnsureLoaded();
                onLocalize += value;
            }
            remove
            {
                EnsureLoaded();
                onLocalize -= value;
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                EnsureLoaded();
                return currentLanguage;
            }
            set
            {
                EnsureLoaded();
                if (!HasLanguage(value) || value == currentLanguage)
                {
                    return;
                }
                currentLanguage = value;
                PlayerPrefs.SetString(LanguagePrefsKey, value);
                LocalizeAll();
            }
        }

        public static bool HasLanguage(string Language)
        {
            EnsureLoaded();
            return Language != null && languages.Contains(Language);
        }

        /// <summary>The translation of a term in the current language with the global parameters applied; null for an unknown term.</summary>
        public static string GetTranslation(string Term)
        {
            return GetTranslation(Term, true, 0, true, true, null, null, true);
        }

        /// <summary>
        /// The translation of a term; the global parameters are applied when applyParameters is set,
        /// in overrideLanguage when it is given. Right-to-left fixing has nothing to do here (no such language).
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreRTLnumbers, bool applyParameters, GameObject localParametersRoot, string overrideLanguage, bool allowLocalizedParameters)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out string[] row))
            {
                return null;
            }
            int index = languages.IndexOf(overrideLanguage != null && HasLanguage(overrideLanguage) ? overrideLanguage : currentLanguage);
            string translation = index >= 0 && index < row.Length ? row[index] : null;
            if (applyParameters)
            {
                translation = ApplyGlobalParameters(translation);
            }
            return translation;
        }

        /// <summary>Replaces every "{[NAME]}" that an enabled RegisterGlobalParameters component gives a value for.</summary>
        internal static string ApplyGlobalParameters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var result = new StringBuilder();
            int pos = 0;
            while (pos < text.Length)
            {
                int start = text.IndexOf("{[", pos, System.StringComparison.Ordinal);
                int end = start < 0 ? -1 : text.IndexOf("]}", start + 2, System.StringComparison.Ordinal);
                if (end < 0)
                {
                    result.Append(text, pos, text.Length - pos);
                    break;
                }
                string name = text.Substring(start + 2, end - start - 2);
                string value = GetParameterValue(name);
                result.Append(text, pos, start - pos);
                result.Append(value ?? text.Substring(start, end + 2 - start));
                pos = end + 2;
            }
            return result.ToString();
        }

        private static string GetParameterValue(string name)
        {
            foreach (RegisterGlobalParameters manager in paramManagers.ToList())
            {
                if (manager == null || !manager.isActiveAndEnabled)
                {
                    continue;
                }
                string value = manager.GetParameterValue(name);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        internal static void RegisterParameters(RegisterGlobalParameters manager)
        {
            EnsureLoaded();
            if (!paramManagers.Contains(manager))
            {
                paramManagers.Add(manager);
                LocalizeAll();
            }
        }

        internal static void UnregisterParameters(RegisterGlobalParameters manager)
        {
            EnsureLoaded();
            paramManagers.Remove(manager);
        }

        /// <summary>Updates every active Localize component, then raises OnLocalizeEvent.</summary>
        internal static void LocalizeAll()
        {
            foreach (Localize localize in Object.FindObjectsOfType<Localize>())
            {
                localize.OnLocalize(true);
            }
            onLocalize?.Invoke();
        }

        /// <summary>Loads the data on first use, again when the data file changes, and starts afresh in a new run of the program.</summary>
        private static void EnsureLoaded()
        {
            string file = Path.GetFullPath(DataFile ?? Path.Combine(Application.streamingAssetsPath, "..", "Localization", "terms.csv"));
            if (world == Host.World && loadedFile == file)
            {
                return;
            }
            if (world != Host.World)
            {
                world = Host.World;
                onLocalize = null;
                paramManagers.Clear();
            }
            loadedFile = file;
            Load(file);
            string saved = PlayerPrefs.GetString(LanguagePrefsKey, "");
            currentLanguage = languages.Contains(saved) ? saved : languages.FirstOrDefault();
        }

        private static void Load(string file)
        {
            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            if (!File.Exists(file))
            {
                Debug.LogError("I2 Localization: the data file '" + file + "' is missing.");
                return;
            }
            List<List<string>> rows = ParseCsv(File.ReadAllText(file, Encoding.UTF8));
            if (rows.Count == 0)
            {
                return;
            }
            languages = rows[0].Skip(1).Where(l => l.Length > 0).ToList();
            foreach (List<string> row in rows.Skip(1))
            {
                if (row.Count == 0 || row[0].Length == 0)
                {
                    continue;
                }
                terms[row[0]] = row.Skip(1).Take(languages.Count).ToArray();
            }
        }

        /// <summary>Comma-separated rows; a field in double quotes may hold commas, line breaks and doubled quotes.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool rowHasData = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    rowHasData = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rowHasData = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    if (rowHasData || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    field.Clear();
                    rowHasData = false;
                }
                else if (c != '\uFEFF' || i > 0)
                {
                    field.Append(c);
                }
            }
            if (rowHasData || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
