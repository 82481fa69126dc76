/*
 * Shows the cooked food model and a heat effect for an oven. Starting shows only the FoodRoot
 * child whose Item id matches foodId, so every child needs an Item; stopping hides only the
 * effect.
 */
using UnityEngine;

public class ElectricOvenDisPlay : MonoBehaviour
{
    public Transform FoodRoot;
    public GameObject Effect;


    public void Display(bool isStart, int foodId)
    {
        if (isStart)
        {
            foreach (Transform t in FoodRoot)
            {
                t.gameObject.SetActive(t.GetComponent<Item>().ItemID == foodId);
            }

            Effect.SetActive(true);
        }
        else
        {
            Effect.SetActive(false);
        }
    }


    //食物出问题，隐藏食物
    public void HideFoods()
    {
        foreach (Transform t in FoodRoot)
        {
            t.gameObject.SetActive(false);
        }
    }
}
