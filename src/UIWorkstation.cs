/*
 * Workstation window with two modes. For a research table, ChangeShowList collects the locked
 * craftables assigned to the chosen table level. RefreshThis then lays them out in a two-column
 * grid, or, for a level above the current one, shows that level's upgrade materials and enables
 * level-up only when all are held; OnLevelUp consumes them. For other workstations it lists every
 * available craftable matching the station type and level. Open and Close pair the wishlist
 * simplification, and Close hands control back to the workstation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWorkstation : MonoBehaviour
{
    public GameObject ResearchPart;
    public GameObject CraftPart;

    #region 系统科技

    [Header("CommonPart")]
    public GameObject DisablePenal;
    public Transform Seed;
    public Transform EmptySeed;

    #endregion

    #region 系统制造

    [Header("CraftablePart")]
    public Transform CraftSeedRoot;

    #endregion

    #region 科技工地制造

    [Header("ResearchPart")]
    public Transform ResearchSeedRoot;

    public Button LevelUpBtn;
    public Transform LevelUpMaterialRoot;
    public Transform LevelUpMaterialSeed;
    public Transform LevelUpMaterialBGRoot;
    public Transform LevelUpMaterialBGSeed;
    public AudioClip sndResearched;
    public Sprite iconResearch;

    #endregion

    public ButtonGroup M_ButtonGroup;

    private Item tempItem;

    /// <summary>
    /// passIndex counts the upgrade materials the player holds enough of; pass becomes true when
    /// all are held or free build is on, and OnLevelUp reads it.
    /// </summary>
    private int passIndex;

    private bool pass;

    [HideInInspector] public Workstation M_Workstation;

    private bool changeLevel;

    public List<GameObject> LevelBtns=new List<GameObject>();

    /// <summary>
    /// Materials of the upgrade level last shown by RefreshThis; OnLevelUp consumes exactly these.
    /// </summary>
    private List<CraftingItemRequirement> craftingItemRequirements = new List<CraftingItemRequirement>();

    private int showListCount;

    private int tempValue;

    public List<Transform> LeftShowList = new List<Transform>();

    public List<Transform> RightShowList = new List<Transform>();

    public List<Transform> ShowList = new List<Transform>();

    private void Awake()
    {
        LevelUpBtn.onClick.AddListener(OnLevelUp);
    }

    public void Open(Workstation workstation)
    {
        Global.code.CloseAllUI(false);
        M_Workstation = workstation;
        Global.code.uiCombat.SimplifyWishlist(true);
        ChangeShowList(workstation.Level);
        for (int i = 0; i < LevelBtns.Count; i++)
        {
            // Level buttons appear only for a research table, and only up to index
            // LevelUpSetting.Count: with two upgrade settings, buttons 0 to 2 (levels 1 to 3) are
            // visible.
            LevelBtns[i].SetActive(M_Workstation.workstationType == WorkstationType.researchTable && !(i > (workstation.LevelUpSetting.Count)));
        }
        gameObject.SetActive(true);
    }

    public int CurIndex;
    
    public void ChangeShowList(int index)
    {
        if (!GlobalDataHelper.IsGlobalDataValid()) return;
        // Table levels are 1-based while button indices are 0-based, so level 1 selects button 0.
        M_ButtonGroup.ClickButtonByIndex(index - 1);
        CurIndex = index;
        LeftShowList.Clear();
        RightShowList.Clear();
        ShowList.Clear();
        // Without a workstation the cleared lists stay empty and RefreshThis is not called.
        if (!M_Workstation)
            return;
        if (M_Workstation.workstationType == WorkstationType.researchTable)
        {
            ResearchPart.SetActive(true);
            CraftPart.SetActive(false);
            foreach (Craftable craftable in RM.code.AllCraftables)
            {
                if (!craftable)
                    continue;
                // A required level of 0 is treated as level 1, so those craftables appear on the
                // first level page.
                if (craftable.NeedResearchTableLevel == 0)
                    tempValue = 1;
                else
                    tempValue = craftable.NeedResearchTableLevel;
                if (tempValue == index)
                {
                    int id = 0;
                    // Items go to the right column whatever their RightDisplay flag, and only
                    // craftables with debris that are not yet unlocked are listed.
                    if (craftable.TryGetComponent<Item>(out var item))
                    {
                        id = item.ItemID;
                        if (craftable && craftable.Debris.Length > 0 &&
                            !Mainframe.code.M_GlobalData.IfUnlockItem(id))
                            RightShowList.Add(craftable.transform);
                        continue;
                    }
                    // Building pieces are placed left or right by RightDisplay; craftables that
                    // are neither an item nor a building piece are ignored.
                    if (!craftable.TryGetComponent<BuildingPiece>(out var piece))
                        continue;
                    {
                        id = piece.BuildingID;
                        if (craftable && craftable.Debris.Length > 0 &&
                            !Mainframe.code.M_GlobalData.IfUnlockItem(id))
                        {
                            if (craftable.RightDisplay)
                                RightShowList.Add(craftable.transform);
                            else
                                LeftShowList.Add(craftable.transform);
                        }
                    }
                }
            }
        }
        else
        {
            ResearchPart.SetActive(false);
            CraftPart.SetActive(true);
            foreach (Craftable craftable in RM.code.AllCraftables)
            {
                if (craftable)
                {
                    bool fitsWorkstation = true;
                    if (craftable.neededWorkstationType != M_Workstation.workstationType)
                    {
                        fitsWorkstation = false;
                    }

                    // A station lists recipes needing up to one level below its own: at level 2,
                    // recipes needing research level 0 or 1 fit.
                    if (craftable.NeedResearchTableLevel > M_Workstation.Level - 1)
                    {
                        fitsWorkstation = false;
                    }

                    if (fitsWorkstation && craftable.GetComponent<Craftable>().IsAvailable())
                    {
                        ShowList.Add(craftable.transform);
                    }
                }
            }
        }

		RefreshThis(index);
	}

    public void RefreshThis(int index)
    {

        if (M_Workstation.workstationType == WorkstationType.researchTable)
        {
            foreach (Transform child in ResearchSeedRoot)
            {
                Destroy(child.gameObject);
            }
            // A page above the current level shows upgrade materials instead of recipes.
            if (M_Workstation.Level < index)
            {
                LevelUpBtn.interactable = true;
                DisablePenal.SetActive(true);
                foreach (Transform child in LevelUpMaterialRoot)
                {
                    Destroy(child.gameObject);
                }
                foreach (Transform child in LevelUpMaterialBGRoot)
                {
                    Destroy(child.gameObject);
                }
                passIndex = 0;
                pass = false;
                // Upgrade settings are offset by two: the page for level 3 reads
                // LevelUpSetting[1], the cost of going from level 2 to 3.
                for (int j = 0; j < M_Workstation.LevelUpSetting[index - 2].NeedMaterials.Count; j++)
                {
                    Utility.Instantiate(LevelUpMaterialBGSeed, LevelUpMaterialBGRoot);
                    RequiredItemIcon component = Utility.Instantiate(LevelUpMaterialSeed, LevelUpMaterialRoot).GetComponent<RequiredItemIcon>();
                    tempItem = M_Workstation.LevelUpSetting[index - 2].NeedMaterials[j].item.GetComponent<Item>();
                    // Each material whose InitIcon returns true adds to passIndex, and the upgrade
                    // needs all of them.
                    if (component.InitIcon(tempItem, M_Workstation.LevelUpSetting[index - 2].NeedMaterials[j].amount))
                    {
                        passIndex++;
                    }
                }
                craftingItemRequirements = M_Workstation.LevelUpSetting[index - 2].NeedMaterials;
                if(passIndex == craftingItemRequirements.Count)
                {
                    pass = true;
                }
                if (Global.code.FreeBuild)
                {
                    pass = true;
                }
                // Only the next level can be bought: viewing level 4 while at level 2 keeps the
                // button disabled even with all materials held.
                if (!pass || M_Workstation.Level != index - 1)
                {
                    LevelUpBtn.interactable = false;
                    return;
                }
            }
            else
            {
                DisablePenal.SetActive(false);
                // Rows take the longer column's length and the shorter side is padded with
                // EmptySeed, e.g. 3 left and 1 right build L0 R0, L1 empty, L2 empty.
                if (LeftShowList.Count >= RightShowList.Count)
                {
                    showListCount = LeftShowList.Count;
                }
                else
                {
                    showListCount = RightShowList.Count;
                }
                for (int i = 0; i < showListCount; i++)
                {
                    if (LeftShowList.Count > i)
                    {
                        Utility.Instantiate(Seed, ResearchSeedRoot).GetComponent<WorkstationCraftButton>().InitCraftableBtn(M_Workstation, LeftShowList[i], index, M_Workstation.workstationType == WorkstationType.researchTable);
                    }
                    else
                    {
                        Utility.Instantiate(EmptySeed, ResearchSeedRoot);
                    }
                    if (RightShowList.Count > i)
                    {
                        Utility.Instantiate(Seed, ResearchSeedRoot).GetComponent<WorkstationCraftButton>().InitCraftableBtn(M_Workstation, RightShowList[i], index, M_Workstation.workstationType == WorkstationType.researchTable);
                    }
                    else
                    {
                        Utility.Instantiate(EmptySeed, ResearchSeedRoot);
                    }
                }
            }
        }
        else
        {
            foreach (Transform child in CraftSeedRoot)
            {
                Destroy(child.gameObject);
            }
            // Craft mode uses the flat ShowList with no columns or padding.
            for (int l = 0; l < ShowList.Count; l++)
            {
                Utility.Instantiate(Seed, CraftSeedRoot).GetComponent<WorkstationCraftButton>().InitCraftableBtn(M_Workstation, ShowList[l], index, M_Workstation.workstationType == WorkstationType.researchTable);
            }
        }
	}

    public void Close(bool shotDown)
    {
        // With shotDown false the workstation is told it no longer has a controlling UI; shotDown
        // true skips that.
        if (!shotDown && M_Workstation)
        {
            M_Workstation.ChangeControllingUI(false);
        }
        gameObject.SetActive(false);
        Global.code.uiCombat.HideTooltip();
        Global.code.uiCombat.SimplifyWishlist(false);
    }

    public void OnLevelUp()
    {
        // Relies on pass and craftingItemRequirements as set by the last RefreshThis on an upgrade
        // page.
        if (pass)
        {
            for (int i = 0; i < craftingItemRequirements.Count; i++)
            {
                Global.code.Player.ConsumeItem(craftingItemRequirements[i].item.GetComponent<Item>().ItemID, craftingItemRequirements[i].amount);
            }
            M_Workstation.LevelUp();
        }
    }
    /// <summary>
    /// 输入列表，按对应数量分成组列表
    /// </summary>
    public List<List<T>> GetBlockList<T>(List<T> list, int blockSize=7)
    {
        // Splits list into consecutive chunks of blockSize: 15 items with size 7 give chunks of 7,
        // 7 and 1. A count that is an exact multiple, such as 14, closes the last full chunk and
        // then also adds an empty one. An empty input gives an empty result.
        List<List<T>> clipList = new List<List<T>>();
        List<T> subList = new List<T>();
        for (int j = 0; j < list.Count; j++)
        {
            subList.Add(list[j]);
            if ((j + 1) % blockSize == 0 && j > 0)
            {
                clipList.Add(subList);
                subList = new List<T>();
            }
            if (j == list.Count - 1)
            {
                clipList.Add(subList);
            }
        }
        return clipList;
    }
}
