/*
 * Binds one card view to a card in a desk model: the mediator reads the card's state from
 * Desk.Cards[Id], redraws sprites from the visual collection when the desk reports an update for
 * that Id, and forwards the view's pointer and drag events. It also turns view changes into
 * callbacks. Moves are republished through IsMoveAnimating, opening a covered tableau card raises
 * CardOppened, a card drawn in a foundation raises CardUpdatedOnDesck, and surprise cards report
 * their bonus. Desk, Id and the visual collection have to be set before OnStart or UpdateView.
 */
using System;
using static Assets.Scripts.SKLoaderInstaller;
using Assets.Scripts.WebApi;
using Helper;
using Model;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using View;

namespace Mediator
{
    public class CardViewMediator : RuntimeMediator<CardView>
    {
        /// <summary>
        /// Raised from UpdateView with the view's world position whenever the card's owner tableau
        /// is a foundation.
        /// </summary>
        public Action<Vector3> CardUpdatedOnDesck;

        public Action<Vector3> CardOppened;

        /// <summary>
        /// Emits this mediator each time the view's move-animation flag changes; subscribers read
        /// IsAnimating to tell a start from an end.
        /// </summary>
        public IObservable<CardViewMediator> IsMoveAnimating;
        /// <summary>
        /// Called at most once: UpdateView invokes it when an opened surprise card is drawn and
        /// then clears it.
        /// </summary>
        public Action SurprizeCardOppened;
        public Action<SurprizeCardTypes, int> SurpriseCollected;
        protected Subject<CardViewMediator> isMoveAnimating;
        private CardsVisualCollection _visualCollection;
        private ResourcesModel _resources;
        private int SurprizeBonusAmount;
        private SurprizeCardTypes SurprizeBonusType;

        public CardViewMediator(CardView view) : base(view)
        {
            // -1 marks a card with no tableau yet; the FrontSide handler in OnStart ignores face
            // changes until an owner is assigned.
            TableauOwner = -1;
            isMoveAnimating = new Subject<CardViewMediator>();
            IsMoveAnimating = isMoveAnimating;

            // Skip(1) ignores the first value the view's flag emits, so only later changes are
            // republished; the subscription is disposed in OnDestroy.
            DisposeAtDestroy(View.IsMoveAnimating.Skip(1).Subscribe(isMoveing => { isMoveAnimating.OnNext(this); }));
        }

        /// <summary>
        /// The pointer and drag events keep no handlers of their own: adding or removing goes
        /// straight to the view's event, so handlers live on the view.
        /// </summary>
        public event Action PointerEnter
        {
            add => View.PointerEnter += value;
            remove => View.PointerEnter -= value;
        }

        public event Action PointerExit
        {
            add => View.PointerExit += value;
            remove => View.PointerExit -= value;
        }

        public event Action PointerDown
        {
            add => View.PointerDown += value;
            remove => View.PointerDown -= value;
        }

        public event Action PointerUp
        {
            add => View.PointerUp += value;
            remove => View.PointerUp -= value;
        }

        public event Action<BaseEventData> BeginDrag
        {
            add => View.BeginDrag += value;
            remove => View.BeginDrag -= value;
        }

        public event Action<BaseEventData> EndDrag
        {
            add => View.EndDrag += value;
            remove => View.EndDrag -= value;
        }

        public event Action<BaseEventData> Drag
        {
            add => View.Drag += value;
            remove => View.Drag -= value;
        }

        public event Action<BaseEventData> Drop
        {
            add => View.Drop += value;
            remove => View.Drop -= value;
        }

        public event Action<BaseEventData> SingleTap
        {
            add => View.SingleTap += value;
            remove => View.SingleTap -= value;
        }

        public bool IsSurprizeCard
        {
            get => View.IsSurpriseCard;
            set => View.IsSurpriseCard = value;
        }

        public bool IsAnimating => View != null ? View.IsMoveAnimating.Value : false;
        public int TableauOwner { get; set; }

        public int Id { get; set; }
        public IUserDeskModel Desk { get; set; }

        public void BindDesk(IUserDeskModel desk)
        {
            Desk = desk;
        }

        /// <summary>
        /// These state properties look the card up in Desk.Cards by Id on every read, so they need
        /// Desk bound and a valid Id.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                var card = Desk.Cards[Id];
                return card.IsOpened;
            }
        }

        public bool IsOpenedFromStart
        {
            get
            {
                var card = Desk.Cards[Id];
                return card.isOpenedFromStart;
            }
        }

        public CardRanks Rank
        {
            get
            {
                var card = Desk.Cards[Id];
                return card.Rank;
            }
        }

        public bool IsViewOpened
        {
            get
            {
                if (View == null)
                {
                    return false;
                }

                return View.IsFrontSide;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Only update commands whose card Id matches this mediator are handled; the
            // subscription lives until OnDestroy.
            DisposeAtDestroy(Desk.CardUpdateObserver.Where(c => c.runtimeCardInfo.Id == Id)
                .Subscribe(command => { CardUpdated(command); }));

            var card = Desk.Cards[Id];
            // Bonus type and amount are copied once here, into both the view and the fields that
            // PrizeUpdated sends.
            View.BonusType = SurprizeBonusType = card.BonusType;
            View.BonusAmount = SurprizeBonusAmount = card.BonusAmmount;
            // On each face change the card counts as newly opened only if it is not a surprise
            // card, is open in the model, was closed at the start and sits in a tableau other than
            // waste, foundation or stock.
            DisposeAtDestroy(View.FrontSide.Subscribe(b =>
            {
                if (TableauOwner < 0)
                {
                    return;
                }

                if (!IsSurprizeCard && IsOpened && !IsOpenedFromStart && Desk.Tableaus[TableauOwner].type !=
                    TableauType.Waste && Desk.Tableaus[TableauOwner].type != TableauType.Foundation &&
                    Desk.Tableaus[TableauOwner].type != TableauType.Stock && CardOppened != null)
                {
                    CardOppened(View.transform.position);
                }
            }));
            // The view calls PrizeUpdated when the surprise prize is taken; the bonus sent is the
            // one copied above, not a fresh read of the desk.
            View.PrizeUpdated = () =>
            {
                if (SurpriseCollected != null)
                {
                    SurpriseCollected(SurprizeBonusType, SurprizeBonusAmount);
                }
            };

            // This handler is removed at destroy; it reports a tap only while the card sits in a stock
            // pile.
            Action stockClick = () =>
            {
                if (Desk.Tableaus[TableauOwner].type != TableauType.Stock)
                    return;

                // The report carries the match id, owner tableau, rank and suit names, open state,
                // seconds since level load and the current move index.
                var stockCard = Desk.Cards[Id];
                DiContainer.Resolve<SkReportingService>().GameplayStockClick(DiContainer.Resolve<MultiplayerModel>().CurrentMatchId, stockCard.OwnerId, 
                    stockCard.Rank.ToString(), stockCard.Suit.ToString(), stockCard.IsOpened, Time.timeSinceLevelLoad,
                    MoveIndexerHelper.Index);
            };
            PointerDown += stockClick;
            DisposeAtDestroy(Disposable.Create(() => PointerDown -= stockClick));
        }

        /// <summary>
        /// A view that came with a bound ResourcesModel goes back to it; otherwise, as for the card
        /// OpponentFoundationMediator creates, its GameObject is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (_resources != null)
            {
                _resources.ReleaseView(View);
            }
            else
            {
                UnityEngine.Object.Destroy(View.gameObject);
            }
        }

        private void CardUpdated(CardUpdateCommand cardUpdateCommand)
        {
            UpdateView(cardUpdateCommand);
        }

        public void Translate(Vector2 direction)
        {
            View.Translate(direction);
        }

        public void SetParent(Transform parent)
        {
            View.SetParentTableau(parent, true);
            SetSelected(false);
        }

        public void Show()
        {
            View.Show();
        }

        public void Hide()
        {
            View.Hide();
        }

        public RectTransform GetRectTransform()
        {
            return View.GetRectTransform();
        }

        public void SetSelected(bool isSelected)
        {
        }

        public void SetIgnoreRaycast(bool ignore)
        {
            View.IgnoreRaycast(ignore);
        }

        /// <summary>
        /// Redraws from the desk card rather than from the command, which serves only as a trigger.
        /// </summary>
        public void UpdateView(CardUpdateCommand cardUpdateCommand = null)
        {
            var card = Desk.Cards[Id];

            View.IsFrontSide = card.IsOpened;

            if (card.IsSurprize)
            {
                // An opened surprise card stops catching raycasts and fires SurprizeCardOppened,
                // which is then cleared so later updates do not fire it again.
                if (card.IsOpened)
                {
                    View.IgnoreRaycast(true);

                    if (SurprizeCardOppened != null)
                    {
                        SurprizeCardOppened();
                    }

                    SurprizeCardOppened = null;
                }

                // Surprise cards use the surprise back or front plus a prize sprite, and the view
                // is handed a callback that hides it.
                View.SetSurpriseCardSprite(
                    !card.IsOpened ? _visualCollection.SurprizeCardsShirt : _visualCollection.SurprizeCardsFront,
                    _visualCollection.GetSpriteForPrize(card.BonusType), () => { View.Hide(); });
            }
            else
            {
                View.SetCardSprite(card.IsOpened
                    ? _visualCollection.GetSpriteFor(card.Suit, card.Rank)
                    : _visualCollection.collecionCardsShirt);
            }
            if (Desk != null && Desk.Tableaus[card.OwnerId].type == TableauType.Foundation)
            {
                if (CardUpdatedOnDesck != null)
                {
                    CardUpdatedOnDesck(View.transform.position);
                }
            }

            // Scale and local z are reset on every update, so scaling or depth left from a
            // previous move does not persist.
            View.transform.localScale = Vector3.one;
            View.transform.localPosition = new Vector3(View.transform.localPosition.x, View.transform.localPosition.y,
                0);
        }

        /// <summary>
        /// Changes only the sprite, from the given card info, without touching Desk, surprise state
        /// or callbacks, so it works for a mediator that has no desk bound.
        /// </summary>
        public void UpdateViewFrom(RuntimeCardInfo card, ECardUpdate type = ECardUpdate.Default)
        {
            View.SetCardSprite(card.IsOpened
                ? _visualCollection.GetSpriteFor(card.Suit, card.Rank)
                : _visualCollection.collecionCardsShirt);
        }

        public void PlayCantAutoDrag()
        {
            View.PlayCantAutoDragAnimation();
        }

        /// <summary>
        /// SizeRatio is the back sprite's height over width, e.g. a 300 by 200 rect gives 1.5; call
        /// this before UpdateView, which draws from this collection.
        /// </summary>
        public void SetVisualCollection(CardsVisualCollection defaultDeck)
        {
            _visualCollection = defaultDeck;
            View.SizeRatio = _visualCollection.collecionCardsShirt.rect.height /
                             _visualCollection.collecionCardsShirt.rect.width;
        }
    }
}
