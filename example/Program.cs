using System;

// The start: plays the Unity player's part. Reads typed input lines on stdin (see README) and prints
// what the game logs and what its UI shows.
public static class Program
{
    public static int Main()
    {
        Player.Boot(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Player.Execute(line))
            {
                break;
            }
        }
        return 0;
    }
}
