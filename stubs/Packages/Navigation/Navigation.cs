// Stand-in for the AI Navigation package (Unity.AI.Navigation): an off-mesh link keeps its end points.
namespace Unity.AI.Navigation
{
    public class NavMeshLink : UnityEngine.Behaviour
    {
        public UnityEngine.Vector3 startPoint { get; set; }
        public UnityEngine.Vector3 endPoint { get; set; }
    }
}
