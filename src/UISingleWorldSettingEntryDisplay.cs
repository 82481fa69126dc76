/*
 * A read-only setting row; Init replaces its value text with the given string.
 */
using TMPro;
using UnityEngine;

public sealed class UISingleWorldSettingEntryDisplay : MonoBehaviour {
  // Class Metods
  public void Init(string text) {
    tmpValue.text = text;
  }

  // Variables & Properties
  [SerializeField]
  private TextMeshProUGUI tmpValue;
}
