// Stand-in for UltimateSurvival's player event pieces (Value, Attempt): a value with change listeners and an attempt that asks a tryer. Not the real asset.
using System;
using System.Collections.Generic;

namespace UltimateSurvival
{
    public class Value<T>
    {
        T value;
        readonly List<Action> changeListeners = new();

        public Value(T initial = default) { value = initial; }

        public T Get() => value;
        public bool Is(T other) => EqualityComparer<T>.Default.Equals(value, other);

        public void Set(T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(value, newValue)) return;
            value = newValue;
            foreach (var l in changeListeners.ToArray()) l();
        }

        public void AddChangeListener(Action listener) => changeListeners.Add(listener);
    }

    // Try asks the tryer; when it agrees, the listeners hear of it.
    public class Attempt
    {
        Func<bool> tryer;
        readonly List<Action> listeners = new();

        public void SetTryer(Func<bool> t) => tryer = t;
        public void AddListener(Action l) => listeners.Add(l);

        public bool Try()
        {
            if (tryer == null || !tryer()) return false;
            foreach (var l in listeners.ToArray()) l();
            return true;
        }
    }

    public class Attempt<T>
    {
        Func<T, bool> tryer;
        readonly List<Action<T>> listeners = new();

        public void SetTryer(Func<T, bool> t) => tryer = t;
        public void AddListener(Action<T> l) => listeners.Add(l);

        public bool Try(T arg)
        {
            if (tryer == null || !tryer(arg)) return false;
            foreach (var l in listeners.ToArray()) l(arg);
            return true;
        }
    }
}
