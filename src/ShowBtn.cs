/*
 * Displays an item or building piece icon on a button. While the pointer is over it, the combat UI
 * shows that object's info, which is hidden again on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//右面板左上角的两个按钮
public class ShowBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RawImage Icon;

    public Item item;
    public BuildingPiece buildingPiece;

    //初始化
    public void InitBtn(Item _item, BuildingPiece _buildingPiece)
    {
        item = _item;
        buildingPiece = _buildingPiece;
        // The item wins when both are given; with neither, the icon keeps its old texture.
        if (item)
        {
            Icon.texture = item.icon;
        }
        else if (buildingPiece)
        {
            Icon.texture = buildingPiece.icon;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        //Icon上放置物品解释
        if (item)
        {
            Global.code.uiCombat.ShowInfo(item, null, true);
        }
        else if (buildingPiece)
        {
            Global.code.uiCombat.ShowInfo(null, buildingPiece, true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Global.code.uiCombat.HideInfo();
    }
}
