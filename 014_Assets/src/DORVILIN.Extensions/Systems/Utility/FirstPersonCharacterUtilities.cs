using Unity.Mathematics;

namespace DORVILIN.Systems.Utility
{
    public static class FirstPersonCharacterUtilities
    {
        // Turns the character about its up axis by the yaw delta and the view by the pitch delta (clamped); canceledPitchDegrees is what the clamp took away.
        public static void ComputeFinalRotationsFromRotationDelta(ref float viewPitchDegrees, ref float characterRotationYDegrees, float3 characterTransformUp, float2 yawPitchDeltaDegrees,
            float viewRollDegrees, float minPitchDegrees, float maxPitchDegrees, out float canceledPitchDegrees, out quaternion characterRotation, out quaternion viewLocalRotation)
        {
            characterRotationYDegrees = math.fmod(characterRotationYDegrees + yawPitchDeltaDegrees.x, 360f);
            characterRotation = quaternion.AxisAngle(characterTransformUp, math.radians(characterRotationYDegrees));

            var pitch = viewPitchDegrees + yawPitchDeltaDegrees.y;
            viewPitchDegrees = math.clamp(pitch, minPitchDegrees, maxPitchDegrees);
            canceledPitchDegrees = pitch - viewPitchDegrees;
            viewLocalRotation = math.mul(quaternion.AxisAngle(-math.right(), math.radians(viewPitchDegrees)), quaternion.AxisAngle(math.forward(), math.radians(viewRollDegrees)));
        }
    }
}
