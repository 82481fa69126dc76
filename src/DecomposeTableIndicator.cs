/*
 * Shows a decompose table's prompt. A connect or disconnect part follows whether the table's wire
 * is full. The text asks to place an item when DecomposeItem is -1, and otherwise appears only
 * once decomposing finishes, asking to take the result.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class DecomposeTableIndicator : InteractionIndicator
{
    [SerializeField] GameObject TxtObj;
    [SerializeField] LocalizeStringEvent interactionText;
    [SerializeField] GameObject ConnectionPart;
    [SerializeField] GameObject DisConnectionPart;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var DecomposeTable = interaction.root.GetComponent<DecomposeTable>();

        if (!DecomposeTable.Object)
            return;

        // The connect part shows while the wire has room, and the disconnect part shows once it is
        // full.
        ConnectionPart.SetActive(!DecomposeTable.M_WireComponent.Full());
        DisConnectionPart.SetActive(DecomposeTable.M_WireComponent.Full());

        // With DecomposeItem at -1, the text is always shown and its "operation" variable is set
        // to the build controller's DecomposeItem string.
        if (DecomposeTable.DecomposeItem == -1)
        {
            if (!TxtObj.activeSelf)
            {
                TxtObj.SetActive(true);
            }
            var item = interactionText.StringReference.TryGetValue("operation", out var variableOperation);
            (variableOperation as StringVariable).Value = $"{Global.code.Player.MyBuildController.DecomposeItem.GetLocalizedString()}";
        }
        else
        {
            if (DecomposeTable.IsFinished)
            {
                var item = interactionText.StringReference.TryGetValue("operation", out var variableOperation);
                (variableOperation as StringVariable).Value = $"{Global.code.Player.MyBuildController.TakeDecomposeItem.GetLocalizedString()}";
            }
            // While decomposing is unfinished, the text hides, so no prompt shows during the
            // process.
            TxtObj.SetActive(DecomposeTable.IsFinished);
        }
    }
}
