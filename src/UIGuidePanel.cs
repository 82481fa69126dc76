/*
 * A tabbed guide. Each UIBuildingLabel under labelRoot selects the content child at the same
 * position under contentRoot. RefreshPanel highlights that label and shows only that content;
 * Awake only wires up the labels, so the first view appears only after a RefreshPanel call.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGuidePanel : MonoBehaviour {
  private void Awake() {
    InitiateLabels();
  }

  public void RefreshPanel() {
    RefreshLabel();
    RefreshContent();
  }

  private void InitiateLabels() {
    _labels.Clear();

    var index = 0;
    foreach (Transform labelTransform in labelRoot.transform) {
      // Children without a label component are skipped and get no index, so indices count labels
      // only. For example, children Label, Spacer, Label get indices 0 and 1.
      if (!labelTransform.TryGetComponent<UIBuildingLabel>(out var label)) continue;

      _labels.Add(label);
      label.OnLabelClicked += OnLabelClicked;
      label.index = index;

      ++index;
    }
  }

  private void RefreshLabel() {
    // When the index is out of range, such as when there are no labels, the existing highlights
    // stay as they are.
    if (_currentLabelIndex >= _labels.Count) return;

    foreach (var label in _labels) {
      label.Deselect();
    }

    _labels[_currentLabelIndex].Select();
  }

  private void RefreshContent() {
    foreach (Transform content in contentRoot) {
      content.gameObject.SetActive(false);
    }

    // All content is hidden first, so an index past the last child leaves nothing shown.
    if (_currentLabelIndex >= contentRoot.childCount) return;

    contentRoot.GetChild(_currentLabelIndex).gameObject.SetActive(true);
  }

  private void OnLabelClicked(UIBuildingLabel label) {
    _currentLabelIndex = label.index;
    RefreshPanel();
  }

  // Variables & Proprties
  [SerializeField]
  private Transform labelRoot;

  [SerializeField]
  private Transform contentRoot;

  private readonly List<UIBuildingLabel> _labels = new();
  private int _currentLabelIndex = 0;
}
