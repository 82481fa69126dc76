/*
 * Shows the blueprint screen: Open merges the building and decoration blueprint lists, closes
 * other UI, opens main panel page 3 and refreshes. RefreshThis makes one button per blueprint the
 * first time and reuses them by name afterwards, collecting the blueprints whose button reports
 * them available. ShowSpecificOne fills the detail panel with a blueprint's name and one preview
 * per unlocked item and building, or shows the empty panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBlueprints : MonoBehaviour
{
    public GameObject ShowDetailPenal;
    public GameObject NullPenal;
    public BlueprintBtn BlueprintBtnPre;
    public Transform BlueprintBtnRoot;
    public Text NameTxt;
    public ShowBtn UnlockItemSeed;
    public Transform UnlockItemsRoot;

    public List<Blueprint> Available = new List<Blueprint>();
    public List<Transform> tempBlueprintList = new List<Transform>();

    private bool isDrivingBoat = false;
    void Start()
    {
    }
    public void Open()
    {
        // Cleared first because Open rebuilds the list each time; otherwise every opening would
        // add the same blueprints again.
        tempBlueprintList.Clear();
        tempBlueprintList.AddRange(RM.code.allBlueprints.items);
        tempBlueprintList.AddRange(RM.code.allDecorationBlueprints.items);
        
        Global.code.CloseAllUI();
        Global.code.uiMain.Open(3);
        
        RefreshThis();
        gameObject.SetActive(true);
    }
    public void Close()
    {
        if(Global.code.uiCombat.NewBlueprintPanel.activeSelf)
        {
            Global.code.uiCombat.HideNewBlueprintHint();
        }
        Global.code.uiMain.Close();

        gameObject.SetActive(false);
    }

    public void RefreshThis()
    {
        Available.Clear();

        ShowSpecificOne(null);

        //创建或刷新实际的蓝图物体
        if(BlueprintBtnRoot.childCount==0)
        {
            // Buttons are created only while the root has no children and take their blueprint's
            // transform name, which later refreshes use to find them again.
            for (int i = 0; i < tempBlueprintList.Count; i++)
            {
                if (tempBlueprintList[i].TryGetComponent(out Blueprint m_Blueprint))
                {
                    var BPBtn = Utility.Instantiate(BlueprintBtnPre.transform, BlueprintBtnRoot).GetComponent<BlueprintBtn>();
                    if(BPBtn.InitBtn(m_Blueprint))
                    {
                        Available.Add(m_Blueprint);
                    }
                    BPBtn.name = tempBlueprintList[i].name;
                }
            }
        }
        else
        {
            for (int i = 0; i < tempBlueprintList.Count; i++)
            {
                if (tempBlueprintList[i].TryGetComponent(out Blueprint m_Blueprint))
                {
                    var BPBtn = BlueprintBtnRoot.Find(tempBlueprintList[i].name).GetComponent<BlueprintBtn>();
                    if(BPBtn.InitBtn(m_Blueprint))
                    {
                        Available.Add(m_Blueprint);
                    }
                }
            }
        }

        // The first available blueprint is shown by default; with none, the empty panel set at the
        // start stays.
        if(Available.Count >0)
        {
            ShowSpecificOne(Available[0]);
        }
    }

    public void ShowSpecificOne(Blueprint blueprint)
    {
        //删除所有预览物品
        foreach (Transform item in UnlockItemsRoot)
        {
            // Old previews are removed before new ones are added, so switching blueprints does not
            // stack them.
            Destroy(item.gameObject);
        }

        //如果传入蓝图就显示，否则显示空页面
        if(blueprint)
        {
            ShowDetailPenal.SetActive(true);
            NullPenal.SetActive(false);

            NameTxt.text = blueprint.GetComponent<Item>().DisplayName;
            //刷新预览物品
            foreach (Item item in blueprint.UnlockItems)
            {
                var m_showBtn = Utility.Instantiate(UnlockItemSeed.transform, UnlockItemsRoot).GetComponent<ShowBtn>();
                m_showBtn.InitBtn(item, null);
            }
            foreach (BuildingPiece item in blueprint.UnlockBuildings)
            {
                var m_showBtn = Utility.Instantiate(UnlockItemSeed.transform, UnlockItemsRoot).GetComponent<ShowBtn>();
                m_showBtn.InitBtn(null, item);
            }

        }
        else
        {
            ShowDetailPenal.SetActive(false);
            NullPenal.SetActive(true);
        }

    }
}
