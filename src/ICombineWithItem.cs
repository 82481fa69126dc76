public interface ICombineWithItem
{
    //item with condition, item with only number such as bullets don't need to combine with something else

    //The item that contains the combined status info
    private enum CombineWithItemItemPropertyKey
    {
        /// <summary>
        /// The key's value is never read; only its presence marks the item as combined.
        /// </summary>
        IsCombinedWithItem = 0
    }

    //Item to be Combined, e.g WoodenClub, RustyKnife
    Item ThisItem { get; }

    //item that will be combined with ThisItem, e.g Battery
    Item ItemCanBeCombinedWith { get; }

    public bool IsCombinedWithItem
    {
        get => ThisItem && ThisItem.itemProperties.ContainsKey((int)CombineWithItemItemPropertyKey.IsCombinedWithItem);
        set
        {
            if (!ThisItem)
            {
                return;
            }

            if (!value)
            {
                // Removes only the combined flag, leaving other properties on the item.
                ThisItem.itemProperties.Remove((int)CombineWithItemItemPropertyKey.IsCombinedWithItem);
            }
            else
            {
                ThisItem.itemProperties.TryAdd((int)CombineWithItemItemPropertyKey.IsCombinedWithItem, true);
            }
        }
    }

    /*Combine
        Item The combiner's condition and max condition both inherits from Previous item.
        e.g. A Knife with condition 100 and a battery with condition 50, when combined, the knife's condition and max condition becomes 50
        Old item's properties other than condition will be override by the properties of new item(this item)
    */

    public bool TryCombineWithItem(Item item, out int consumedAmount)
    {
        consumedAmount = 0;

        if (!item)
        {
            return false;
        }

        if (!CanCombineWithItem(item))
        {
            return false;
        }

        // The part fitted before is split off and stored first, so the new part's condition
        // replaces the old one instead of stacking on it.
        SeparateCombinedItemAndPutIntoStorage(item);

        ThisItem.Condition = item.Condition;
        ThisItem.MaxCondition = item.MaxCondition;
        // Always exactly one unit of the other item is used.
        consumedAmount = 1;
        IsCombinedWithItem = true;

        return true;
    }

    /*Is the item able to be combined with current item
    */
    public bool CanCombineWithItem(Item item)
    {
        if (!item || !ItemCanBeCombinedWith)
        {
            return false;
        }

        // Matches by ItemID only, so any instance of that item fits.
        return ItemCanBeCombinedWith.ItemID == item.ItemID;
    }

    //Instantiate the other item that was used to combine with this item. e.g GrenadeLauncher + Battery, this method returns the "Battery" Item
    //condition and max condition of the returned item will inherit from the ItemCanBeCombinedWith
    public Item SeparatedCombinedItem()
    {
        if (!ThisItem)
        {
            return null;
        }

        if (!IsCombinedWithItem)
        {
            return null;
        }

        // The split-off part takes this item's current condition, and this item drops to 0. A
        // knife at 50 yields a battery at 50 and a knife at 0.
        var combinedOtherItem = Utility.Instantiate(ItemCanBeCombinedWith);
        combinedOtherItem.Condition = ThisItem.Condition;

        #region Reduce Condition When Item is separated

        ThisItem.Condition = 0f;

        #endregion

        IsCombinedWithItem = false;

        return combinedOtherItem;
    }

    public void SeparateCombinedItemAndPutIntoStorage(Item newItem)
    {
        var separatedItem = SeparatedCombinedItem();
        if (!separatedItem)
        {
            return;
        }

        // Already set to false inside SeparatedCombinedItem.
        IsCombinedWithItem = false;

        // The split-off part goes to the same storage as the incoming item, or to the player's
        // storage when that item has none.
        if (newItem.StorageBelongTo)
        {
            newItem.StorageBelongTo.AddItem(separatedItem);
        }
        else
        {
            Global.code.Player.playerStorage.AddItem(separatedItem);
        }
    }

    public void OnItemCreated()
    {
        //Get ItemProperty from Property Dictionary
        ThisItem.itemProperties.TryGetValue((int)CombineWithItemItemPropertyKey.IsCombinedWithItem, out var itemCanBeCombinedWith);
    }
}
