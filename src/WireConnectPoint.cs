/*
 * Forwards ConnectWire to the assigned wire component, initializing it with true.
 */
using UnityEngine;

public class WireConnectPoint : MonoBehaviour
{
    public WireComponent CurWireComponent;
    public void ConnectWire()
    {
        CurWireComponent.Initialize(true);
    }
}
