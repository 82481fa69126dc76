/*
 * Shows or hides the paper panel by toggling its GameObject.
 */
using UnityEngine;

public class UIPaper : MonoBehaviour
{
    public void Open()
    {
        if (!this.gameObject.activeSelf) this.gameObject.SetActive(true);
    }
    public void Close()
    {
        this.gameObject.SetActive(false);
    }
}
