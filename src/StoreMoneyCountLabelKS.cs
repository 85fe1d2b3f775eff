/*
 * Shows the current user's coin balance in a child Text and keeps it current while enabled.
 * OnEnable subscribes to the users model's current user. It also attaches to the lobby coin
 * store's purchase event and the bonus manager's event, both of which ask the core context to
 * update the user profile. OnDisable undoes all three, so each enable pairs with one disable.
 */
using Assets.Platform.Common;
using Assets.Platform.StoreComponent.Scripts;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine;
using System;
using Assets.Platform.WebApi.Core;
using Assets.Scripts.WebApi.Models;
using Core;
using Model;
using System.Linq;
using UniRx;

public class StoreMoneyCountLabelKS : MonoBehaviour
{
    #region Fields    
    Text _moneyLbl;
    private PurchaserModel _purchaser;
    private IDisposable _usersProfileUpdater;
    private BonusManager _bonusManager;
    #endregion
    #region Awake
    private void Awake()
    {
        Debug.Log("<b>Store Money Count Label</b> was implemented  successfully".ToColorGreen());
        _moneyLbl = GetComponentInChildren<Text>();
        _bonusManager = Assets.Platform.PlatformInstaller.DiContainer.Resolve<BonusManager>();
    }

    #endregion

    #region Start/Exit
    private void OnEnable()
    {
        // The purchaser is looked up once from a PurchaserInitializer in a parent and kept for
        // later enables.
        if (_purchaser == null) _purchaser = GetComponentInParent<PurchaserInitializer>().StoresManager.GetStore(Store.LOBBY_COINS).Purchaser;
        CoreContext coreContext = FindObjectOfType<CoreContext>();
        UsersModel _usersModel = coreContext.Core.GetModel<UsersModel>();
        if (_usersProfileUpdater == null)
            _usersProfileUpdater = _usersModel.CurrentUser
            .Where(user => user != null && user.Wallet != null)
            .Subscribe(user =>
            {
                bool exist = user.Wallet.ContainsKey("coins");
                // With no coins key the label shows ###.
                _moneyLbl.text = exist ? TextTools.LongToStr((long)user.Wallet["coins"], false) : "###";
                
            });
        // Handlers are added on every enable, so OnDisable must remove them; otherwise a second
        // enable would call UpdateUserProfile twice per event.
        _purchaser.PurchaseSuccessfulCompleted += UserPurchaseSuccessfulCompleted;
        _bonusManager.BonusReceived += UserBonusReceived;
    }

    private void OnDisable()
    {
        _usersProfileUpdater.Dispose();
        _usersProfileUpdater = null;
        _purchaser.PurchaseSuccessfulCompleted -= UserPurchaseSuccessfulCompleted;
        _bonusManager.BonusReceived -= UserBonusReceived;
    }
    #endregion


    private void UserPurchaseSuccessfulCompleted(object sender, EventArgs e)
    {
        UpdateUserProfile();
    }

    private void UserBonusReceived(object sender, EventArgs e)
    {
        UpdateUserProfile();
    }

    void UpdateUserProfile()
    {
        CoreContext coreContext = FindObjectOfType<CoreContext>();
        coreContext.UpdateUserProfile();
    }
}
