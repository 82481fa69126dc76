/*
 * Relays a BuildingPiece passed to Raise to every handler subscribed to this asset's event; with
 * no subscribers, Raise does nothing.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildingEventChannel", menuName = "ScriptableObject/EventChannel/BuildingEventChannel", order = 1)]
public sealed class BuildingEventChannel : ScriptableObject, IEventChannel<BuildingPiece>
{
    public event Action<BuildingPiece> OnBuildBuilding;

    public void Raise(BuildingPiece piece)
    {
        OnBuildBuilding?.Invoke(piece);
    }
}
