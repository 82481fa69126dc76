/// <summary>
/// Refresh does nothing, not even the base key-glyph refresh.
/// </summary>
public class NullIIndicator : InteractionIndicator
{
    public override void Refresh(Interaction interaction)
    {

    }
}
