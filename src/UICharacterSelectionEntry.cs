/*
 * One clickable name in the character selection list. Init stores the character's identifier and
 * name and shows the name. A click makes the save manager select that character, regenerates the
 * menu model and re-enables the selection menu's buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public sealed class UICharacterSelectionEntry : MonoBehaviour
{
	string _characterName;
	string _characterIdentifier;

	public string CharacterName => _characterName;
	public string CharacterIdentifier => _characterIdentifier;

	[SerializeField] TextMeshProUGUI tmpCharacterName;
	[SerializeField] UnityEngine.UI.Button btnCharacterEntry;


	void Awake()
	{
		// Falls back to components on the same object when the Inspector fields are left empty.
		if (!tmpCharacterName)
			tmpCharacterName = GetComponent<TextMeshProUGUI>();

		if (!btnCharacterEntry)
			btnCharacterEntry = GetComponent<Button>();

		btnCharacterEntry.onClick.AddListener(OnEntryClick);
	}

	public void Init(string characterIdentifier, string characterName)
	{
		_characterIdentifier = characterIdentifier;
		_characterName = characterName;
		tmpCharacterName.text = characterName;
	}

	private void OnEntryClick()
	{
		Mainframe.code.SaveManager.TrySelectCharacter(_characterIdentifier, _characterName);
		// Unlike RefreshCharacterModel, this call passes no gender argument.
		MenuCharacterModelDisplay.Instance.GenerateCharacter();
		Mainframe.code.uiCharacterSelection.RefreshButtons();
	}

	/// <summary>
	/// This check runs every frame, so the button is disabled whenever this entry is selected,
	/// however the selection was made.
	/// </summary>
	void Update()
	{
		// In order to make the selected character entry not interactable
		btnCharacterEntry.interactable = Mainframe.code.SaveManager.CurrentCharacterIdentifier != _characterIdentifier;
	}
}
