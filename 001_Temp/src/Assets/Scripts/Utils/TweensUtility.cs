/*
 * Test-only structs and a matrix decomposition helper. Decompose splits an affine float4x4 into
 * three parts. Translation comes from the last column. Scale is the length of each of the first
 * three basis columns. Rotation comes from those columns divided by their scale. The Matrix4x4
 * overload converts its input and forwards it.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine.Scripting;
using UnityEngine;
using TweenDotsGen.Generator;
using Unity.Entities;
using System.Collections.Generic;

namespace TweenDotsGen
{
    #region Tests
    [CustomValueToTween]
    public partial struct TestStructValue
    {
        public float x;

        public void TweenThisValue(TestStructValue startValue, TestStructValue endValue, float t)
        {
            startValue.x = startValue.x + endValue.x;
        }
    }

    [CustomValueToTween]
    public partial struct TestAnotherStruct
    {
    }

    public class Testclass
    {
        float easing = TweenSingleEasing.SingleEasing(1, 1);

        public TweenJobChunkForWorldPosition2D t;
        public TweenUpdateComponentsSystemForWorldPosition2D t2;
        public TweenForWorldPosition2D t3;
        public WorldPosition2D t22;
        /// <summary>
        /// Maps a byte to a string, and only key 0 is present.
        /// </summary>
        public static readonly Dictionary<byte, string> ByteToStrDictionary = new()
        {
            { 0, "test" }
        };
    }
    #endregion

    #region MatrixUtils

    public static class MatrixDecomposition
    {
        /// <summary>
        /// Expects a matrix with no shear and no zero-length basis column, because a zero scale
        /// makes the division produce non-finite values. For example, a column (0,3,4) gives scale
        /// 5 and normalized axis (0,0.6,0.8).
        /// </summary>
        public static (float3 translation, float3 scale, quaternion rotation) Decompose(this float4x4 matrix)
        {
            // Extract translation (last column)
            float3 translation = new float3(matrix.c3.x, matrix.c3.y, matrix.c3.z);

            // Calculate scale (length of each basis vector)
            float3 scale = new float3(
                math.length(new float3(matrix.c0.x, matrix.c0.y, matrix.c0.z)),
                math.length(new float3(matrix.c1.x, matrix.c1.y, matrix.c1.z)),
                math.length(new float3(matrix.c2.x, matrix.c2.y, matrix.c2.z))
            );

            // Normalize basis vectors to extract rotation
            float3x3 rotationMatrix = new float3x3(
                new float3(matrix.c0.x, matrix.c0.y, matrix.c0.z) / scale.x,
                new float3(matrix.c1.x, matrix.c1.y, matrix.c1.z) / scale.y,
                new float3(matrix.c2.x, matrix.c2.y, matrix.c2.z) / scale.z
            );

            quaternion rotation = new quaternion(rotationMatrix);

            return (translation, scale, rotation);
        }

        public static (float3 translation, float3 scale, quaternion rotation) Decompose(this Matrix4x4 matrix)
        {
            // The explicit cast keeps column order, so both overloads decompose the same matrix
            // identically.
            return ((float4x4)matrix).Decompose();
        }
    }

    #endregion
}
