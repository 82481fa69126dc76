/// <summary>
/// Five crafting categories with implicit values 0 to 4.
/// </summary>
public enum CraftingCategory
{
	materials,
	tools,
	weapons,
	clothes,
	meds
}
