/*
 * Holds a player's tableaus and cards keyed by integer id, with streams for tableau, card, score
 * and XP updates.
 */
using Controller;
using System.Collections.Generic;
using System;
using UniRx;

namespace Model
{
    public interface IUserDeskModel
    {
        Dictionary<int, RuntimeTableauInfo> CloneTableaus();
        Dictionary<int, RuntimeCardInfo> CloneCards();
        float ScoreCapacity { get; }
        Dictionary<int, RuntimeTableauInfo> Tableaus { get; }
        IObservable<TableuUpdateCommand> TableauUpdateObserver { get; }
        IObservable<CardUpdateCommand> CardUpdateObserver { get; }
        IReadOnlyReactiveProperty<float> ScoreObserver { get; }
        IObservable<AddBonusData> XpUpdatingStream { get; }
        Dictionary<int, RuntimeCardInfo> Cards { get; }
        /// <summary>
        /// Settable, unlike the other streams on this interface.
        /// </summary>
        IObservable<AddBonusData> ScoreUpdatingStream { get; set; }
        bool WasFoundationCardClaimed(BaseCardInfo card);
        void PrintDeskDebugInfo();
        /// <summary>
        /// Takes the card map explicitly, so a tableau can be described against a map other than
        /// Cards.
        /// </summary>
        string TableauDebugInfo(RuntimeTableauInfo tableau, Dictionary<int, RuntimeCardInfo> cards);
    }
}
