/*
 * Advances a LocalTransform toward a motion goal by one frame's delta time: turning to face a
 * point, spinning about an axis, or orbiting a centre point.
 */
using Unity.Mathematics;
using Unity.Transforms;
using DORVILIN.Mechanics.Components;

public static class TransformTwiningExtensions
{
    public static void TwinLocalRotationToPosition(this ref LocalTransform localTransform, in RotateToPosition rotateTo, float deltaTime, out bool rotationComplete)
    {
        float3 direction = rotateTo.TargetPos - localTransform.Position;
        // When the target is at the current position, the direction becomes zero, and
        // LookRotationSafe then gives the identity rotation.
        quaternion targetRotation = quaternion.LookRotationSafe(math.normalizesafe(direction), math.up());
        
        rotationComplete = false;
        // When stopping is requested and the rotation is already within a dot of 0.999 of the
        // target, the rotation is left as it is. This is the only path that reports completion.
        if (rotateTo.ShoodStopOnRotationComplete && localTransform.Rotation.IsRotationDotProductEqual(targetRotation))
        {
            rotationComplete = true;
            return;
        }
        
        if (rotateTo.SmoothRotation)
        {
            // t is the fraction of the remaining turn taken this frame, so the turn slows as it
            // nears the target. For example, speed 5 and delta time 0.02 give t = 0.1, one tenth
            // of the remaining angle.
            float t = rotateTo.RotationSpeed * deltaTime;
            float dot = math.clamp(math.abs(math.dot(localTransform.Rotation.value, targetRotation.value)), 0f, 1f);
            // Twice the acos of the absolute dot is the angle between the two rotations in
            // radians. Below 0.01 rad, the rotation snaps to the target so it does not creep
            // toward it forever.
            float angle = math.acos(dot) * 2f;
            
            if (angle < 0.01f)
            {
                localTransform.Rotation = targetRotation;
            }
            else
            {
                localTransform.Rotation = math.nlerp(localTransform.Rotation, targetRotation, t);
            }
        }
        else
        {
            localTransform.Rotation = targetRotation;
        }
    }

    public static void TwinLocalRotationAroundAxis(this ref LocalTransform transform, in RotateAroundAxis rotateAxis, float deltaTime)
    {
        // Speeds below 0.001 in magnitude leave the rotation unchanged.
        if (math.abs(rotateAxis.Speed) < 0.001f)
        {
            return;
        }
        
        quaternion rotationDelta = quaternion.AxisAngle(rotateAxis.Axis, rotateAxis.Speed * deltaTime);
        // The delta is multiplied on the right, so the axis is taken in the entity's own local
        // space and turns with it.
        transform.Rotation = math.mul(transform.Rotation, rotationDelta);
    }

    public static void TwinRotationAroundPoint(this ref LocalTransform transform, in RotateAroundPoint rotatePoint, float deltaTime)
    {
        // Only the position moves around the centre and the rotation is unchanged. For example,
        // centre at the origin, position (1,0,0), axis up and an angle of π/2 give (0,0,-1).
        float3 relativePos = transform.Position - rotatePoint.CenterPoint;
        quaternion rotationDelta = quaternion.AxisAngle(rotatePoint.Axis, rotatePoint.Speed * deltaTime);
        float3 rotatedPos = math.rotate(rotationDelta, relativePos);
        
        transform.Position = rotatePoint.CenterPoint + rotatedPos;
    }
}
