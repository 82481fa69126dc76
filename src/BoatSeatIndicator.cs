/*
 * Shows the sit prompt for a boat seat only while the seat has no passenger.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoatSeatIndicator : InteractionIndicator
{
    public GameObject SitTip;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var BoatSeat = interaction.root.GetComponent<BoatSeat>();

        if (BoatSeat.Object && BoatSeat.Object.IsValid)
        {
            // A PassengerID of anything other than PlayerRef -99 hides the sit tip.
            if (BoatSeat.PassengerID != (Fusion.PlayerRef)(-99))
            {
                SitTip.SetActive(false);
            }
            else
            {
                SitTip.SetActive(true);
            }
        }
    }
}
