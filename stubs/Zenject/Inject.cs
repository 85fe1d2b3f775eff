// Stand-in for Zenject's [Inject] attribute and IInitializable interface (namespace Zenject).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
    }

    // Bound IInitializables get Initialize once their SceneContext has installed and injected its scene.
    public interface IInitializable
    {
        void Initialize();
    }
}
