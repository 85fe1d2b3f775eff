/*
 * Shared base for mini games. It holds the ticket id, the save key and the sharing strings given
 * to Init, a reactive info object that views observe, and Started and Finished events that
 * subclasses raise through the notify helpers. StartGame stores the ticket and calls the Begin
 * hook. Init must come before a subclass saves progress, because the save key is set only there.
 */
using System;
using UniRx;
using UnityEngine;

using Zenject;
using Assets.Platform.WebApi.DTO.MiniGames;

namespace Assets.Platform.MiniGames {
    public  class MiniGameBase<TInfoData> : MonoBehaviour where TInfoData:MiniGamesInfoData {
            
        /// <summary>
        /// Both events start with an empty handler, so they are non-null even with no subscribers.
        /// </summary>
        public event EventHandler Started = (sender, args) => { };

        public event EventHandler Finished = (sender,args) => { };

        /// <summary>
        /// Holds no value until a subclass sets one; members that write into Value need it set
        /// first.
        /// </summary>
        protected UniRx.ReactiveProperty<TInfoData> _infoData = new ReactiveProperty<TInfoData>();
        
        public IReadOnlyReactiveProperty<TInfoData> InfoData => _infoData;

        protected MultiBonusData BonusData { get; set; }

        protected String _fbLinkName;
        protected String _fbLinkdescription;
        protected String _fbLinkCaption;

        protected String _keyForGameSaveIdentification;

        protected string _tickedId;
        public void Init(string keyForGameSaveIdentification, String linkName, String linkdescription, String linkCaption)
        {
            _keyForGameSaveIdentification = keyForGameSaveIdentification;
            _fbLinkName = linkName;
            _fbLinkdescription = linkdescription;
            _fbLinkCaption = linkCaption;
        }
        public virtual void StartGame(string ticketId)
        {
            _tickedId = ticketId;
            Begin();
        }

        protected virtual void Begin()
        {
            
        }

        protected void NotifyAboutStart()
        {
            Started?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void NotifyAboutFinish()
        {
            Finished?.Invoke(this, EventArgs.Empty);

            
        }

        public void SetMultiBonusData(MultiBonusData data) {
            BonusData = data;


            // A null bonus is still stored, but the shown multiplier is left unchanged.
            if (data == null) {
                return;
            }
            
            var infoData = _infoData.Value;
            // A zero or negative multiplier is shown as 1.
            infoData.MultiBonus = BonusData.MultiBonus > 0 ? BonusData.MultiBonus : 1;
            _infoData.SetValueAndForceNotify(_infoData.Value);
        }
        
    }
    
    
    public class MiniGamesInfoData {
        public bool IsWon { get; set; }

        public decimal CoinsWon { get; set; }
        
        public double MultiBonus { get; set; }
        
        public int RoundsLeft { get; set; }

        public decimal TotalCoinsWon {
            // For example, 500 coins with a multiplier of 2 gives 1000.
            get => CoinsWon * (decimal)MultiBonus;
        }
    }
}
