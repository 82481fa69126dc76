/// <summary>
/// The member names spell amounts, but the values are positions: two is 0 and threehundred is 10.
/// </summary>
public enum PriceLevel
{
	two,
	five,
	ten,
	fifteen,
	twenty,
	thirty,
	fifty,
	hundred,
	hundredfifty,
	twohundred,
	threehundred
}
