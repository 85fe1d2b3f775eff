/*
 * Buys boosters with a completion callback and reports each booster's cost, SKU id and whether it
 * can be used.
 */
using System;
using Model;

namespace Core
{
    public interface IShopContext : IContextComponent
    {
        bool BuyBooster(BoosterType boosterType, Action<bool> purchaseComplete);
        
        float GetBoosterCost(BoosterType boosterType);
        
        string GetBoosterSkuId(BoosterType boosterType);
        bool CanUseBooster(BoosterType boosterType);
    }

}
