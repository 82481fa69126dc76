/*
 * Shows what a repair object still needs. While it is unfixed, the first refresh builds one
 * icon-and-count row per required item. Each refresh then marks every row 1/1 in green if the
 * player holds that item, or 0/1 in red if not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RepairObjectIndicator : InteractionIndicator
{
    public GameObject Root;

    public Transform NeeditemsRoot;

    public Transform NeedItemPre;

    private Dictionary<int, Text> keyValues = new Dictionary<int, Text>();

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var repairObj = interaction.root.GetComponent<RepairObject>();
        if (!repairObj.Object)
        {
            return;
        }

        if (repairObj.IsFixed)
        {
            Root.SetActive(false);
            return;
        }

        // Rows are built only once. Later refreshes just update the counts through keyValues,
        // which maps each required ItemID to its Text.
        if (NeeditemsRoot.childCount <= 0)
        {
            for (int i = 0; i < repairObj.NeedItems.Count; i++)
            {
                var container = Utility.Instantiate(NeedItemPre, NeeditemsRoot);
                container.Find("Icon").GetComponent<RawImage>().texture = repairObj.NeedItems[i].icon;
                var CountTxt = container.Find("Count").GetComponent<Text>();
                // Two required items with the same ItemID would throw here, because dictionary
                // keys must be unique.
                keyValues.Add(repairObj.NeedItems[i].ItemID, CountTxt);

                container.name = repairObj.NeedItems[i].name;
                container.gameObject.SetActive(true);
            }
        }

        foreach (var item in keyValues)
        {
            if (Global.code.Player.GetItemByID(item.Key))
            {
                item.Value.color = Color.green;
                item.Value.text = 1.ToString() + "/" + 1.ToString();
            }
            else
            {
                item.Value.color = Color.red;
                item.Value.text = 0.ToString() + "/" + 1.ToString();
            }
        }
    }
}
