/*
 * Returns a randomly chosen value of the given enum type by ordering all its values by fresh
 * GUIDs, or null when the type has no values.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

public static class EnumExtensions
{
    public static Enum GetRandomEnumValue(this Type t) =>
        Enum.GetValues(t).OfType<Enum>().OrderBy(e => Guid.NewGuid()).FirstOrDefault();
}
