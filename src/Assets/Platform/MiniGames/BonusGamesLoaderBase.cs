/*
 * Loads bonus game scenes additively by id and unloads the current one, tracking its id in a
 * reactive property. Nothing loads while BonusGame reports bonus games disabled. The class is not
 * a MonoBehaviour, so its scene coroutines run on UniRx's MainThreadDispatcher.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Assets.Platform.MiniGames
{
    public class BonusGamesLoaderBase
	{
	    [Inject] protected IBonusGamesConfig BonusGamesConfig;
	    [Inject] protected BonusGamesModel BonusGame;

        /// <summary>
        /// Set only after the additive load completes, and reset to an empty string after an
        /// unload.
        /// </summary>
        public IReactiveProperty<string> CurrentBonusGame => _currentBonusGame;
        private ReactiveProperty<string> _currentBonusGame = new ReactiveProperty<string>();

        public IReactiveProperty<bool> IsActive => _isActive;
        private ReactiveProperty<bool> _isActive = new ReactiveProperty<bool>();
		
		public virtual void LoadSceneByBonusGameId(string bonusGameId)
		{
            if (!BonusGame.IsBonusGamesEnabled) return;
			var sceneName = BonusGamesConfig.GetSceneNameBonusGameId(bonusGameId);
            Debug.Log("[BonusGamesLoaderBase] LoadSceneByBonusGameId=" + bonusGameId + " sceneName=" + sceneName);
            UniRx.MainThreadDispatcher.StartCoroutine(LoadScene(sceneName, bonusGameId));
        }

		public virtual void UnLoadCurrentScene()
		{
		    // With no bonus game loaded, this does nothing.
		    if (string.IsNullOrEmpty(_currentBonusGame.Value)) return;

            // The scene to unload is resolved again from the stored id through the config.
            var sceneName = BonusGamesConfig.GetSceneNameBonusGameId(_currentBonusGame.Value);
            UniRx.MainThreadDispatcher.StartCoroutine(UnLoadScene(sceneName));
        }

        private IEnumerator LoadScene(string sceneName, string bonusGameId)
        {
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            _currentBonusGame.Value = bonusGameId;
        }

        private IEnumerator UnLoadScene(string sceneName)
        {
            yield return SceneManager.UnloadSceneAsync(sceneName);
            _currentBonusGame.Value = string.Empty;
        }
    }
}
