/*
 * A confirmation dialog. The cancel and confirm buttons both destroy it and also run any callbacks
 * that Init attaches, and Escape acts as cancel while the dialog exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class UIConfirmation : MonoBehaviour {
  // Class Methods
  private void Awake() {
    btnCancel.onClick.AddListener(() => Destroy(gameObject));
    btnConfirm.onClick.AddListener(() => Destroy(gameObject));
  }

  public void Init(string title, UnityAction onConfirm, string message = null, UnityAction onCancel = null) {
    tmpTitle.text = title;
    tmpMessage.text = message;

    // Destroy takes effect at the end of the frame, so these callbacks still run after the destroy
    // listeners added in Awake.
    if (onCancel != null) btnCancel.onClick.AddListener(onCancel);
    if (onConfirm != null) btnConfirm.onClick.AddListener(onConfirm);

    InputManager.Instance.OnEscapePressed += OnEscapePressed;

    // Resizes the layout now for the new title and message, rather than on a later frame.
    LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
  }

  private void OnEscapePressed() {
    // Invoking the cancel event runs the destroy listener from Awake and any onCancel callback,
    // just as a click would.
    btnCancel.onClick.Invoke();

    InputManager.Instance.OnEscapePressed -= OnEscapePressed;
    Destroy(gameObject);
  }

  private void OnDestroy() {
    if (InputManager.Instance)
      InputManager.Instance.OnEscapePressed -= OnEscapePressed;
  }

  // Variables & Properties
  [SerializeField]
  private VerticalLayoutGroup layoutGroup;

  [SerializeField]
  private TextMeshProUGUI tmpTitle;

  [SerializeField]
  private TextMeshProUGUI tmpMessage;

  [SerializeField]
  private Button btnCancel;

  [SerializeField]
  private Button btnConfirm;
}
