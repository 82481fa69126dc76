/*
 * Exposes the most recently awakened component of type T as Instance; the property is cleared when
 * the application quits.
 */
using UnityEngine;

public abstract class StaticInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    // 各自有各自的 static field 而不是所有人共用一个 static field
    public static T Instance { get; private set; }
    /// <summary>
    /// The as cast leaves Instance null if the subclass is not itself a T.
    /// </summary>
    protected virtual void Awake() => Instance = this as T;

    protected virtual void OnApplicationQuit()
    {
        Instance = null;
        Destroy(gameObject);
    }
}
