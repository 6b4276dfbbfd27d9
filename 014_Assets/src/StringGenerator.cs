/*
 * Builds random strings of the requested length from a 62-character set of ASCII letters and
 * digits, throwing for lengths of zero or less.
 */
using System;
using System.Text;

public static class StringGenerator
{
    private static readonly string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    private static readonly Random SharedRandom = new Random();

    public static string GenerateRandomString(int length)
    {
        if (length <= 0)
            throw new ArgumentException("Length must be greater than 0.");

        var result = new StringBuilder(length);

        for (int i = 0; i < length; i++)
        {
            int index;
            // System.Random is not thread-safe, so each draw from the shared instance is locked.
            lock (SharedRandom) { index = SharedRandom.Next(Characters.Length); }
            result.Append(Characters[index]);
        }

        return result.ToString();
    }
}
