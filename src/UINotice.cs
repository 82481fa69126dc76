/*
 * Shows the notice object by activating it.
 */
using UnityEngine;

public class UINotice : MonoBehaviour
{
    public void ShowNotice()
    {
        gameObject.SetActive(true);
    }
}
