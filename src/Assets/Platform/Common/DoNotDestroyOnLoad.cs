using UnityEngine;


namespace Assets.Platform.Common
{
    /// <summary>
    /// Объект не уничтожается при загрузке сцен.
    /// </summary>
    public class DoNotDestroyOnLoad : MonoBehaviour
    {
        void Awake()
        {
            // Only keeps this object across scene loads; duplicates are not checked, so every load
            // of a scene holding it adds one more.
            DontDestroyOnLoad(this);
        }

        void Start()
        {
        }

        void Update()
        {
        }

    }
}
