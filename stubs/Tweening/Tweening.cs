// Stands in for DOTween (DG.Tweening) and HOTween (Holoville.HOTween): the game only names their namespaces in `using` lines.
namespace DG.Tweening { internal static class DOTweenStandIn { } }

namespace Holoville.HOTween { internal static class HOTweenStandIn { } }
