/*
 * Keeps the first instance of T to run Awake; a later duplicate destroys itself immediately and
 * skips base.Awake, so Instance is never overwritten.
 */
using UnityEngine;

public abstract class Singleton<T> : StaticInstance<T> where T : MonoBehaviour
{
    protected override void Awake()
    {
        // 不管是谁 只要在后面创建就会被第一个 awake 的人销毁
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        
        base.Awake();
    }
}
