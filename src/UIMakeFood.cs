/*
 * Runs the cooking window. Open rebuilds one icon per recipe of the given campfire. Cook checks
 * and spends the player's ingredients, then starts the recipe on that campfire. The tips panel
 * lists a recipe's needed items on hover. Open must run before Cook, because Cook uses the
 * campfire that Open saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMakeFood : MonoBehaviour
{
    public Transform CookBookRoot;
    public Transform CookBookSeed;

    public GameObject CookBookTips;
    public Text CookBookName;
    public Text CookBookDes;

    public Transform NeedMaRoot;
    public Transform NeedMaPrefab;

    /// <summary>
    /// Set by Open and read by Cook to start the chosen recipe.
    /// </summary>
    private Campfire curCampfire;

    private bool pass = false;

    public void Open(Campfire _campfire)
    {
        curCampfire = _campfire;
        HideCookBookTips();


        // Old icons are destroyed first, so reopening the window for another campfire does not add
        // to the previous list.
        foreach (Transform child in CookBookRoot)
        {
            Destroy(child.gameObject);
        }
        for (int i = 0; i < _campfire.M_CookBooks.Count; i++)
        {
            Utility.Instantiate(CookBookSeed, CookBookRoot).GetComponent<CookFoodIcon>().Initiate(_campfire.M_CookBooks[i]);
        }

        this.gameObject.SetActive(true);
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void Cook(CookBook cookBook)
    {
        // Every need is checked before anything is consumed, so a shortage leaves the inventory
        // untouched. For example, needing 3 of an item while holding 2 fails even if every other
        // need is met.
        pass = true;
        for (int i = 0; i < cookBook.requiredRawFoods.Count; i++)
        {
            if (Global.code.Player.GetItemAmountByID(cookBook.requiredRawFoods[i].item.GetComponent<Item>().ItemID) < cookBook.requiredRawFoods[i].amount)
                pass = false;
        }

        if (pass)
        {
            for (int i = 0; i < cookBook.requiredRawFoods.Count; i++)
            {
                Global.code.Player.ConsumeItem(cookBook.requiredRawFoods[i].item.GetComponent<Item>().ItemID, cookBook.requiredRawFoods[i].amount);
            }
            curCampfire.StartCooking(cookBook);
            Close();
        }
        else
        {
            // A shortage only shows a red hint and leaves the window open.
            Global.code.uiCombat.AddHint("材料不足", Color.red);
        }
    }

    public void ShowCookBookTips(CookBook _CookBook, Vector3 pos)
    {
        CookBookTips.SetActive(true);
        CookBookTips.transform.position = pos;

        CookBookName.text = _CookBook.Name;
        // Children are removed from the last index down, which clears the previous recipe's items
        // before the new ones are added.
        for (int i = NeedMaRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(NeedMaRoot.GetChild(i).gameObject);
        }

        foreach (var item in _CookBook.requiredRawFoods)
        {
            // Entries with no requirement or no item are skipped rather than shown.
            if (item == null || item.item == null) continue;

            Transform icon = Utility.Instantiate(NeedMaPrefab, NeedMaRoot);
            icon.GetComponent<RequiredItemIcon>().InitIcon(item.item.GetComponent<Item>(), item.amount);
            icon.name = item.item.name;
        }
    }

    public void HideCookBookTips()
    {
        CookBookTips.SetActive(false);
    }
}
