/// <summary>
/// Scene names as loaded by name: the value's ToString is the scene name.
/// </summary>
public enum GameScene
{
    Menu,
    World
}
