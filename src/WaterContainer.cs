/*
 * Item add-on that mirrors its amount into the Item's Condition, so the Condition clamp and change
 * event apply, and registers an empty drag handler.
 */
using UnityEngine;

public class WaterContainer : MonoBehaviour
{
    Item _item;
    // Use this for initialization
    void Awake()
    {
        _item = GetComponent<Item>();
        _item.onDragItem.AddListener(OnDragItem);
    }
    void OnDragItem()
    {
    }

    private int _amount;
    public int amount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value;
            _item.Condition = value;
        }
    }
}
