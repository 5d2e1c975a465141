// Stand-in for UnityEngine's particle system (Unity engine): keeps whether it is playing; nothing is emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [field: System.NonSerialized] public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystemRenderer : Renderer { }
}
