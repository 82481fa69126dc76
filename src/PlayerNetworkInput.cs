using Fusion;
using UnityEngine;

/// <summary>
/// Per-tick input of the local player's dummy: where the first-person player stands and looks.
/// </summary>
public struct PlayerNetworkInput : INetworkInput
{
    public Vector3 PlayPosition;
    public Quaternion PlayRotation;
    public float SpeedX;
    public float SpeedY;
    public Vector3 LookingDirection;
}
