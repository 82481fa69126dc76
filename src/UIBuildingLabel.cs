/*
 * A clickable tab label. Clicking raises OnLabelClicked with the label itself, and the owning
 * container then chooses which label to Select or Deselect; those calls only toggle the selection
 * indicator.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBuildingLabel : MonoBehaviour {
  // Class Methods
  protected void Awake() {
    btnLabel.onClick.AddListener(ButtonAction);
  }

  protected virtual void ButtonAction() {
    OnLabelClicked?.Invoke(this);
  }

  public virtual void Select() {
    selectionIndicator.SetActive(true);
  }

  public virtual void Deselect() {
    selectionIndicator.SetActive(false);
  }

  // Class Events
  public event Action<UIBuildingLabel> OnLabelClicked;

  // Variables & Properties
  [SerializeField]
  protected Button btnLabel;

  [SerializeField]
  protected GameObject selectionIndicator;

  [SerializeField]
  protected TextMeshProUGUI tmpLabelName;

  /// <summary>
  /// Position of this label among the panel's labels, set by the owning panel and read back when
  /// the label is clicked.
  /// </summary>
  [HideInInspector]
  public int index;
}
