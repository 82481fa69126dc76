/// <summary>
/// Fourteen workstation kinds valued 0 to 13, with none as default.
/// </summary>
public enum WorkstationType
{
	none,
	gun,
	armor,
	ammo,
	chemical,
	heavy,
	anvil,
	sawmill,
	researchTable,
	Stove,
	CoffeeMachine,
	ElectricOven,
	Blender,
	simpleworkshop
}
