/// <summary>
/// Marks a component as a spawn point that an ISpawnPointManagerPrototype collects.
/// </summary>
public interface ISpawnPointPrototype
{
}
