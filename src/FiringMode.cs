/// <summary>
/// Three firing modes: single 0, burst 1 and auto 2.
/// </summary>
public enum FiringMode
{
	single,
	burst,
	auto
}
