/*
 * A slot button that shows one food item's icon and stack count, or an empty slot, and drives the
 * global item info on hover. InitFoodBtn stores the campfire, grill, original-food flag and slot
 * index, then refreshes the display. MoveFood reports the ID of the item in the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FoodBtn : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    private Campfire _campfire;
    private Gridiron _gridiron;
    private Food _food;
    private bool _isOriginalFood;

    [SerializeField]
    private RawImage icon;
    [SerializeField]
    private Text tmpCount;

    [System.NonSerialized]
    public int BtnIndex;
    private Item _item = null;
    private int _foodId;

    void Awake()
    {
        transform.Find("select").gameObject.SetActive(false);
    }

    public void InitFoodBtn(Campfire campfire, Gridiron gridiron, Transform food, bool isOriginalFood, int index)
    {
        _campfire = campfire;
        _gridiron = gridiron;
        _isOriginalFood = isOriginalFood;
        BtnIndex = index;
        
        if (food)
        {
            _food = food.GetComponent<Food>();
            _item = food.GetComponent<Item>();
            icon.texture = _item.icon;
            tmpCount.text = _item.Amount.ToString();
            
            // If the cursor already rests on the slot when it is refilled, the info is updated at
            // once, since no new pointer-enter event will arrive.
            if (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition))
            {
                Global.code.uiCombat.ShowInfo(_item);
            }
        }
        else
        {
            _food = null;
            _item = null;
            icon.texture = null;
            tmpCount.text = "";
            // In the same way, an emptied slot under the cursor hides info that still describes
            // the old item.
            if (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition))
            {
                Global.code.uiCombat.HideInfo();
            }
        }
    }

    public int MoveFood()
    {
        // Returns 0 for an empty slot, so callers see 0 as the no-food value. Otherwise the item
        // ID is cached in _foodId and returned.
        if (_food == false)
            return 0;

        _foodId = _item.ItemID;
          return _foodId;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_item)
        {
            Global.code.uiCombat.ShowInfo(_item);
        }
    }

    /// <summary>
    /// Exit always hides the info, even for an empty slot where enter showed nothing.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        Global.code.uiCombat.HideInfo();
    }
}
