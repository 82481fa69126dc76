/*
 * Holds the nutrition, poison, bleed and buff values of a food item and what it turns into after
 * eating; no logic runs here.
 */
using UnityEngine;

public class Food : MonoBehaviour
{
    public bool isRawFood;
    public int poisonAmount;
    public int foodAmount;
    public float waterAmount;
    public int energyAmount;
    public int staminaAmount;
    public int healthAmount;
    public float bleedAmount;
    public bool plantable;
    public int itemReceiveChance = 50;
    public Food FinishFood;
    public Transform itemReceivedAfterEat;
    public Buff Buff;
}
