using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes the unity event when there's a trigger enter event.
/// </summary>
public sealed class OnTriggerEventInvoker : MonoBehaviour
{
    public UnityEvent<Collider> onTriggerEnter;
    
    /// <summary>
    /// Fires only on entry. Stay and exit events are not forwarded.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        // The null check lets the component sit without any listener assigned.
        onTriggerEnter?.Invoke(col);
    }
}
