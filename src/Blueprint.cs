/// <summary>
/// Holds the items and building pieces tied to this blueprint, both empty by default.
/// </summary>
public sealed class Blueprint : UnityEngine.MonoBehaviour
{
    public Item[] UnlockItems = System.Array.Empty<Item>();
    public BuildingPiece[] UnlockBuildings = System.Array.Empty<BuildingPiece>();
}
