/*
 * Fades a CanvasGroup in at three alpha units per second after StartEffect, holds it, then from
 * two seconds after the call fades it out at one unit per second and destroys the GameObject.
 */
using UnityEngine;

public class RollHintEffect : MonoBehaviour
{
    public bool NeedFadeIn;
    CanvasGroup self;
    float oriAlha;
    bool startQuit;

    private void Awake()
    {
        self = GetComponent<CanvasGroup>();
    }

    public void StartEffect()
    {
        Invoke("StartQuit", 2);
        oriAlha = 0;
        NeedFadeIn = true;
    }


    void StartQuit() 
    {
        startQuit = true;
    }

    private void Update()
    {
        if (startQuit)
        {
            oriAlha -= Time.deltaTime;
            self.alpha = oriAlha;
            // Fade-out starts from the current alpha, normally 1, so it lasts about one second.
            if (oriAlha <= 0)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            if (NeedFadeIn)
            {
                oriAlha += Time.deltaTime * 3;
                self.alpha = oriAlha;
                if (oriAlha >= 1)
                {
                    oriAlha = 1;
                }
            }
        }
    }

}
