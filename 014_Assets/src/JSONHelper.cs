/*
 * Wraps Unity's JsonUtility so it can read and write JSON arrays and parse REST response bodies.
 * Arrays are handled by wrapping them in an object with an Items field, since JsonUtility only
 * accepts objects at the top level. Before any parse, each coAuthor property whose value is an
 * array of arrays is rewritten into an array of objects with an authors field, a shape the
 * serializer can fill.
 */
using System;
using System.Text;
using UnityEngine;

public static class JsonHelper
{
    /// <summary>
    /// Serializable holder whose Items field matches the key added around the raw array text.
    /// </summary>
    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }

    public static T[] FromJson<T>(string json)
    {
        string normalizedJson = NormalizeProjectJson(json);
        // Example: [1,2] is parsed as {"Items":[1,2]}.
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"Items\":" + normalizedJson + "}");
        if (wrapper == null)
        {
            return null;
        }

        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper, prettyPrint);
    }

    public static T ParseResponse<T>(RestResponse response)
    {
        // An empty response yields default(T), which is null for reference types.
        if (response.IsEmpty)
            return default;

        return JsonUtility.FromJson<T>(NormalizeProjectJson(response.Content));
    }

    public static T[] ParseResponseArray<T>(RestResponse response)
    {
        if (response.IsEmpty)
            return null;

        return FromJson<T>(response.Content);
    }

    public static T[] ParseArray<T>(string jsonarray)
    {
        if (string.IsNullOrEmpty(jsonarray))
            return null;

        return FromJson<T>(jsonarray);
    }

    private static string NormalizeProjectJson(string json)
    {
        if (string.IsNullOrEmpty(json))
            return json;

        int searchIndex = 0;

        while (true)
        {
            // Ordinal search finds every occurrence of the quoted name, including ones used as
            // values rather than keys; those fail the colon check and the search moves past them.
            int propertyIndex = json.IndexOf("\"coAuthor\"", searchIndex, StringComparison.Ordinal);
            if (propertyIndex < 0)
                break;

            int colonIndex = SkipWhitespaceForward(json, propertyIndex + "\"coAuthor\"".Length);
            if (colonIndex < 0 || colonIndex >= json.Length || json[colonIndex] != ':')
            {
                searchIndex = propertyIndex + "\"coAuthor\"".Length;
                continue;
            }

            int valueIndex = SkipWhitespaceForward(json, colonIndex + 1);
            if (valueIndex < 0 || valueIndex >= json.Length)
            {
                searchIndex = propertyIndex + "\"coAuthor\"".Length;
                continue;
            }

            char firstChar = json[valueIndex];
            if (firstChar != '[')
            {
                // Values that are not arrays, such as null or an object, are left as they are.
                searchIndex = propertyIndex + "\"coAuthor\"".Length;
                continue;
            }

            int endIndex = FindMatchingBracket(json, valueIndex, '[', ']');
            if (endIndex < 0)
            {
                searchIndex = propertyIndex + "\"coAuthor\"".Length;
                continue;
            }

            // Example: "coAuthor": [["a","b"],["c"]] becomes "coAuthor":
            // [{"authors":["a","b"]},{"authors":["c"]}].
            string originalArray = json.Substring(valueIndex, endIndex - valueIndex + 1);
            string wrappedArray = WrapCoAuthorArray(originalArray);

            json = json.Substring(0, valueIndex) + wrappedArray + json.Substring(endIndex + 1);
            // Scanning resumes after the inserted text, so the rewritten array is not examined
            // again.
            searchIndex = valueIndex + wrappedArray.Length;
        }

        return json;
    }

    private static string WrapCoAuthorArray(string arrayJson)
    {
        if (string.IsNullOrEmpty(arrayJson) || arrayJson.Length < 2)
            return arrayJson;

        StringBuilder builder = new StringBuilder();
        builder.Append('[');

        int i = 1;
        bool firstItem = true;

        // Walks the content between the outer brackets, skipping whitespace and commas, and stops
        // at the first item that is not an array, so only the leading array items are kept.
        while (i < arrayJson.Length - 1)
        {
            i = SkipWhitespaceForward(arrayJson, i);
            if (i < 0 || i >= arrayJson.Length - 1)
                break;

            if (arrayJson[i] == ',')
            {
                i++;
                continue;
            }

            if (arrayJson[i] != '[')
                break;

            int itemEnd = FindMatchingBracket(arrayJson, i, '[', ']');
            if (itemEnd < 0)
                break;

            string authorId = arrayJson.Substring(i, itemEnd - i + 1);

            if (!firstItem)
                builder.Append(',');

            builder.Append("{\"authors\":");
            builder.Append(authorId);
            builder.Append('}');

            firstItem = false;
            i = itemEnd + 1;
        }

        builder.Append(']');
        return builder.ToString();
    }

    private static int SkipWhitespaceForward(string s, int index)
    {
        // Returns the string length when only whitespace remains; callers check for that.
        while (index < s.Length && char.IsWhiteSpace(s[index]))
            index++;

        return index;
    }

    /// <summary>
    /// Returns the index of the bracket that closes the one at startIndex, or -1 if the text ends
    /// first. Brackets inside string literals are ignored and a backslash escapes the next
    /// character, so in ["a]",1] the match is the final bracket.
    /// </summary>
    private static int FindMatchingBracket(string s, int startIndex, char openChar, char closeChar)
    {
        bool insideString = false;
        bool escaping = false;
        int depth = 0;

        for (int i = startIndex; i < s.Length; i++)
        {
            char ch = s[i];

            if (insideString)
            {
                if (escaping)
                {
                    escaping = false;
                    continue;
                }

                if (ch == '\\')
                {
                    escaping = true;
                    continue;
                }

                if (ch == '"')
                    insideString = false;

                continue;
            }

            if (ch == '"')
            {
                insideString = true;
                continue;
            }

            if (ch == openChar)
            {
                depth++;
                continue;
            }

            if (ch == closeChar)
            {
                depth--;
                if (depth == 0)
                    return i;
            }
        }

        return -1;
    }
}
