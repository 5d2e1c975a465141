// Stand-in for the Cinemachine 2.x package (Cinemachine): virtual cameras keep priority and lens, noise
// keeps its gains. A CinemachineBrain (on the camera it drives) takes the live virtual camera - the
// enabled, active one with the highest Priority, the most recently enabled on a tie - and, after
// LateUpdate (hooked in PhysicsWorld.Install), puts its own transform and field of view there. Cuts are
// instant: no blending, no noise motion.
using System.Collections.Generic;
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
        private static readonly List<CinemachineVirtualCamera> s_cameras = new List<CinemachineVirtualCamera>();
        private static int s_enableCount;
        [System.NonSerialized] private int _enabledAt;

        public CinemachineVirtualCamera() => s_cameras.Add(this);

        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
        public int Priority { get; set; } = 10;

        /// <summary>The pipeline component of type T on this camera or below it.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);

        private void OnEnable() => _enabledAt = ++s_enableCount;

        /// <summary>The enabled, active virtual camera with the highest Priority (the latest enabled on a tie).</summary>
        internal static CinemachineVirtualCamera Live()
        {
            s_cameras.RemoveAll(c => c.m_destroyed);
            CinemachineVirtualCamera best = null;
            foreach (var c in s_cameras)
                if (c.isActiveAndEnabled && c.m_gameObject.m_live &&
                    (best == null || c.Priority > best.Priority || c.Priority == best.Priority && c._enabledAt > best._enabledAt))
                    best = c;
            return best;
        }

        internal static void ResetAll()
        {
            s_cameras.Clear();
            s_enableCount = 0;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        private static readonly List<CinemachineBrain> s_brains = new List<CinemachineBrain>();

        public CinemachineBrain() => s_brains.Add(this);

        internal static void ResetAll() => s_brains.Clear();

        internal static void UpdateAll()
        {
            s_brains.RemoveAll(b => b.m_destroyed);
            var live = CinemachineVirtualCamera.Live();
            if (live == null) return;
            foreach (var brain in s_brains)
            {
                if (!brain.isActiveAndEnabled || !brain.m_gameObject.m_live) continue;
                brain.transform.position = live.transform.position;
                brain.transform.rotation = live.transform.rotation;
                if (brain.GetComponent<Camera>() is Camera cam && cam) cam.fieldOfView = live.m_Lens.FieldOfView;
            }
        }
    }
}
