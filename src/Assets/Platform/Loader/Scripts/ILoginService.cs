using System;

namespace Assets.Platform.Loader.Scripts
{
    /// <summary>
    /// A game-specific login flow that replaces the loader's own guest and Facebook logins.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// onReady (may be null) runs once the player is logged in and the main scene may load.
        /// </summary>
        void Init(Action onReady);

        void Login();

        void SubscribeFacebookEvents();
    }
}
