/// <summary>
/// Five weapon kinds with implicit values 0 to 4.
/// </summary>
public enum WeaponType
{
	Pistol,
	Rifle,
	Melee,
	Bow,
	Others
}
