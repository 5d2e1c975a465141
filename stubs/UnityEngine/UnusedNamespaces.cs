// Stand-in for two Unity engine namespaces that scripts import without using anything from them
// (UnityEngine.UIElements, UnityEngine.SocialPlatforms): each only has to exist.
namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
}

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope { Today, Week, AllTime }
}
