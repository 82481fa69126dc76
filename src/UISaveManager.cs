/*
 * Shows or hides the autosave indicator, which starts hidden when this component wakes.
 */
using UnityEngine;

public sealed class UISaveManager : MonoBehaviour
{
    [SerializeField] private GameObject autoSaveIndicator;

    private void Awake()
    {
        autoSaveIndicator.SetActive(false);
    }

    public void ToggleAutoSaveIndicator(bool isOn)
    {
        autoSaveIndicator.SetActive(isOn);
    }
}
