using UnityEngine;

/// <summary>
/// The look chosen for a character: name, gender, hair and skin. Saved in Character.json under the
/// type's full name.
/// </summary>
[System.Serializable]
public sealed class CharacterCustomization
{
    [SerializeField] private string characterName = string.Empty;
    [SerializeField] private bool isFemale;
    [SerializeField] private int hairIndex;
    [SerializeField] private Color hairColor = Color.black;
    [SerializeField] private int skinIndex;

    public string CharacterName
    {
        get => characterName;
        set => characterName = value;
    }

    public bool IsFemale
    {
        get => isFemale;
        set => isFemale = value;
    }

    public int HairIndex
    {
        get => hairIndex;
        set => hairIndex = value;
    }

    public Color HairColor
    {
        get => hairColor;
        set => hairColor = value;
    }

    public int SkinIndex
    {
        get => skinIndex;
        set => skinIndex = value;
    }
}
