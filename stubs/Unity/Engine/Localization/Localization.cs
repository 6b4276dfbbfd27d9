// Stand-in for Unity's Localization package (LocalizedString, LocalizationSettings, Locale): locales "en" and "ru"; no string table is loaded, so every entry gives Unity's "No translation found" text.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code) { var l = CreateInstance<Locale>(); l.Identifier = new LocaleIdentifier(code); l.name = code; return l; }
    }

    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);
        [SerializeField] TableReference table; [SerializeField] TableEntryReference entry;
        ChangeHandler handlers;
        public IList<object> Arguments { get; set; }
        public bool IsEmpty => string.IsNullOrEmpty(table.TableCollectionName) || string.IsNullOrEmpty(entry.Key);
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) { table = tableReference; entry = entryReference; }
        public void SetReference(TableReference tableReference, TableEntryReference entryReference) { table = tableReference; entry = entryReference; RefreshString(); }

        public event ChangeHandler StringChanged
        {
            add
            {
                bool first = handlers == null;
                handlers += value;
                if (first) LocalizationSettings.SelectedLocaleChanged += OnLocale;
                value(GetLocalizedString());
            }
            remove
            {
                handlers -= value;
                if (handlers == null) LocalizationSettings.SelectedLocaleChanged -= OnLocale;
            }
        }
        void OnLocale(Locale _) => RefreshString();
        public bool RefreshString()
        {
            if (handlers == null) return false;
            handlers(GetLocalizedString());
            return true;
        }
        /// <summary>
        /// Arguments are never applied in this stub, unlike the package, which uses them to format
        /// the entry.
        /// </summary>
        public string GetLocalizedString() => LocalizationSettings.StringDatabase.Resolve(table, entry);
        public override string ToString() => $"{table}/{entry}";
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name ?? "" };
        public override string ToString() => TableCollectionName ?? "";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key ?? "" };
        public override string ToString() => Key ?? "";
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new();
    }

    public class LocalizedStringDatabase
    {
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, params object[] arguments) => Resolve(tableReference, tableEntryReference);
        internal string Resolve(TableReference table, TableEntryReference entry) => $"No translation found for '{entry}' in {table}";
    }

    public class LocalizationSettings : ScriptableObject
    {
        static readonly LocalesProvider locales = new();
        static Locale selected;
        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (locales.Locales.Count == 0) { locales.Locales.Add(Locale.CreateLocale("en")); locales.Locales.Add(Locale.CreateLocale("ru")); }
                return locales;
            }
        }
        public static LocalizedStringDatabase StringDatabase { get; } = new();
        public static event Action<Locale> SelectedLocaleChanged;
        public static Locale SelectedLocale
        {
            get => selected ??= AvailableLocales.Locales[0];
            set { if (selected == value) return; selected = value; SelectedLocaleChanged?.Invoke(value); }
        }
        /// <summary>
        /// This handle is already done and holds a null result in this stub, unlike the package,
        /// where it completes after locales load and yields the settings instance.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => AsyncOperationHandle<LocalizationSettings>.Done(null);
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour { }
}

namespace UnityEngine.Localization.PropertyVariants
{
    public class GameObjectLocalizer : MonoBehaviour { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        TObject result;
        internal static AsyncOperationHandle<TObject> Done(TObject r) => new() { result = r };
        public bool IsDone => true;
        public event Action<AsyncOperationHandle<TObject>> Completed { add => value(this); remove { } }
        public TaskAwaiter<TObject> GetAwaiter() => Task.FromResult(result).GetAwaiter();
    }
}
