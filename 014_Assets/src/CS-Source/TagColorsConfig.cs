/*
 * Config asset listing tags, each with a color and a main-tag flag; the list starts as an empty
 * array.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Tag Colors Config", fileName = "TagColorsConfig")]
public class TagColorsConfig : ScriptableObject
{
    [System.Serializable]
    public struct TagEntry
    {
        public string Tag;
        public Color Color;
        public bool IsMainTag;
    }

    public TagEntry[] entries = System.Array.Empty<TagEntry>();
}
