using Fusion;
using UnityEngine;

/// <summary>
/// Pilot input of a helicopter: the pose the pilot flew it to.
/// </summary>
public struct HelicopetorNetworkInput : INetworkInput
{
    public Vector3 Pos;
    public Quaternion Rotation;
}
