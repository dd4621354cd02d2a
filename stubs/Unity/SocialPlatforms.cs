// Stand-in of the Unity engine: the UnityEngine.SocialPlatforms namespace (imported, nothing used).
namespace UnityEngine.SocialPlatforms { internal static class Placeholder { } }
