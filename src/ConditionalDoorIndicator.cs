/*
 * Lists the items a closed conditional door needs. Each item gets a row with its icon and a count
 * that turns green as 1/1 when the local player has the item, or red as 0/1 when not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConditionalDoorIndicator : InteractionIndicator
{
    public GameObject  Root;
    public Transform NeeditemsRoot;
    public Transform NeedItemPre;

    /// <summary>
    /// Maps each needed ItemID to its row's count text. It is filled once, when the rows are built.
    /// </summary>
    Dictionary<int, Text> keyValues = new Dictionary<int, Text>();
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var ConditionalDoor = interaction.root.GetComponent<ConditionalDoor>();

        if (!ConditionalDoor.Object)
            return;

        if (ConditionalDoor.IsOpen)
        {
            Root.SetActive(false);
        }
        else
        {
            Root.SetActive(true);

            // Rows are built only while the container is empty, so later refreshes reuse the
            // existing rows and map.
            if (NeeditemsRoot.childCount <= 0)
            {
                for (int i = 0; i < ConditionalDoor.NeedItems.Count; i++)
                {
                    Transform tr = Utility.Instantiate(NeedItemPre, NeeditemsRoot);
                    tr.Find("Icon").GetComponent<RawImage>().texture = ConditionalDoor.NeedItems[i].icon;

                    Text text = tr.Find("Count").GetComponent<Text>();
                    // Dictionary.Add throws on a repeated key, so NeedItems must have distinct
                    // ItemIDs.
                    keyValues.Add(ConditionalDoor.NeedItems[i].ItemID, text);
                    tr.name = ConditionalDoor.NeedItems[i].name;
                    tr.gameObject.SetActive(true);
                }
            }

            foreach (var item in keyValues)
            {
                // Only having the item counts, not how many are held, so each row reads 1/1 or
                // 0/1.
                if (Global.code.Player.GetItemByID(item.Key))
                {
                    item.Value.color = Color.green;
                    item.Value.text = $"{1}/{1}";
                }
                else
                {
                    item.Value.color = Color.red;
                    item.Value.text = $"{0}/{1}";
                }
            }
        }
    }
}
