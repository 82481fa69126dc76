// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets with Awake/OnEnable on creation. Not the real engine.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedDefaults.Apply(so);
            so.name = "";
            Register(so);
            return so;
        }

        internal static void Register(ScriptableObject so)
        {
            World.ScriptableObjects.Add(so);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
        }
    }
}
