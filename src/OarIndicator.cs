/*
 * Shows the oar tip when ControllerId differs from -99 and hides it at -99; without a valid
 * network object the tip keeps its previous state.
 */
using UnityEngine;
public class OarIndicator : InteractionIndicator
{
    public GameObject OarTip;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        Oar oar = interaction.root.GetComponent<Oar>();

        if (!oar.Object)
        {
            return;
        }

        if (!oar.Object.IsValid)
        {
            return;
        }

        if (oar.ControllerId != -99)
        {
            OarTip.SetActive(true);
        }
        else
        {
            OarTip.SetActive(false);
        }

    }
}
