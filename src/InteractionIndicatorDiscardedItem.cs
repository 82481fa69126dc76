/*
 * Shows the interact key's name and the discarded item's name, looked up by its networked item ID.
 */
using TMPro;

public sealed class InteractionIndicatorDiscardedItem : InteractionIndicatorBasic
{

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        if (!interaction.root.TryGetComponent<DiscardedItem>(out var discardedItem))
        {
            return;
        }

        keycodeGroup.gameObject.SetActive(true);
        tmpKeycode.text = InputManager.Instance.InteractKeyAction.keyCode.ToString();

        // The key text is set before the network checks, so it shows even when the name cannot yet
        // be read.
        if (!discardedItem.Object)
        {
            return;
        }

        if (!discardedItem.Object.IsValid)
        {
            return;
        }

        tmpInteraction.text = Item.GetItemDisplayNameByID(discardedItem.ItemDataNetworkStruct.ItemID);
    }
  
}
