/*
 * Small numeric and Transform helpers.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FUtils
{
    /// <summary>
    /// Clamps, then maps linearly: value 15 with input 10 to 20 and output 0 to 100 gives 50, while
    /// 25 is clamped to 20 and gives 100.
    /// </summary>
    public static float ReMapping(float value, float inMin, float inMax, float outMin, float outMax)
    {
        // ограничиваем входное значение, чтобы оно не выходило за пределы
        value = Mathf.Clamp(value, inMin, inMax);

        // используем простую линейную интерполяцию
        return outMin + (outMax - outMin) * ((value - inMin) / (inMax - inMin));
    }

    public static Transform SetCentroidPosition(this Transform transform, List<Vector3> buffer)
    {
        Vector3 centroid = Vector3.zero;

        // An empty buffer leaves the centroid at zero, which places the transform at the world
        // origin.
        if (buffer.Count > 0)
        {
            foreach (var point in buffer)
                centroid += point;
            centroid /= buffer.Count;
        }

        transform.position = centroid;

        return transform;
    }
}
