using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The character creation UI menu.
/// The player creates a new character by choosing a name, gender, hair, hair color and skin.
/// </summary>
public sealed class UICharacterCreation : MonoBehaviour
{
	#region Order Sensitive 顺序敏感 (看起来不需要直接传递)

	/// <summary>
	/// These properties read and write straight through to the save manager's current
	/// customization, so every slider change edits the character that will be saved, not a local
	/// copy.
	/// </summary>
	string CharacterName
	{
		get => Mainframe.code.SaveManager.CharacterCustomization.CharacterName;
		set => Mainframe.code.SaveManager.CharacterCustomization.CharacterName = value;
	}
	bool IsFemale
	{
		get => Mainframe.code.SaveManager.CharacterCustomization.IsFemale;
		set => Mainframe.code.SaveManager.CharacterCustomization.IsFemale = value;
	}
	int HairIndex
	{
		get => Mainframe.code.SaveManager.CharacterCustomization.HairIndex;
		set => Mainframe.code.SaveManager.CharacterCustomization.HairIndex = value;
	}
	Color HairColor
	{
		get => Mainframe.code.SaveManager.CharacterCustomization.HairColor;
		set => Mainframe.code.SaveManager.CharacterCustomization.HairColor = value;
	}
	int SkinIndex
	{
		get => Mainframe.code.SaveManager.CharacterCustomization.SkinIndex;
		set => Mainframe.code.SaveManager.CharacterCustomization.SkinIndex = value;
	}

	#region Character Name

	[Header("Character Name")]
	[SerializeField] int characterNameCharacterLimit = 15;

	#endregion

	#region Hair

	[Header("Sliders")]
	[SerializeField] Slider sliderHair;
	[SerializeField] Slider sliderHairColor;
	[SerializeField] Slider sliderSkin;

	#endregion
	#region Text
	[SerializeField] TMP_InputField characterNameField;
	[SerializeField] GameObject warningInvalidCharacterName;

	#endregion

	#region Gender

	[Header("Gender Buttons")]
	[SerializeField] Button btnMale;
	[SerializeField] Button btnFemale;

	#endregion

	[Header("Buttons")]
	[SerializeField] Button btnDone;
	[SerializeField] Button btnCancel;

	#endregion


	/// <summary>
	/// When a new character is created, this field will store the identifier of the character.
	/// Otherwise, it will be null.
	/// So when returning to character selection menu, the last created character will be selected.
	/// </summary>
	public string LastCreatedCharacterIdentifier { get; set; }

	void Awake()
	{
		characterNameField.characterLimit = characterNameCharacterLimit;

		sliderHair.onValueChanged.AddListener(ChangeHair);
		sliderHairColor.onValueChanged.AddListener(ChangeHairColor);
		sliderSkin.onValueChanged.AddListener(ChangeSkin);

		btnMale.onClick.AddListener(OnButtonMale);
		btnFemale.onClick.AddListener(OnButtonFemale);
		btnDone.onClick.AddListener(ButtonConfirmNewCharacter);

		btnCancel.onClick.AddListener(ButtonCancel);
	}

	void OnButtonMale()
	{
		IsFemale = false;

		// Max is count minus one because slider values are used as list indices; with 4 male hairs
		// the slider runs 0 to 3.
		sliderHair.maxValue = RM.code.hairsMale.items.Count - 1;
		sliderHairColor.maxValue = RM.code.hairColors.Length - 1;
		sliderSkin.maxValue = RM.code.skinsMale.items.Count - 1;

		// adjust the slider values if they are higher than the max
		if (sliderHair.value > sliderHair.maxValue)
			sliderHair.value = sliderHair.maxValue;
		if (sliderHairColor.value > sliderHairColor.maxValue)
			sliderHairColor.value = sliderHairColor.maxValue;
		if (sliderSkin.value > sliderSkin.maxValue)
			sliderSkin.value = sliderSkin.maxValue;

		// generate event afterwards so the order doesn't matter
		MenuCharacterModelDisplay.Instance.GenerateCharacter(IsFemale);
		// Re-applied after GenerateCharacter because the new model starts without these choices;
		// clamping above keeps each index inside the new gender's lists.
		ChangeHair(sliderHair.value);
		ChangeHairColor(sliderHairColor.value);
		ChangeSkin(sliderSkin.value);
	}

	void OnButtonFemale()
	{
		IsFemale = true;

		sliderHair.maxValue = RM.code.hairsFemale.items.Count - 1;
		sliderHairColor.maxValue = RM.code.hairColors.Length - 1;
		sliderSkin.maxValue = RM.code.skinsFemale.items.Count - 1;

		// adjust the slider values if they are higher than the max
		if (sliderHair.value > sliderHair.maxValue)
			sliderHair.value = sliderHair.maxValue;
		if (sliderHairColor.value > sliderHairColor.maxValue)
			sliderHairColor.value = sliderHairColor.maxValue;
		if (sliderSkin.value > sliderSkin.maxValue)
			sliderSkin.value = sliderSkin.maxValue;

		// generate event afterwards so the order doesn't matter
		MenuCharacterModelDisplay.Instance.GenerateCharacter(IsFemale);
		ChangeHair(sliderHair.value);
		ChangeHairColor(sliderHairColor.value);
		ChangeSkin(sliderSkin.value);
	}

	/// <summary>
	/// Opens the character creation UI.
	/// </summary>
	public void Open()
	{
		// Clears any character chosen on the selection screen so the new character starts from a
		// fresh customization.
		Mainframe.code.SaveManager.ResetCharacter();

		ResetToDefaultCharacterCustomization();
		// Invoking the click event already runs OnButtonFemale through the listener added in
		// Awake, so the explicit call below runs it a second time.
		btnFemale.onClick?.Invoke();
		OnButtonFemale();

		gameObject.SetActive(true);
	}

	private void ResetToDefaultCharacterCustomization()
	{
		characterNameField.text = string.Empty;

		// Setting a slider to 0 fires onValueChanged only if the value actually changes, so the
		// preview is refreshed by the gender calls that follow.
		sliderHair.value = 0;
		sliderHairColor.value = 0;
		sliderSkin.value = 0;
	}


	/// <summary>
	/// Closes the character creation UI.
	/// </summary>
	public void Close()
	{
		gameObject.SetActive(false);
	}

	void ButtonConfirmNewCharacter()
	{
		// A new GUID gives each character a distinct identifier, so two characters with the same
		// name do not collide.
		string identifier = System.Guid.NewGuid().ToString();
		// Kept so the selection screen can preselect this character once it lists the saved
		// folders.
		LastCreatedCharacterIdentifier = identifier;
		string characterName = characterNameField.text.Trim();

		Mainframe.code.SaveManager.SaveNewCharacter(identifier, characterName);

		// --- Let's go back to Character Selection Menu ---
		Mainframe.code.uiCharacterSelection.Open();
		Close();
	}

	void ButtonCancel()
	{
		// --- Go back to Character Selection Menu ---
		Mainframe.code.uiCharacterSelection.Open();
		Close();
	}

	void ChangeSkin(float value)
	{
		//--- Change Player's Skin ---
		SkinIndex = (int)value;
		MenuCharacterModelDisplay.Instance.generatedCharacter.GetComponent<PlayerDummy>().RefreshCharacterModel();
	}

	void ChangeHair(float value)
	{
		//--- Change Player's Hair ---
		HairIndex = (int)value;
		MenuCharacterModelDisplay.Instance.generatedCharacter.GetComponent<PlayerDummy>().RefreshCharacterModel();
	}

	void ChangeHairColor(float value)
	{
		//--- Change Player's Hair Color ---
		HairColor = RM.code.hairColors[(int)value];
		MenuCharacterModelDisplay.Instance.generatedCharacter.GetComponent<PlayerDummy>().RefreshCharacterModel();
	}

	/// <summary>
	/// Checked every frame so the warning and the Done button follow each keystroke; Done stays
	/// disabled until the save manager accepts the name.
	/// </summary>
	void Update()
	{
		//--- Checking for character name text validity ---
		bool isNameValid = Mainframe.code.SaveManager.IsFileNameValid(characterNameField.text);
		warningInvalidCharacterName.SetActive(!isNameValid);
		btnDone.interactable = isNameValid;
	}
}
