using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Let the player select a save file to load.
/// Contains `Back` and `Confirm` button.
/// </summary>
public sealed class UISaveFileSelection : MonoBehaviour
{
    /// <summary>
    /// Fields only: the auto and manual save toggles belong to one toggle group, so at most one
    /// save slot is chosen at a time.
    /// </summary>
    [SerializeField]
    LocalizedString localizedStringAutoSave;
    [SerializeField]
    ToggleGroup toggleGroup;

    [SerializeField]
    TextMeshProUGUI tmpManualSave;
    [SerializeField]
    private Toggle toggleManualSave;

    [SerializeField]
    TextMeshProUGUI tmpAutoSave;
    [SerializeField]
    private Toggle toggleAutoSave;

    [SerializeField] Button btnBack;
    [SerializeField] Button btnConfirm;
}
