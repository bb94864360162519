// Stands in for UnityEngine.SocialPlatforms and its GameCenter and Impl namespaces, which the game only imports.
namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}

namespace UnityEngine.SocialPlatforms.GameCenter { }

namespace UnityEngine.SocialPlatforms.Impl { }
