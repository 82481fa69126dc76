/// <summary>
/// Eleven materials valued 0 to 10; none is 10, so the default is wood.
/// </summary>
public enum PhysicalMaterial
{
	wood,
	dirt,
	softbody,
	metal,
	concrete,
	glass,
	water,
	flesh,
	greenflesh,
	chain,
	none
}
