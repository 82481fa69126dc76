/*
 * Hint that stays visible for five seconds, then fades the alpha of whichever Text and Image it
 * has and destroys its object two seconds after fading starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RollHintText : MonoBehaviour
{
    Text txt;
    Image image;
    bool die = false;
    // Start is called before the first frame update
    void Start()
    {
        txt = GetComponent<Text>();
        image = GetComponent<Image>();
        // Die is scheduled by its name as a string, so renaming the method stops both the fade and
        // the destruction.
        Invoke("Die", 5f);
    }

    private void Die()
    {
        die = true;
        StartCoroutine(Destroy());
    }

    private IEnumerator Destroy()
    {
        yield return new WaitForSeconds(2f);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // The fade is per frame, not per second: at 60 frames per second alpha falls by 1.2 over
        // the two-second wait.
        if (die)
        {
            if (txt)
            {
                Color c = txt.color;
                c.a -= 0.01f;
                txt.color = c;
            }

            if (image)
            {
                Color c = image.color;
                c.a -= 0.01f;
                image.color = c;
            }
        }
    }
}
