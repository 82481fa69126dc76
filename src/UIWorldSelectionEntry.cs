/*
 * One clickable row in the world list. It stores the index, name, identifier and save times given
 * to Init, shows the name, and on click makes itself the screen's CurrentWorldEntry. Each frame it
 * disables its own button while its identifier matches the save manager's current world.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIWorldSelectionEntry : MonoBehaviour
{
    // references
    public int Index => _index;

    public string WorldName => _worldName;

    public string WorldIdentifier => _worldIdentifier;

    public DateTime SaveFileDate => _saveFileDate;

    public DateTime? AutoSaveFileDate => _autoSaveFileDate;

    // private
    private int _index;
    private string _worldName;
    private string _worldIdentifier;

    private DateTime _saveFileDate;
    private DateTime? _autoSaveFileDate;

    [SerializeField]
    private TextMeshProUGUI tmpWorldName;

    [SerializeField]
    private Button btnEntry;

    private void Awake()
    {
        //init references
        if (!tmpWorldName)
        {
            tmpWorldName = GetComponent<TextMeshProUGUI>();
        }
        if (!btnEntry)
        {
            btnEntry = GetComponent<Button>();
        }
        //event
        btnEntry.onClick.AddListener(Select);
    }

    public void Init(int index, string worldIdentifier, string worldName, DateTime saveFileDate, DateTime? autoSaveFileDate)
    {
        _index = index;
        _worldIdentifier = worldIdentifier;
        _worldName = worldName;
        _saveFileDate = saveFileDate;
        _autoSaveFileDate = autoSaveFileDate;
        tmpWorldName.text = worldName;
    }

    public void Select()
    {
        this.Log($"Select: {_worldName} ({_worldIdentifier})");
        Mainframe.code.uiWorldSelection.CurrentWorldEntry = this;
    }

    private void Update()
    {
        // The selected world's row cannot be clicked again.
        btnEntry.interactable = Mainframe.code.SaveManager.CurrentWorldIdentifier != _worldIdentifier;
    }
}
