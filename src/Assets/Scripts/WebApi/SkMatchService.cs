/*
 * Sends the match lifecycle calls through ServerWebApi's authenticated request helper: start,
 * layout save, finish and surprise-card collection. Each call pairs a fixed action path with its
 * DTO.
 */
using System;
using Assets.Platform.WebApi.Core;
using Assets.Scripts.WebApi.Models;
using UniRx;

namespace Assets.Scripts.WebApi
{
    public class SkMatchService : ServerWebApi
    {
        private string _startMatchAction = "match/startMatch";

        private string _finifshMatchAction = "match/finishMatch";

        private string _saveLayoutAction = "match/saveLayout";

        private string _collectSurprizeCardAction = "match/collectSurprizeCard";

        public IObservable<StartMatchResult> StartMatch(StartMatch startMatch)
        {
            // Uses the typed overload, so StartMatchResult arrives through the observable;
            // SaveLayout and CollectSurprizeCard use the untyped overload and yield Unit.
            return RequestAuthObservable<StartMatchResult, StartMatch>(_startMatchAction, startMatch);
        }

        public IObservable<Unit> SaveLayout(MatchLayout matchLayout)
        {
            return RequestAuthObservable(_saveLayoutAction, matchLayout);
        }

        public IObservable<FinishMatchResult> FinishMatch(
            FinishMatch finishMatch )
        {
            // Sends to the "match/finishMatch" path, with the winner, XP, solved flag and step and
            // bomb counts.
            return RequestAuthObservable<FinishMatchResult, FinishMatch>(_finifshMatchAction, finishMatch);
        }

        public IObservable<Unit> CollectSurprizeCard(
            CollectionData collectionData)
        {
            return RequestAuthObservable(_collectSurprizeCardAction, collectionData);
        }
    }
}
