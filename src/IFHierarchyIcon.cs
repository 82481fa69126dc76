/// <summary>
/// Exposes an editor icon path as a read-only string property.
/// </summary>
public interface IFHierarchyIcon
{
	string EditorIconPath { get; }
}
