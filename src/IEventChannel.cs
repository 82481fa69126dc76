/// <summary>
/// A generic channel contract in which Raise passes one value of type T.
/// </summary>
public interface IEventChannel<T>
{
	void Raise(T type);
}
