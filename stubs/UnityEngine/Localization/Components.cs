// Stand-in for UnityEngine.Localization.Components (Unity Localization): behaviours that push localized values into UnityEvents. Not the real library.
using System;
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    [Serializable] public class UnityEventString : UnityEvent<string> { }

    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEventString m_UpdateString = new UnityEventString();

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                if (isActiveAndEnabled) m_StringReference?.StringChanged -= UpdateString;
                m_StringReference = value;
                if (isActiveAndEnabled) m_StringReference?.StringChanged += UpdateString;
            }
        }

        public UnityEventString OnUpdateString { get => m_UpdateString; set => m_UpdateString = value; }

        public void RefreshString() => m_StringReference?.RefreshString();

        protected virtual void UpdateString(string value) => m_UpdateString?.Invoke(value);

        protected virtual void OnEnable()
        {
            if (m_StringReference != null) m_StringReference.StringChanged += UpdateString;
        }

        protected virtual void OnDisable()
        {
            if (m_StringReference != null) m_StringReference.StringChanged -= UpdateString;
        }
    }

    public class LocalizedAssetEvent<TObject, TReference, TEvent> : MonoBehaviour
        where TObject : class
        where TReference : LocalizedAsset<TObject>, new()
        where TEvent : UnityEvent<TObject>, new()
    {
        [SerializeField] private TReference m_LocalizedAssetReference = new TReference();
        [SerializeField] private TEvent m_UpdateAsset = new TEvent();

        /// <summary>
        /// The setter only swaps the field: while enabled, the old reference stays subscribed and
        /// the new one is not subscribed until the next OnEnable, unlike Unity, which moves the
        /// change handler over.
        /// </summary>
        public TReference AssetReference { get => m_LocalizedAssetReference; set => m_LocalizedAssetReference = value; }
        public TEvent OnUpdateAsset { get => m_UpdateAsset; set => m_UpdateAsset = value; }

        // A missing asset (always, as no asset tables ship) leaves the target as it is.
        protected virtual void UpdateAsset(TObject localizedAsset)
        {
            if (localizedAsset != null) m_UpdateAsset?.Invoke(localizedAsset);
        }

        protected virtual void OnEnable()
        {
            if (m_LocalizedAssetReference != null) m_LocalizedAssetReference.AssetChanged += UpdateAsset;
        }

        protected virtual void OnDisable()
        {
            if (m_LocalizedAssetReference != null) m_LocalizedAssetReference.AssetChanged -= UpdateAsset;
        }
    }
}
