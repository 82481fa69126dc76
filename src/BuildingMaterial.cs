/// <summary>
/// Three building materials with implicit values 0 to 2.
/// </summary>
public enum BuildingMaterial
{
	Metal,
	Wood,
	Glass
}
