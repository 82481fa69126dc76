// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables (Unity Localization): variables held by a LocalizedString. Not the real library.
using System;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue(object selector);
    }

    public interface IVariableValueChanged : IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    [Serializable]
    public class Variable<T> : IVariableValueChanged
    {
        [SerializeField] private T m_Value;

        public event Action<IVariable> ValueChanged;

        public T Value
        {
            get => m_Value;
            set
            {
                if (Equals(m_Value, value)) return;
                m_Value = value;
                ValueChanged?.Invoke(this);
            }
        }

        public object GetSourceValue(object selector) => Value;
        public override string ToString() => Value?.ToString() ?? "";
    }

    [Serializable] public class StringVariable : Variable<string> { }
}

namespace UnityEngine.Localization.SmartFormat.Utilities
{
    // src only imports this namespace; the type keeps the namespace present.
    internal static class NamespaceMarker { }
}
