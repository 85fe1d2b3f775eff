/*
 * Base for each pile mediator. It keeps the pile's card mediators in a stack whose top is the last
 * card placed. Whenever the desk reports an update for this pile's Id, the stack is rebuilt to
 * match the desk model. Each pushed card is parented under the previous top card, so cards nest in
 * a chain, and popped cards leave that chain. BindDesk, a bound RuntimeLinksModel and Id must all
 * be in place before OnStart subscribes; without the runtime model, updates are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Model;
using UniRx;
using UnityEngine;
using Utils;
using View;

namespace Mediator
{
    public abstract class TableauMediatorBase<TView> : RuntimeMediator<TView>, ITableauBoosterEffectShower where TView : TableauViewBase
    {
        /// <summary>
        /// Enumerating the stack yields the top card first; Reverse gives bottom-to-top order,
        /// which is the order compared with model card ids.
        /// </summary>
        protected readonly Stack<CardViewMediator> cardsPool = new Stack<CardViewMediator>();

        protected SimpleSoundHelperKS soundHelper;

        private IUserDeskModel desk;
        private RuntimeLinksModel runtime;

        private bool isSelected;

        public TableauMediatorBase(TView view) : base(view)
        {
            soundHelper = SKLoaderInstaller.DiContainer.Resolve <SimpleSoundHelperKS>();
            // A virtual call from the constructor runs the derived override before the derived
            // constructor body has run.
            SetIgnoreRaycast(false);
        }

        public int Id { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Selecting works only if the pile has cards and at least one of them is closed in
                // the desk model; otherwise a request to select leaves the current state
                // unchanged.
                if (value && cardsPool.Any() && cardsPool.Any(c => !desk.Cards[c.Id].IsOpened))
                {
                    isSelected = true;
                    View.SetSelected(true);
                }
                else if (!value)
                {
                    isSelected = false;
                    View.SetSelected(false);
                }
            }
        }

        public int CardsCount { get { return cardsPool.Count; } }

        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is RuntimeLinksModel)
                runtime = model as RuntimeLinksModel;
        }

        public override void OnStart()
        {
            base.OnStart();

            DisposeAtDestroy(desk.TableauUpdateObserver.Where(t => t.runtimeTableauInfo.tableauId == Id)
                .Subscribe(command =>
                {
                    UpdateView(command.runtimeTableauInfo, command.updateType);
                }));

            // Appends the id to the object name, so a view named Tableau with Id 3 becomes
            // "Tableau id3".
            View.name += " id" + Id;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            View.ClenupEvents();
        }

        public virtual void UpdateView(RuntimeTableauInfo tableau, ETableauUpdate updateTupe = ETableauUpdate.Default)
        {
            if (runtime != null)
            {
                var targetModelCardIds = tableau.cards;
                var cardsPoolReversed = cardsPool.Reverse().ToList();

                var isAddCards = targetModelCardIds.Count > cardsPoolReversed.Count;

                if (isAddCards)
                {
                    // A growing pile moves to the last sibling, so its cards draw above the other
                    // piles.
                    View.transform.SetAsLastSibling();
                }

                // Matching cards from the bottom are kept. At the first mismatch, every card from
                // that point up is popped and the remaining model cards are pushed in order.
                // Example: stack 1,2,3 and model 1,3. Card 1 matches; 2 against 3 pops 2 and 3;
                // then 3 matches and is pushed again, giving 1,3.
                int i = 0, j = 0;
                var isCardsChanged = false; 
                while (!(i >= targetModelCardIds.Count && j >= cardsPoolReversed.Count))
                {
                    if (j >= cardsPoolReversed.Count && i < targetModelCardIds.Count)
                    {
                        Push(runtime.cardsPool[targetModelCardIds[i]]);
                        i++;
                    }
                    else if (j < cardsPoolReversed.Count && i >= targetModelCardIds.Count)
                    {
                        var card = Pop();
                        j++;
                    }
                    else if (targetModelCardIds[i] == cardsPoolReversed[j].Id)
                    {
                        if (isCardsChanged)
                        {
                            // After a mismatch the old cards are already popped down to this
                            // point, so a matching card is pushed again rather than kept.
                            Push(runtime.cardsPool[cardsPoolReversed[j].Id]);
                        }

                        i++;
                        j++;
                    }
                    else if (targetModelCardIds[i] != cardsPoolReversed[j].Id)
                    {
                        // Runs only on the first mismatch; later mismatches just advance j past
                        // that old card.
                        for (int k = j; !isCardsChanged && k < cardsPoolReversed.Count; k++)
                        {
                            var card = Pop();
                        }

                        j++;
                        isCardsChanged = true;
                    }
                    else
                    {
                        Log.E("Something wrong while updating tableaus...");
                    }
                }

                // The view is asked to refresh its cards once per update, with the given update
                // type.
                View.SheduleCardsUpdate(updateTupe);
            }
        }

        protected virtual void Push(CardViewMediator card)
        {
            // Parenting to the current top card nests each card under the one below it.
            var parent = cardsPool.Any() ? cardsPool.First().GetRectTransform() : View.transform;
            card.SetParent(parent);
            cardsPool.Push(card);
            card.TableauOwner = Id;
        }

        protected virtual CardViewMediator Pop()
        {
            if (!cardsPool.Any())
            {
                return null;
            }

            var card = cardsPool.Pop();

            // Surprise cards move to the enclosing canvas instead of losing their parent;
            // TableauOwner -1 marks a card that belongs to no pile.
            if (!card.IsSurprizeCard)
            {
                card.SetParent(null);
            }
            else
            {
                card.SetParent(View.GetComponentInParent<Canvas>().transform);
            }

            card.TableauOwner = -1;

            return card;
        }

        public override Vector3 GetVfxPoint()
        {
            return View.GetLastCardWorldCenter();
        }

        public CardViewMediator[] GetCardToShowHintEffectFrom(int startCard)
        {
            // Walks from the top: with top-first 7,5,3 and startCard 5 it returns 7,5. An id not
            // in the pile gives index -1 and an empty array.
            var startIndex = cardsPool.ToList().FindIndex(i => i.Id == startCard);
            var result = new List<CardViewMediator>();
            foreach (var card in cardsPool.Where((v, i) => i <= startIndex))
            {
                result.Add(card);
            }

            return result.ToArray();
        }

        public CardViewMediator[] GetCards()
        {
            // The array is in top-first order.
            return cardsPool.ToArray();
        }

        public virtual void SetIgnoreRaycast(bool ignore)
        {
            View.IgnoreRaycast(ignore);

            foreach (var cardViewMediator in cardsPool)
            {
                cardViewMediator.SetIgnoreRaycast(ignore);
            }
        }

        /// <summary>
        /// Must be called before OnStart and before selecting, since both read the desk.
        /// </summary>
        internal void BindDesk(IUserDeskModel desk)
        {
            this.desk = desk;
        }

        public CardViewMediator GetCardMediatorBuIndex(int cardIndexInTableau)
        {
            // Index 0 is the bottom card; an index at or past the count returns null.
            var cardsInPool = cardsPool.Reverse().ToList();
            if (cardsInPool.Count > 0 && cardIndexInTableau < cardsInPool.Count)
            {
                return cardsInPool[cardIndexInTableau];
            }
            else
            {
                return null;
            }
        }
    }
}
