using UnityEngine;

/// <summary>
/// Demo target for DemoDamage: health that damage lowers, never below zero.
/// </summary>
public class SimplePlayer : MonoBehaviour
{
    public int Health = 100;

    public void Damage(int amount)
    {
        Health = Mathf.Max(0, Health - amount);
        Debug.Log("SimplePlayer health: " + Health);
    }
}
