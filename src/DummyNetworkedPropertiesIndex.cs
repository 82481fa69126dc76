/// <summary>
/// Names 24 property slots by position, 0 to 23, so inserting or reordering a member shifts every
/// later value.
/// </summary>
public enum DummyNetworkedPropertiesIndex
{
	HairIndex,
	SkinIndex,
	ClothesIndex,
	HelmetIndex,
	ArmorIndex,
	BackpackIndex,
	MaskIndex,
	PantsIndex,
	ShoesIndex,
	GlovesIndex,
	CharacterName,
	IsDead,
	ShootingDirection,
	WeaponInHandIndex,
	WeaponIndex,
	Stance,
	WaveMeleeWeapon,
	Action,
	PullingBow,
	IsReload,
	Sprint,
	VehicleIndex,
	HasHeadLight,
	IsFemale
}
