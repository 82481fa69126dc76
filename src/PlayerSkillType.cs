/// <summary>
/// Eighteen skills with implicit values 0 to 17.
/// </summary>
public enum PlayerSkillType
{
	Constitution,
	LungCapacity,
	Swimming,
	Running,
	Jumping,
	Stamina,
	Scavenging,
	Trading,
	Survival,
	Archery,
	Pistol,
	Shotgun,
	SubmachineGun,
	Rifle,
	Sniper,
	Melee,
	Explosives,
	Armor
}
