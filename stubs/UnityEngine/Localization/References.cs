// Stand-in for UnityEngine.Localization table references and locales (Unity Localization). Not the real library.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type { Empty, Guid, Name }

        [SerializeField] private string m_TableCollectionName;

        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;
        public string TableCollectionName => m_TableCollectionName;

        /// <summary>
        /// Every non-empty string becomes a name reference, so ReferenceType is never Guid here,
        /// whereas Unity reads a string with a GUID prefix as a table GUID.
        /// </summary>
        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
        public override string ToString() => $"TableReference({m_TableCollectionName})";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type { Empty, Name, Id }

        [SerializeField] private string m_Key;
        [SerializeField] private long m_KeyId;

        public Type ReferenceType => m_KeyId != 0 ? Type.Id : string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;
        public string Key => m_Key;
        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };
        public override string ToString() => ReferenceType == Type.Id ? $"TableEntryReference({m_KeyId})" : $"TableEntryReference({m_Key})";
    }
}

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] private string m_Code;

        public LocaleIdentifier(string code) { m_Code = code ?? ""; }

        public string Code => m_Code ?? "";

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Code == b.Code;
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => a.Code != b.Code;
        public bool Equals(LocaleIdentifier o) => Code == o.Code;
        public override bool Equals(object o) => o is LocaleIdentifier i && Equals(i);
        public override int GetHashCode() => Code.GetHashCode();
        public override string ToString() => Code;
    }

    public class Locale
    {
        public Locale(LocaleIdentifier identifier) { Identifier = identifier; LocaleName = identifier.ToString(); }

        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }

        public override string ToString() => LocaleName;
    }
}
