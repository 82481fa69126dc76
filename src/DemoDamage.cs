/*
 * Test helper that shows an on-screen hint and calls Player.Damage with DamageAmount each time
 * Space is pressed.
 */
using UnityEngine;

public class DemoDamage : MonoBehaviour
{
    public int DamageAmount = 10;

    public SimplePlayer Player;

    void OnGUI()
    {
        GUI.Label(new Rect(50, 80, 300, 20), "Press Space to take " + DamageAmount.ToString() + " HP damage");
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Player.Damage(DamageAmount);
        }
    }
}
