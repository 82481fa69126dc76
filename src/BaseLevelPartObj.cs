using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the data bank tree. A first-level row is a category that folds its entries in and
/// out; a second-level row is an entry that shows its details when clicked.
/// </summary>
public class BaseLevelPartObj : MonoBehaviour
{
    [SerializeField] private Text txtName;
    [SerializeField] private Button button;
    [SerializeField] private Image imgBackground;
    [SerializeField] private Transform subObjRoot;
    [SerializeField] private GameObject subObjMark;

    private PartsLevel _level;
    private DataInstance _dataInstance;
    private bool _hasSubObj;

    public void Init(string displayName, BaseLevelPartObj parent, PartsLevel level, DataInstance dataInstance)
    {
        _level = level;
        _dataInstance = dataInstance;
        txtName.text = displayName;

        var dataBank = Global.code.uiIDataBank;
        transform.SetParent(parent ? parent.subObjRoot : dataBank.ParentPartFirstLevel.transform, false);

        var colorIndex = (int)level - 1;
        if (imgBackground && colorIndex >= 0 && colorIndex < dataBank.ColorBtnSelf.Length)
            imgBackground.color = dataBank.ColorBtnSelf[colorIndex];

        // Categories start folded.
        if (subObjRoot)
            subObjRoot.gameObject.SetActive(false);
        if (subObjMark)
            subObjMark.SetActive(_hasSubObj);

        button.onClick.AddListener(OnClick);
    }

    public void MarkHasSubObj()
    {
        _hasSubObj = true;
        if (subObjMark)
            subObjMark.SetActive(true);
    }

    private void OnClick()
    {
        if (_level != PartsLevel.First && _dataInstance)
        {
            Global.code.uiIDataBank.ShowSpecificInstance(_dataInstance);
        }
        else if (_hasSubObj && subObjRoot)
        {
            subObjRoot.gameObject.SetActive(!subObjRoot.gameObject.activeSelf);
        }
    }
}
