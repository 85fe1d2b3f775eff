// Stand-ins for namespaces the game imports but takes no type from: Soomla.Store (Soomla store plugin)
// and FSG.MeshAnimator.ShaderAnimated.SpriteAnimator (FSG mesh animator).
namespace Soomla.Store
{
    internal static class Unused { }
}

namespace FSG.MeshAnimator.ShaderAnimated.SpriteAnimator
{
    internal static class Unused { }
}
