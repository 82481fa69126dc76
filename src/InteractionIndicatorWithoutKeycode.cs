/*
 * Shows only the interaction's display name; base.Refresh is not called, so key glyph images stay
 * unchanged.
 */
using TMPro;
using UnityEngine;

public class InteractionIndicatorWithoutKeycode : InteractionIndicator
{
    [SerializeField]
    protected TextMeshProUGUI tmpInteractionDisplayName;
    public override void Refresh(Interaction interaction)
    {
        tmpInteractionDisplayName.text = interaction.DisplayName;
    }
}
