/*
 * Holds the food model placed on a table beside a campfire and keeps the table's interaction
 * prompt up to date. Interacting takes the work-in-progress item from the campfire.
 */
using UnityEngine;

public class FoodTable : MonoBehaviour
{
    public Campfire campfire;
    public Transform Curfood = null;

    [SerializeField]
    private Interaction interaction;

    void Start()
    {
    }

    public void CreateFood(Transform food)
    {
        Curfood = food;
        // The food is reparented, and its local position and rotation are zeroed so it sits at the
        // table's origin.
        food.SetParent(transform);
        food.localPosition = Vector3.zero;
        food.localEulerAngles = Vector3.zero;
    }

    public void DestroyFood()
    {
        // Every child is destroyed, not only Curfood, and the prompt is refreshed once the table
        // is empty.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        Curfood = null;
        interaction.RefreshDisplay();
    }

    public void RefreshInteractionDisplay()
    {
        interaction.RefreshDisplay();
    }

    public void Interact()
    {
        campfire.TakeWIPItem();
    }
}
