/*
 * Shows drive and push prompts for a vehicle. A root with a Boat is handled as a boat, and any
 * other root is read as a HelicopterController.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoatIndicator : InteractionIndicator
{
    public GameObject DriveTip;
    public GameObject Push;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        if (interaction.root.GetComponent<Boat>())
        {
            var Boat = interaction.root.GetComponent<Boat>();

            if (Boat.Object && Boat.Object.IsValid)
            {

                // The drive tip shows when ControllerID equals PlayerRef -99. It also shows when
                // ControllerID differs from -99 but neither seat locator has a child.
                if (Boat.ControllerID == (Fusion.PlayerRef)(-99) || Boat.ControllerID != (Fusion.PlayerRef)(-99) && Boat.FPSLocator.childCount == 0 && Boat.TPSlocator.childCount == 0)
                {
                    DriveTip.SetActive(true);
                }
                else
                {
                    DriveTip.SetActive(false);
                }
            }

            // Pushing is offered only while the local player is neither driving nor seated.
            if (Global.code.Player.drivingObject == null && Global.code.Player.seatObject == null)
            {
                Push.SetActive(true);
            }
            else
            {
                Push.SetActive(false);
            }
        }
        else
        {
            var helicopter = interaction.root.GetComponent<HelicopterController>();

            if (helicopter.Object && helicopter.Object.IsValid)
            {
                // The helicopter check is the same as the boat's, using its single locator.
                if (helicopter.ControllerID == (Fusion.PlayerRef)(-99) || helicopter.ControllerID != (Fusion.PlayerRef)(-99) && helicopter.locator.childCount == 0)
                {
                    DriveTip.SetActive(true);
                }
                else
                {
                    DriveTip.SetActive(false);
                }
            }
            // Helicopters never show the push prompt.
            Push.SetActive(false);
        }
    }
}
