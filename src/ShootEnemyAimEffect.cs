/*
 * Fades every listed Image from the alpha given to StartTask down to zero at FadeSpeed per second;
 * for example, amount 1 with FadeSpeed 2 takes half a second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShootEnemyAimEffect : MonoBehaviour
{
    public float AlphtAmount;
    public float FadeSpeed;
    bool working;
    public List<Image> images = new List<Image>();

    private void Update()
    {
        if (working)
        {
            AlphtAmount -= FadeSpeed * Time.deltaTime;
            for (int i = 0; i < images.Count; i++)
            {
                images[i].color = new Color(images[i].color.r, images[i].color.g, images[i].color.b, AlphtAmount);
            }

            if (AlphtAmount <= 0)
            {
                working = false;
                for (int i = 0; i < images.Count; i++)
                {
                    // Snaps alpha to exactly 0, since the last step can overshoot below zero.
                    images[i].color = new Color(images[i].color.r, images[i].color.g, images[i].color.b, 0);
                }
            }
        }
    }
    public void StartTask(float amount)
    {
        AlphtAmount = amount;
        working = true;
    }
     
}
