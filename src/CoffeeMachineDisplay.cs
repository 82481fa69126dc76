/*
 * Toggles a coffee model and its effect; stopping hides only the effect, so the coffee stays
 * visible until HideFoods is called.
 */
using UnityEngine;

public class CoffeeMachineDisplay : MonoBehaviour
{
    public GameObject Coffee;
    public GameObject Effect;

    public void Display(bool isStart)
    {
        if (isStart)
        {
            Coffee.SetActive(true);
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
        Coffee.SetActive(false);
    }
}
