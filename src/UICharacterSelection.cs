/*
 * Character selection menu. It rebuilds one entry per valid character save folder, picks a
 * character when none is selected, and then shows that character's model and enables the play
 * buttons. Selection state lives in the save manager, which the entries, this menu and the
 * creation menu all read and write. Refresh must run in list, model and buttons order, so that the
 * later steps see the selection the list step made. Each button hands control to another menu and
 * then hides this one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

public sealed class UICharacterSelection : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Rebuilt from scratch on every RefreshCharacterList, in the order the save manager returns
	/// the folders.
	/// </summary>
	private readonly List<UICharacterSelectionEntry> _characterEntries = new List<UICharacterSelectionEntry>();

	public Transform nameIconGroup;

	public UICharacterSelectionEntry pfCharacterEntry;

	[SerializeField] Button btnNewCharacter;
	[SerializeField] Button btnSinglePlayer;
	[SerializeField] Button btnHostGame;
	[SerializeField] Button btnJoinGame;
	[SerializeField] Button btnDeleteCharacter;
	[SerializeField] Button btnBack;

	#endregion Fields

	#region Methods

	void Awake()
	{
		btnNewCharacter.onClick.AddListener(ButtonNewCharacter);
		btnSinglePlayer.onClick.AddListener(ButtonSinglePlayer);
		btnHostGame.onClick.AddListener(ButtonHostGame);
		btnJoinGame.onClick.AddListener(ButtonJoinGame);
		btnDeleteCharacter.onClick.AddListener(ButtonDeleteCharacter);

		btnBack.onClick.AddListener(ButtonBack);
	}

	/// <summary>
	/// Activates before Refresh, so the entries created under nameIconGroup belong to an active
	/// hierarchy.
	/// </summary>
	public void Open()
	{
		// Runs before Refresh, so the list refresh works from the save manager's reset state.
		Mainframe.code.SaveManager.ResetCharacter();

		gameObject.SetActive(true);
		Refresh();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	void Refresh()
	{
		RefreshCharacterList();

		RefreshCharacterModel();

		RefreshButtons();
	}

	public void RefreshCharacterModel()
	{
		MenuCharacterModelDisplay.Instance.GenerateCharacter(Mainframe.code.SaveManager.CharacterCustomization.IsFemale);
		// The model is always generated, but it is hidden when no character is selected, for
		// example when no save folders exist.
		MenuCharacterModelDisplay.Instance.generatedCharacter.gameObject.SetActive(Mainframe.code.SaveManager.IsAnyCharacterSelected);

		BrideBexLogger.Log(this, $"RefreshCharacterModel: {Mainframe.code.SaveManager.IsAnyCharacterSelected}");
	}

	public void RefreshButtons()
	{
		bool isCharacterSelected = Mainframe.code.SaveManager.IsAnyCharacterSelected;

		btnSinglePlayer.interactable = isCharacterSelected;
		btnHostGame.interactable = isCharacterSelected;
		btnJoinGame.interactable = isCharacterSelected;
		btnDeleteCharacter.interactable = isCharacterSelected;

		// Resets the mouse rotation so each newly shown model starts from its default facing.
		MenuCharacterModelDisplay.Instance.characterLocator.GetComponent<SimpleMouseRotator>().Reset();
	}

	void RefreshCharacterList()
	{
		// Old entry objects are destroyed and the list is cleared together, so the list never
		// holds destroyed entries from a previous refresh.
		nameIconGroup.DestroyAllChildren();
		_characterEntries.Clear();

		SaveManager sm = Mainframe.code.SaveManager;
		string characterSaveFolderName = sm.characterSaveFolderName;
		var characterSaveFileFullName = sm.CharacterSaveFileFullName;
		// Both early returns also skip the auto-selection below, leaving the model hidden and the
		// buttons disabled.
		if (!sm.DirectoryExists(characterSaveFolderName + "/"))
		{
			BrideBexLogger.LogError(this, "Directory not found: " + characterSaveFolderName + "/");
			return;
		}

		string[] saveFolderNames = sm.GetDirectories(characterSaveFolderName + "/");
		if (saveFolderNames.Length == 0)
		{
			BrideBexLogger.LogWarning(this, "No character found.");
			return;
		}
		foreach (var folderName in saveFolderNames)
		{
			// Valid directory must contain the character save file
			if (sm.FileExists(characterSaveFolderName + "/" + folderName + "/" + characterSaveFileFullName))
			{
				// Folders with a save file whose name cannot be parsed are logged and skipped
				// without creating an entry.
				if (!Mainframe.code.SaveManager.TryGetCharacterIdentifierAndCharacterNameFromFolderName(folderName, out string characterIdentifier, out string characterName))
				{
					BrideBexLogger.LogError(this, "Cannot get character identifier and character name from folder name: " + folderName);
					continue;
				}

				UICharacterSelectionEntry characterEntry = Instantiate(pfCharacterEntry, nameIconGroup);
				_characterEntries.Add(characterEntry);
				characterEntry.name = folderName;
				characterEntry.Init(characterIdentifier, characterName);

			}
		}

		// if no character is selected, and last created character is not null, select the last created character
		string lastCreatedCharacterIdentifier = Mainframe.code.uiCharacterCreation.LastCreatedCharacterIdentifier;
		// Set by the creation menu's Done button. Null or empty means no new character is pending.
		bool isValidLastCreatedCharacterIdentifier = !string.IsNullOrEmpty(lastCreatedCharacterIdentifier);
		if (!sm.IsAnyCharacterSelected)
		{
			foreach (var characterEntry in _characterEntries)
			{
				if (!characterEntry)
					continue;

				// if last created character is not null, select the last created character
				if (isValidLastCreatedCharacterIdentifier)
				{
					// If the pending identifier matches no entry, every entry is skipped and
					// nothing is selected. The identifier also stays set for the next refresh.
					if (lastCreatedCharacterIdentifier != characterEntry.CharacterIdentifier)
						continue;

					sm.TrySelectCharacter(characterEntry.CharacterIdentifier, characterEntry.CharacterName);
					Mainframe.code.uiCharacterCreation.LastCreatedCharacterIdentifier = null;
					break;
				}

				// otherwise select the first character
				if (sm.TrySelectCharacter(characterEntry.CharacterIdentifier, characterEntry.CharacterName))
					break;
			}
		}
	}

	void ButtonDeleteCharacter()
	{
		// Refresh then rebuilds the list without the deleted folder and auto-selects a remaining
		// entry if the save manager reports no selection.
		Mainframe.code.SaveManager.TryDeleteCurrentCharacter();
		MenuCharacterModelDisplay.Instance.DestroyCharacterRendering();

		Refresh();
	}

	void ButtonSinglePlayer()
	{
		// Guards against a click arriving before UpdateBtnStart has disabled the button.
		if (!Mainframe.code.SaveManager.IsAnyCharacterSelected)
			return;

		Mainframe.code.uiWorldSelection.ToggleSinglePlayer(true);
		Mainframe.code.uiWorldSelection.Open();
		Close();
	}

	void ButtonHostGame()
	{
		if (!Mainframe.code.SaveManager.IsAnyCharacterSelected)
			return;

		Mainframe.code.uiWorldSelection.ToggleSinglePlayer(false);
		Mainframe.code.uiWorldSelection.Open();
		Close();
	}

	void ButtonJoinGame()
	{
		if (!Mainframe.code.SaveManager.IsAnyCharacterSelected)
			return;

		Mainframe.code.UIJoinServer.Open();
		Close();
	}

	void ButtonBack()
	{
		// --- Reset Chracter Selection ---
		Mainframe.code.SaveManager.ResetCharacter();

		// --- Enable Main Menu ---
		Mainframe.code.UIMenu.Open();
		Close();
	}

	void ButtonNewCharacter()
	{
		// --- Let's create a character ---
		Mainframe.code.uiCharacterCreation.Open();
		Close();
	}

	void Update()
	{
		UpdateBtnStart();
	}

	/// <summary>
	/// Runs every frame and repeats RefreshButtons' checks for the three play buttons only. The
	/// delete button changes state only through RefreshButtons.
	/// </summary>
	void UpdateBtnStart()
	{
		bool isCharacterSelected = Mainframe.code.SaveManager.IsAnyCharacterSelected;
		btnSinglePlayer.interactable = isCharacterSelected;
		btnHostGame.interactable = isCharacterSelected;
		btnJoinGame.interactable = isCharacterSelected;
	}

	#endregion
}
