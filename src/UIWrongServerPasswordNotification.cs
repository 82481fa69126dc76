/*
 * A notice with a single back button that destroys the notice's whole game object.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class UIWrongServerPasswordNotification : MonoBehaviour {
  // Class Methods
  private void Awake() {
    btnBack.onClick.AddListener(ButtonBack);
  }

  private void ButtonBack() {
    Destroy(gameObject);
  }

  // Variables & Properties
  [SerializeField]
  private Button btnBack;
}
