/*
 * Shows a blender at work: Display turns on only the food child whose item ID matches, toggles the
 * effect and sets the flag that makes Update spin the rotator, while HideFoods resets the contents
 * afterwards.
 */
using UnityEngine;

public class BlenderDisplay : MonoBehaviour
{
    public Transform FoodRoot;
    public GameObject Effect;
    public Transform Rotator;
    public GameObject Mixed;

    bool run;
    public void Display(bool isStart,int foodId)
    {
        if (isStart)
        {
            foreach (Transform food in FoodRoot)
            {
                food.gameObject.SetActive(food.GetComponent<Item>().ItemID == foodId);
            }
            Effect.SetActive(true);
            Mixed.SetActive(true);
        }
        else
        {
            Effect.SetActive(false);
        }

        run = isStart;
    }

    public void HideFoods()
    {
        foreach (Transform food in FoodRoot)
        {
            food.gameObject.SetActive(false);
        }

        Mixed.SetActive(false);
    }

    void Update()
    {
        if (run)
        {
            // This is 20 turns per second (7200 degrees times frame time), so about 120 degrees
            // each frame at 60 fps.
            Rotator.transform.Rotate(0, 360 * Time.deltaTime * 20, 0);
        }
    }
}
