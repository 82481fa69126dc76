public static class ArrayExtensions
{
    /// <summary>
    /// Resets every element to its default (null for references); the length stays the same.
    /// </summary>
    public static void Clear<T>(this T[] array)
    {
        System.Array.Clear(array, 0, array.Length);
    }
}
