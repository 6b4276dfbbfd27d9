using System;

namespace DORVILIN.Components.Action
{
    /// <summary>
    /// Members after None are numbered implicitly, so inserting one shifts every later value.
    /// </summary>
    public enum LogicType : Byte
    {
        None = 0,

        WaypointMovement,
        RotateToWaypoint,   // Поворот к текущему вейпоинту
        RotateAroundAxis,
        RotateAroundPoint,  // Поворот вокруг точки относительно сущности

        SimpleAnimation,
        Sound
    }
}
