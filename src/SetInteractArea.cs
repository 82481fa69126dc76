/*
 * Exposes the inspector value Offect as the area-of-interest position offset.
 */
using Fusion;
using UnityEngine;

public class SetInteractArea : NetworkAreaOfInterestBehaviour
{
    public int Offect;
    public override int PositionWordOffset => Offect;
}
