// Stand-in for Zenject's MonoInstaller and SceneContext (namespace Zenject). The first
// SceneContext's container becomes project-wide: later scenes' containers use it as parent,
// so the main scene resolves what the loader scene's installers bound.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }

        public virtual void InstallBindings()
        {
        }
    }

    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        static DiContainer projectContainer;
        static GameObject projectHolder;

        public List<MonoInstaller> Installers { get; } = new List<MonoInstaller>();

        void Awake()
        {
            // The holder is destroyed with everything else on an engine reset, ending the project.
            bool hasProject = projectHolder != null;
            var container = new DiContainer(hasProject ? projectContainer : null);
            if (!hasProject)
            {
                projectContainer = container;
                projectHolder = new GameObject("ProjectContext");
                DontDestroyOnLoad(projectHolder);
            }
            container.Bind<DiContainer>().FromInstance(container).AsSingle();
            foreach (MonoInstaller installer in Installers) installer.Install(container);
            // Objects kept by DontDestroyOnLoad live in another scene, so they are not injected again.
            foreach (GameObject root in gameObject.scene.GetRootGameObjects()) container.InjectGameObject(root);
            foreach (IInitializable initializable in container.ResolveAllLocal<IInitializable>()) initializable.Initialize();
        }
    }
}
