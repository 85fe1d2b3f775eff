/*
 * Shows the top card of one foundation, chosen by Id, through a single card mediator created in
 * OnStart. BindDesk supplies the card lookup and a filtered stream of tableau updates, and each
 * update shows or hides that card. The opponent overload also lets OnStart draw the current top
 * card at once. For this, BindDesk and the ResourcesModel binding must come before OnStart.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using Model;
using View;

namespace Mediator
{
    public class OpponentFoundationMediator : RuntimeMediator<OpponentFoundationView>
    {
        private CardViewMediator myCard;
        private ResourcesModel resources;

        private Dictionary<int, RuntimeCardInfo> cardsBuf;

        private IOpponentDeskModel _opponentDesk;

        public OpponentFoundationMediator(OpponentFoundationView view) : base(view)
        {
        }

        public int Id { get; set; }

        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is ResourcesModel)
            {
                resources = model as ResourcesModel;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // This card mediator is never bound to a desk or models; it is driven only through
            // Show, Hide and UpdateViewFrom, which do not read Desk, and its OnDestroy destroys
            // the GameObject.
            myCard =
                MediatorFactory.InitMediatorForView<CardViewMediator, CardView>(resources.NewView<CardView>(),
                    View.GetRoot());
            myCard.SetVisualCollection(resources.DefaultDeck);
            UpdateView(null);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            myCard.OnDestroy();
        }

        private void UpdateView(TableuUpdateCommand t)
        {
            if (t == null)
            {
                if (_opponentDesk != null)
                {
                    // FirstOrDefault returns a default pair with a null Value when no foundation
                    // has this Id, which the null check below handles.
                    var foundationTableau = _opponentDesk.Foundations.FirstOrDefault(f => f.Value.tableauId == Id);
                    var tableauInfo = foundationTableau.Value;
                    // The top card is the last id in the list, looked up in cardsBuf; an empty
                    // foundation leaves the card as it is.
                    if (tableauInfo != null && tableauInfo.cards != null && tableauInfo.cards.Count > 0)
                    {
                        myCard.Show();
                        myCard.UpdateViewFrom(
                            cardsBuf[tableauInfo.cards[tableauInfo.cards.Count - 1]],
                            ECardUpdate.Default);
                    }
                }
            }
            else
            {
                var cards = t.runtimeTableauInfo.cards;
                if (cards.Count == 0)
                {
                    myCard.Hide();
                }
                else
                {
                    myCard.Show();
                    myCard.UpdateViewFrom(cardsBuf[cards[cards.Count - 1]], ECardUpdate.Default);
                }
            }

            View.SheduleCardsUpdate(ETableauUpdate.Default);
        }

        public void BindDesk(IOpponentDeskModel opponentDesk)
        {
            _opponentDesk = opponentDesk;
            cardsBuf = opponentDesk.Cards;
            // The filter reads Id when each update arrives, so Id can be set after binding as long
            // as it is set before updates come.
            DisposeAtDestroy(opponentDesk.TableauUpdateObserver
                .Where(t => t.runtimeTableauInfo.tableauId == Id).Subscribe(UpdateView));
        }

        public void BindDesk(IUserDeskModel userDesk)
        {
            cardsBuf = userDesk.Cards;
            DisposeAtDestroy(userDesk.TableauUpdateObserver
                .Where(t => t.runtimeTableauInfo.tableauId == Id).Subscribe(UpdateView));
        }
    }
}
