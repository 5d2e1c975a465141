// Stand-in for UnityEngine.Rendering's volume framework (render pipeline package): a volume keeps its profile.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }
}
