/*
 * Editor-created asset holding a character's default look: name, female flag, hair index and
 * colour, and skin index. Values are set through private serialized fields and exposed read-only,
 * so callers cannot alter the asset through them.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = nameof(CharacterDefaultCustomization),
    menuName = "ScriptableObject/PlayerDefault/" + nameof(CharacterDefaultCustomization)
)]
public sealed class CharacterDefaultCustomization : ScriptableObject
{
    // Start of PlayerCharacterCustomization
    [SerializeField, Header("PlayerCharacterCustomization")]
    private string characterName;
    public string CharacterName => characterName;
    [SerializeField] private bool isFemale;
    public bool IsFemale => isFemale;
    [SerializeField] private int hairIndex;
    public int HairIndex => hairIndex;
    [SerializeField] private Color hairColor;
    public Color HairColor => hairColor;
    [SerializeField] private int skinIndex;
    public int SkinIndex => skinIndex;
    // End of PlayerCharacterCustomization
}
