/*
 * Shows the interaction's display name after the base key-glyph refresh; keycodeGroup and
 * tmpKeycode are serialized for subclasses but are not set here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public class IndicatorWithNameBasic : InteractionIndicator
{
    [SerializeField]
    protected Transform keycodeGroup;
    [SerializeField]
    protected TextMeshProUGUI tmpKeycode;
    [SerializeField]
    protected TextMeshProUGUI tmpInteraction;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        tmpInteraction.text = interaction.DisplayName;
    }
}
