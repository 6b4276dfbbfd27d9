/*
 * Registers the concrete array nodes: each sealed class closes one abstract generic operation over
 * an element type and carries Serializable plus a NodeMenuItem path, so the same eleven operations
 * (Copy, Concat, Append, Insert, Remove At, Replace At, Slice, Reverse, Distinct, Get At and
 * Length) appear for Vector3, float, int, GameObject, Texture2D and Material. Offering the full
 * set for another element type takes eleven such subclasses. The closing classes add no members,
 * so all behavior, validation and error text live in the generic bases.
 */
using GraphProcessor;
using System;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    /// <summary>
    /// Vector3 elements are value types, so Copy, Reverse and the other clones duplicate the
    /// vectors themselves, and editing the output never touches Source.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Copy")]
    public sealed class Vector3ArrayCopyNode : ArrayCopyNode<Vector3> { }

    /// <summary>
    /// Concat for Vector3: a 2-element Source plus a 3-element Other yields 5 vectors, with Source
    /// first.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Concat")]
    public sealed class Vector3ArrayConcatNode : ArrayConcatNode<Vector3> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Append")]
    public sealed class Vector3ArrayAppendNode : ArrayAppendNode<Vector3> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Insert")]
    public sealed class Vector3ArrayInsertNode : ArrayInsertNode<Vector3> { }

    /// <summary>
    /// Remove At on a 1-element Vector3 array with Index 0 yields an empty array.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Remove At")]
    public sealed class Vector3ArrayRemoveAtNode : ArrayRemoveAtNode<Vector3> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Replace At")]
    public sealed class Vector3ArrayReplaceAtNode : ArrayReplaceAtNode<Vector3> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Slice")]
    public sealed class Vector3ArraySliceNode : ArraySliceNode<Vector3> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Reverse")]
    public sealed class Vector3ArrayReverseNode : ArrayReverseNode<Vector3> { }

    /// <summary>
    /// Distinct here goes through Vector3's default equality, which compares components exactly, so
    /// vectors that differ by tiny float error stay separate.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Distinct")]
    public sealed class Vector3ArrayDistinctNode : ArrayDistinctNode<Vector3> { }

    /// <summary>
    /// Get At on Vector3 reports Vector3.zero, the default value, when the index check fails.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Get At")]
    public sealed class Vector3ArrayGetAtNode : ArrayGetAtNode<Vector3> { }

    /// <summary>
    /// The Length output is an int for every element type; only the Source port type differs
    /// between these Length nodes.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Vector3/Length")]
    public sealed class Vector3ArrayLengthNode : ArrayLengthNode<Vector3> { }

    /// <summary>
    /// Float versions report failures with the same error messages as every other type, since the
    /// messages live in the generic bases.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Copy")]
    public sealed class FloatArrayCopyNode : ArrayCopyNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Concat")]
    public sealed class FloatArrayConcatNode : ArrayConcatNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Append")]
    public sealed class FloatArrayAppendNode : ArrayAppendNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Insert")]
    public sealed class FloatArrayInsertNode : ArrayInsertNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Remove At")]
    public sealed class FloatArrayRemoveAtNode : ArrayRemoveAtNode<float> { }

    /// <summary>
    /// Replace At on floats keeps the array length; only Index 0 to Length minus one is accepted.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Replace At")]
    public sealed class FloatArrayReplaceAtNode : ArrayReplaceAtNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Slice")]
    public sealed class FloatArraySliceNode : ArraySliceNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Reverse")]
    public sealed class FloatArrayReverseNode : ArrayReverseNode<float> { }

    /// <summary>
    /// Distinct on floats uses float.Equals, under which every NaN equals every other NaN and 0
    /// equals negative 0, so each such group keeps only its first entry.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Distinct")]
    public sealed class FloatArrayDistinctNode : ArrayDistinctNode<float> { }

    /// <summary>
    /// Get At on float outputs 0 after a failed index check.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Get At")]
    public sealed class FloatArrayGetAtNode : ArrayGetAtNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Float/Length")]
    public sealed class FloatArrayLengthNode : ArrayLengthNode<float> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Copy")]
    public sealed class IntArrayCopyNode : ArrayCopyNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Concat")]
    public sealed class IntArrayConcatNode : ArrayConcatNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Append")]
    public sealed class IntArrayAppendNode : ArrayAppendNode<int> { }

    /// <summary>
    /// Insert on ints with Index 3 on a 3-element Source appends, giving 4 elements; Index 4 is
    /// rejected.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Insert")]
    public sealed class IntArrayInsertNode : ArrayInsertNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Remove At")]
    public sealed class IntArrayRemoveAtNode : ArrayRemoveAtNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Replace At")]
    public sealed class IntArrayReplaceAtNode : ArrayReplaceAtNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Slice")]
    public sealed class IntArraySliceNode : ArraySliceNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Reverse")]
    public sealed class IntArrayReverseNode : ArrayReverseNode<int> { }

    /// <summary>
    /// Distinct on ints is exact: 4,4,7,4 becomes 4,7.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Distinct")]
    public sealed class IntArrayDistinctNode : ArrayDistinctNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Get At")]
    public sealed class IntArrayGetAtNode : ArrayGetAtNode<int> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Int/Length")]
    public sealed class IntArrayLengthNode : ArrayLengthNode<int> { }

    /// <summary>
    /// GameObject, Texture2D and Material are reference types: Copy, Reverse, Slice and the other
    /// clones copy references, so the outputs share the same objects as Source.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Copy")]
    public sealed class GameObjectArrayCopyNode : ArrayCopyNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Concat")]
    public sealed class GameObjectArrayConcatNode : ArrayConcatNode<GameObject> { }

    /// <summary>
    /// An unassigned Item is appended as a null element.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Append")]
    public sealed class GameObjectArrayAppendNode : ArrayAppendNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Insert")]
    public sealed class GameObjectArrayInsertNode : ArrayInsertNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Remove At")]
    public sealed class GameObjectArrayRemoveAtNode : ArrayRemoveAtNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Replace At")]
    public sealed class GameObjectArrayReplaceAtNode : ArrayReplaceAtNode<GameObject> { }

    /// <summary>
    /// Slice on GameObject arrays returns a new array whose entries refer to the same objects as
    /// Source.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Slice")]
    public sealed class GameObjectArraySliceNode : ArraySliceNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Reverse")]
    public sealed class GameObjectArrayReverseNode : ArrayReverseNode<GameObject> { }

    /// <summary>
    /// Distinct on GameObject arrays collapses slots holding the same object into one, keeping the
    /// first slot's position.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Distinct")]
    public sealed class GameObjectArrayDistinctNode : ArrayDistinctNode<GameObject> { }

    /// <summary>
    /// Get At on reference types yields null when validation fails, so downstream nodes receive
    /// null rather than a stale element.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Get At")]
    public sealed class GameObjectArrayGetAtNode : ArrayGetAtNode<GameObject> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/GameObject/Length")]
    public sealed class GameObjectArrayLengthNode : ArrayLengthNode<GameObject> { }

    /// <summary>
    /// Texture2D versions follow the same reference rules: Copy gives a new array over the same
    /// texture assets, not duplicated textures.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Copy")]
    public sealed class TextureArrayCopyNode : ArrayCopyNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Concat")]
    public sealed class TextureArrayConcatNode : ArrayConcatNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Append")]
    public sealed class TextureArrayAppendNode : ArrayAppendNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Insert")]
    public sealed class TextureArrayInsertNode : ArrayInsertNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Remove At")]
    public sealed class TextureArrayRemoveAtNode : ArrayRemoveAtNode<Texture2D> { }

    /// <summary>
    /// Replace At on Texture2D swaps the reference in one slot of a cloned array; the texture
    /// assets themselves are not modified.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Replace At")]
    public sealed class TextureArrayReplaceAtNode : ArrayReplaceAtNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Slice")]
    public sealed class TextureArraySliceNode : ArraySliceNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Reverse")]
    public sealed class TextureArrayReverseNode : ArrayReverseNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Distinct")]
    public sealed class TextureArrayDistinctNode : ArrayDistinctNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Get At")]
    public sealed class TextureArrayGetAtNode : ArrayGetAtNode<Texture2D> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Texture2D/Length")]
    public sealed class TextureArrayLengthNode : ArrayLengthNode<Texture2D> { }

    /// <summary>
    /// Material versions behave like the other reference types; Slice with Index 2 and Count 0 on a
    /// 2-element array returns an empty array rather than an error.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Copy")]
    public sealed class MaterialArrayCopyNode : ArrayCopyNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Concat")]
    public sealed class MaterialArrayConcatNode : ArrayConcatNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Append")]
    public sealed class MaterialArrayAppendNode : ArrayAppendNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Insert")]
    public sealed class MaterialArrayInsertNode : ArrayInsertNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Remove At")]
    public sealed class MaterialArrayRemoveAtNode : ArrayRemoveAtNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Replace At")]
    public sealed class MaterialArrayReplaceAtNode : ArrayReplaceAtNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Slice")]
    public sealed class MaterialArraySliceNode : ArraySliceNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Reverse")]
    public sealed class MaterialArrayReverseNode : ArrayReverseNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Distinct")]
    public sealed class MaterialArrayDistinctNode : ArrayDistinctNode<Material> { }

    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Get At")]
    public sealed class MaterialArrayGetAtNode : ArrayGetAtNode<Material> { }

    /// <summary>
    /// Length counts every slot, including null Material entries.
    /// </summary>
    [Serializable] [NodeMenuItem("Utilities/Arrays/Material/Length")]
    public sealed class MaterialArrayLengthNode : ArrayLengthNode<Material> { }
}
