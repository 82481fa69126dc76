/// <summary>
/// Implicit values 0-10 by position. B_Boat is 9, and inserting a member above renumbers it.
/// </summary>
public enum BuildType
{
	S_Structures,
	S_FloorAndRoof,
	O_Food,
	O_Lights,
	O_Workstation,
	O_Furniture,
	O_Defence,
	O_Decoration,
	O_ShipUtilities,
	B_Boat,
	O_Table
}
