/*
 * Declares a parameterless delegate type whose invocations return a bool.
 */
namespace UltimateSurvival
{
    public delegate bool TryerDelegate();
}
