// Stand-in for Cinemachine 2 (Cinemachine.CinemachineFreeLook): holds the rig settings Navigator writes; no camera driving.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : MonoBehaviour
    {
        [Serializable] public struct Orbit { public float m_Height, m_Radius; }
        [Serializable] public struct AxisState { public float m_InputAxisValue; }

        public Transform LookAt, Follow;
        public bool PreviousStateIsValid;
        public AxisState m_XAxis, m_YAxis;
        public Orbit[] m_Orbits = { new Orbit { m_Height = 4.5f, m_Radius = 1.75f }, new Orbit { m_Height = 2.5f, m_Radius = 3f }, new Orbit { m_Height = 0.4f, m_Radius = 1.3f } };
    }
}
