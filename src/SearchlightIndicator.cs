/*
 * Shows a searchlight's wire connect or disconnect part depending on whether its wire component is
 * full, and shows the control group only in one controller state.
 */
using Fusion;
using UnityEngine;

public class SearchlightIndicator : InteractionIndicator
{
    /// <summary>
    /// The control group is shown when ControlledId equals this value cast to PlayerRef.
    /// </summary>
    private const int NoControllerId = -99;

    public GameObject ControlGroup;

    public GameObject ConnectionPart;
    public GameObject DisConnectionPart;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var searchlight = interaction.root.GetComponent<HeavyWeaponController>();

        var isValid = searchlight.Object && searchlight.Object.IsValid;
        // Skipped when the network object is invalid or there is no SearchLight, which leaves
        // earlier visibility in place.
        if (isValid && searchlight.SearchLight)
        {
            ConnectionPart.SetActive(!searchlight.SearchLight.M_WireComponent.Full());
            DisConnectionPart.SetActive(searchlight.SearchLight.M_WireComponent.Full());

            if (searchlight.ControlledId == (PlayerRef)NoControllerId)
            {
                ControlGroup.SetActive(true);
            }
            else
            {
                ControlGroup.SetActive(false);
            }
        }
    }
}
