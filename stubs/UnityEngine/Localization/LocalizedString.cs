// Stand-in for UnityEngine.Localization LocalizedString / LocalizedAsset (Unity Localization): no string tables ship, so text is a blank placeholder. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;

        public TableReference TableReference { get => m_TableReference; set { m_TableReference = value; ForceUpdate(); } }
        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set { m_TableEntryReference = value; ForceUpdate(); } }
        public bool IsEmpty => m_TableReference.ReferenceType == TableReference.Type.Empty || m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
            ForceUpdate();
        }

        protected virtual void ForceUpdate() { }
        public override string ToString() => $"[{m_TableReference.TableCollectionName}]{m_TableEntryReference}";
    }

    [Serializable]
    public class LocalizedString : LocalizedReference, IDictionary<string, IVariable>
    {
        public delegate void ChangeHandler(string value);

        [Serializable]
        private class VariableNameValuePair
        {
            public string name;
            [SerializeReference] public IVariable variable;
            public string typeName;
        }

        // Serialized like Unity's local variables, so a cloned object keeps its own copies.
        [SerializeField] private List<VariableNameValuePair> m_LocalVariables = new List<VariableNameValuePair>();
        [NonSerialized] private Dictionary<string, IVariable> m_Cache;
        private ChangeHandler m_StringChanged;

        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) => SetReference(tableReference, entryReference);

        /// <summary>
        /// Stored but never read in this stub, whereas Unity passes these as formatting arguments.
        /// </summary>
        public IList<object> Arguments { get; set; }

        // Fires at once for a new subscriber, then on RefreshString, on a local variable change and on a locale change.
        public event ChangeHandler StringChanged
        {
            add
            {
                if (m_StringChanged == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                m_StringChanged += value;
                value(GetLocalizedString());
            }
            remove
            {
                m_StringChanged -= value;
                if (m_StringChanged == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        // No string table is shipped: every entry reads as a blank placeholder.
        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);
        /// <summary>
        /// The arguments are ignored and the same blank placeholder comes back, where Unity formats
        /// them into the localized text.
        /// </summary>
        public string GetLocalizedString(params object[] arguments) => GetLocalizedString();

        public bool RefreshString()
        {
            if (m_StringChanged == null) return false;
            m_StringChanged(GetLocalizedString());
            return true;
        }

        protected override void ForceUpdate() => RefreshString();
        private void OnLocaleChanged(Locale locale) => RefreshString();
        private void OnVariableChanged(IVariable variable) => RefreshString();

        private Dictionary<string, IVariable> Variables
        {
            get
            {
                if (m_Cache != null) return m_Cache;
                m_Cache = new Dictionary<string, IVariable>();
                foreach (var p in m_LocalVariables)
                {
                    // A copy that could not carry the interface-typed reference gets a fresh variable of the same type.
                    if (p.variable == null && p.typeName != null) p.variable = (IVariable)Activator.CreateInstance(Type.GetType(p.typeName));
                    m_Cache[p.name] = p.variable;
                    if (p.variable is IVariableValueChanged vc) vc.ValueChanged += OnVariableChanged;
                }
                return m_Cache;
            }
        }

        public IVariable this[string name]
        {
            get => Variables[name];
            set { Remove(name); Add(name, value); }
        }
        public void Add(string name, IVariable variable)
        {
            Variables.Add(name, variable);
            m_LocalVariables.Add(new VariableNameValuePair { name = name, variable = variable, typeName = variable?.GetType().AssemblyQualifiedName });
            if (variable is IVariableValueChanged vc) vc.ValueChanged += OnVariableChanged;
        }
        public bool Remove(string name)
        {
            if (!Variables.TryGetValue(name, out var v)) return false;
            if (v is IVariableValueChanged vc) vc.ValueChanged -= OnVariableChanged;
            m_LocalVariables.RemoveAll(p => p.name == name);
            return m_Cache.Remove(name);
        }
        public bool TryGetValue(string name, out IVariable value) => Variables.TryGetValue(name, out value);
        public bool ContainsKey(string name) => Variables.ContainsKey(name);
        public ICollection<string> Keys => Variables.Keys;
        public ICollection<IVariable> Values => Variables.Values;
        public int Count => Variables.Count;
        public bool IsReadOnly => false;
        public void Clear() { foreach (var k in new List<string>(Variables.Keys)) Remove(k); }
        public void Add(KeyValuePair<string, IVariable> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<string, IVariable> item) => ((ICollection<KeyValuePair<string, IVariable>>)Variables).Contains(item);
        public void CopyTo(KeyValuePair<string, IVariable>[] array, int index) => ((ICollection<KeyValuePair<string, IVariable>>)Variables).CopyTo(array, index);
        public bool Remove(KeyValuePair<string, IVariable> item) => Contains(item) && Remove(item.Key);
        public IEnumerator<KeyValuePair<string, IVariable>> GetEnumerator() => Variables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Variables.GetEnumerator();
    }

    [Serializable]
    public abstract class LocalizedAssetBase : LocalizedReference { }

    // No asset tables are shipped: the asset is always missing (null).
    [Serializable]
    public class LocalizedAsset<TObject> : LocalizedAssetBase where TObject : class
    {
        public delegate void ChangeHandler(TObject value);

        /// <summary>
        /// A plain event: unlike Unity, which loads the asset and calls a new subscriber,
        /// subscribing here calls nothing and does not follow locale changes, so handlers run only
        /// when ForceUpdate fires after a reference is set.
        /// </summary>
        public event ChangeHandler AssetChanged;

        public TObject LoadAsset() => null;
        protected override void ForceUpdate() => AssetChanged?.Invoke(LoadAsset());
    }

    [Serializable] public class LocalizedSprite : LocalizedAsset<Sprite> { }
}
