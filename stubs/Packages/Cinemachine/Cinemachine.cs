// Stand-in for the Cinemachine 2.x package (Cinemachine): virtual cameras keep priority and lens,
// noise keeps its gains. No camera blending is computed.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
        public int Priority { get; set; } = 10;

        /// <summary>The pipeline component of type T on this camera or below it.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }
}
