/*
 * Declares the key-code group and text fields for subclasses; its Refresh only runs the base
 * key-glyph refresh.
 */
using TMPro;
using UnityEngine;

public class InteractionIndicatorBasic : InteractionIndicator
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
    }
}
