/*
 * Declares an empty Unity property attribute with no data, used purely as a marker.
 */
using UnityEngine;

namespace DORVILIN.Editor.Attributes
{
    public sealed class ReadOnlyAttribute : PropertyAttribute { }
}
