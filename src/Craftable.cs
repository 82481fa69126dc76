/*
 * Decides from global progress whether a recipe can be crafted. Everything is open when all
 * research is unlocked. Blueprint recipes need the blueprint learned. Recipes with debris need
 * their item or building ID unlocked.
 */
using UnityEngine;
public class Craftable : MonoBehaviour
{
    [SerializeField] public CraftingItemRequirement[] itemRequirements;
    public int timer = 0;
    public bool NeedBlueprint = false;
    public WorkstationType neededWorkstationType;
    public CraftingCategory craftingCategory;
    public int NeedResearchTableLevel = 0;
    public CraftingItemRequirement[] Debris;
    public float NeedTime = 0;
    public bool RightDisplay;
    private void Awake()
    {
        // A level of zero is treated as level one.
        if (NeedResearchTableLevel == 0) NeedResearchTableLevel = 1;
    }
    public bool IsAvailable()
    {
        if (!GlobalDataHelper.IsGlobalDataValid()) return false;
        if (Global.code.UnLockAllResearch) return true;
        if (NeedBlueprint == true)
        {
            if (Mainframe.code.M_GlobalData.IfLearnedBlueprint(transform) == true)
                return true;
            else
                return false;
        }
        else
        if (Debris.Length > 0)
        {
            // When debris is listed, the item ID is checked first, then the building ID. If the
            // object has neither component, the recipe counts as available.
            Item item;
            if (TryGetComponent(out item))
            {
                if (Mainframe.code.M_GlobalData.IfUnlockItem(item.ItemID) == true)
                    return true;
                return false;
            }
            BuildingPiece buildingPiece;
            if (TryGetComponent(out buildingPiece))
            {
                if (Mainframe.code.M_GlobalData.IfUnlockItem(buildingPiece.BuildingID) == true)
                    return true;
                return false;
            }
        }
        return true;
    }
}
