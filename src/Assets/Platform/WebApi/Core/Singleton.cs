/*
 * Lazily provides one MonoBehaviour of type T. It returns an instance already in the scene, or
 * creates a named GameObject holding T that survives scene loads.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Platform.WebApi.Core
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;
		
        private static readonly object _lock = new object();

        private static bool applicationIsQuitting = false;

		public static T Instance
		{
			get
			{
				// Set by the OnDestroy of any Singleton<T> component of this T. After that,
				// Instance returns null for the rest of the run.
				if (applicationIsQuitting)
				{
					return null;
				}

                if (_instance == null)
				{
                    lock (_lock)
                    {
                        if (_instance == null)
						{
                            _instance = (T) FindObjectOfType(typeof(T));

                            // With several T in the scene, the first one found is returned without
                            // any further setup.
                            if (FindObjectsOfType(typeof(T)).Length > 1)
							{
                                return _instance;
							}

							if (_instance == null)
							{
								var singleton = new GameObject();
                                _instance = singleton.AddComponent<T>();
                                singleton.name = "(singleton) " + typeof(T);

                                DontDestroyOnLoad(singleton);
                            }
                        }
                    }
                }

                return _instance;
			}
		}

        public void OnDestroy()
        {
            applicationIsQuitting = true;
        }
    }
}
