/*
 * Shows the interaction's display name for an axe target.
 */
using UnityEngine;
using UnityEngine.UI;

public class AxeIndicator : InteractionIndicator
{
    public Text LootNameTxt;
    public override void Refresh(Interaction interaction)
    {
        // An empty name leaves the previous text in place. base.Refresh is not called here.
        if (interaction.DisplayName != string.Empty)
            LootNameTxt.text = interaction.DisplayName;
    }
}
