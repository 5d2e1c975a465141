// Stand-in for the Localization package (UnityEngine.Localization): locales, string tables and
// localized strings. The project's string tables are not in the repo, so a LocalizedString
// resolves to "Table/Entry". Tables are empty until the host fills them
// (StringTable.ForName(name).SharedData.Entries) and the locale list
// (LocalizationSettings.AvailableLocales.Locales).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
    }

    public class LocalizedStringTable
    {
        public TableReference TableReference { get; set; }
        public StringTable GetTable() => StringTable.ForName(TableReference.TableCollectionName);
    }

    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }

        public string GetLocalizedString() => TableReference.TableCollectionName + "/" + TableEntryReference.Key;

        /// <summary>Empties the string's local variables; this stand-in keeps none, and the table and entry stay.</summary>
        public void Clear() { }

        public override string ToString() => GetLocalizedString();
    }

    public struct TableReference
    {
        public string TableCollectionName { get; set; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference { TableCollectionName = tableCollectionName };
        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public override string ToString() => Key;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class AvailableLocales
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    /// <summary>Something a coroutine can yield on; done at once (nothing loads asynchronously here).</summary>
    public class InitializationOperation : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => false;
        public void Reset() { }
    }

    public static class LocalizationSettings
    {
        private static Locale _selected;

        /// <summary>Filled by the host with the project's locales, in the order of its locale list.</summary>
        public static AvailableLocales AvailableLocales { get; } = new AvailableLocales();
        public static InitializationOperation InitializationOperation { get; } = new InitializationOperation();

        public static event Action<Locale> SelectedLocaleChanged;

        // A new run of the program starts with no handlers: those of earlier scenes' objects are gone.
        static LocalizationSettings() => EngineHost.Resetting += () => SelectedLocaleChanged = null;

        public static Locale SelectedLocale
        {
            get => _selected;
            set
            {
                if (_selected == value) return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData
    {
        public class SharedTableEntry
        {
            public SharedTableEntry(string key) { Key = key; }
            public string Key { get; set; }
            public MetadataCollection Metadata { get; } = new MetadataCollection();
        }

        public List<SharedTableEntry> Entries { get; } = new List<SharedTableEntry>();
    }

    public class StringTable
    {
        private static readonly Dictionary<string, StringTable> Tables = new Dictionary<string, StringTable>();

        public string TableCollectionName { get; private set; }
        public SharedTableData SharedData { get; } = new SharedTableData();

        /// <summary>The one table of that collection name (made empty on first use).</summary>
        public static StringTable ForName(string tableCollectionName)
        {
            tableCollectionName ??= "";
            if (!Tables.TryGetValue(tableCollectionName, out var t))
                Tables[tableCollectionName] = t = new StringTable { TableCollectionName = tableCollectionName };
            return t;
        }
    }
}

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata { }

    [Flags]
    public enum MetadataType
    {
        Locale = 1, SharedTableData = 2, StringTable = 4, AssetTable = 8, StringTableEntry = 16, AssetTableEntry = 32,
        SharedStringTableEntry = 64, SharedAssetTableEntry = 128, LocalizationSettings = 256, All = 511
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MetadataAttribute : Attribute
    {
        public MetadataType AllowedTypes { get; set; } = MetadataType.All;
    }

    public class MetadataCollection
    {
        private readonly List<IMetadata> _items = new List<IMetadata>();
        public void AddMetadata(IMetadata md) => _items.Add(md);
        public TObject GetMetadata<TObject>() where TObject : IMetadata
        {
            foreach (var m in _items) if (m is TObject t) return t;
            return default;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>Resolves its StringReference and hands the text to OnUpdateString whenever the reference is set or refreshed.</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        private LocalizedString _stringReference = new LocalizedString();

        [Serializable] public class StringUnityEvent : UnityEvent<string> { }

        public StringUnityEvent OnUpdateString { get; set; } = new StringUnityEvent();

        public LocalizedString StringReference
        {
            get => _stringReference;
            set
            {
                _stringReference = value;
                RefreshString();
            }
        }

        public void RefreshString()
        {
            if (_stringReference != null) OnUpdateString.Invoke(_stringReference.GetLocalizedString());
        }

        protected virtual void OnEnable() => RefreshString();
    }
}
