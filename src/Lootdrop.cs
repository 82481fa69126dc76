/*
 * Drop adds amount random picks from possibleItems to the player's storage. Picks may repeat, and
 * an empty slot uses up a pick without giving anything.
 */
using UnityEngine;

public sealed class Lootdrop : MonoBehaviour
{
    public Transform[] possibleItems;
    public int amount;

    public void Drop()
    {
        for (int i = 0; i < amount; i++)
        {
            Transform originItem = possibleItems[Random.Range(0, possibleItems.Length)];
            if (originItem)
            {
                Item item = Utility.Instantiate(originItem.GetComponent<Item>()); 
                Global.code.Player.playerStorage.AddItem(item, true, false);
            }
        }
    }
    
}
