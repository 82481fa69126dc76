using Fusion;
using UnityEngine;

/// <summary>
/// Driver input of a boat. MoveState and RotateState are -1, 0 or 1.
/// </summary>
public struct BoatNetworkInput : INetworkInput
{
    public int MoveState;
    public int RotateState;
    public Vector3 Pos;
    public Quaternion Rotation;
}
