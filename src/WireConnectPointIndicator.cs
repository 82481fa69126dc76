/*
 * Shows a connect point's wire connection part only while its current wire component is not full.
 */
using Fusion;
using UnityEngine;

public class WireConnectPointIndicator : InteractionIndicator
{
    public GameObject ConnectionPart;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var owner = interaction.root.GetComponent<WireConnectPoint>();
        if (!owner.CurWireComponent)
        {
            return;
        }

        // A NetworkObject must be on the wire component before the part is touched; otherwise
        // visibility is left unchanged.
        var ownerNetworkObj = owner.CurWireComponent.GetComponent<NetworkObject>();
        if (!ownerNetworkObj)
        {
            return;
        }

        ConnectionPart.SetActive(!owner.CurWireComponent.Full());
    }
}
