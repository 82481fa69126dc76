/*
 * Shows and hides the loading screen, keeping Mainframe's UILoadingScreenIsOpen flag in step with
 * its visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadingScreen : MonoBehaviour
{
    public Text txthint;
    public void Open()
    {
        Mainframe.code.UILoadingScreenIsOpen = true;
        gameObject.SetActive(true);
    }
    public void Close()
    {
        Mainframe.code.UILoadingScreenIsOpen = false;
        gameObject.SetActive(false);
    }
}
