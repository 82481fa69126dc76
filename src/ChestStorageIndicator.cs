/*
 * Shows a chest's custom name if it has one, otherwise the interaction's display name.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class ChestStorageIndicator : InteractionIndicator
{
    [SerializeField] protected TextMeshProUGUI tmpInteraction;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        ChestStorage storage = interaction.root.GetComponent<ChestStorage>();
        // The method returns early when there is no ChestStorage component or no network object
        // yet.
        if (!storage)
            return;
        if (!storage.Object)
            return;

        // An empty ChestName falls back to DisplayName.
        if (storage.ChestName.Value != string.Empty)
            tmpInteraction.text = storage.ChestName.Value;
        else
            tmpInteraction.text = interaction.DisplayName;
    }
}
