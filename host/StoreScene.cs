// Host part standing in for the store overlay prefab and the welcome bonus popup of the Unity
// project (prefab files and inspector wiring that are not in the first commit): builds the store
// prefab PlatformMain instantiates, and puts the welcome bonus popup under PlatformMain.
using System;
using Assets.Platform;
using Assets.Platform.StoreComponent.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class StoreScene
    {
        public const int ItemSlots = 6;

        /// <summary>Called by the loader scene's builder with its PlatformMain, before the scene awakes.</summary>
        public static void Setup(PlatformMain platformMain)
        {
            Set(platformMain, "prefabStore", BuildStorePrefab());
            BuildWelcomeBonus(platformMain.transform);
        }

        /// <summary>StoreHolder and PurchaserInitializer on the root; the hidden Store window below.</summary>
        public static GameObject BuildStorePrefab()
        {
            var root = Placeholders.NewPrefab("Prefab_Store");
            var holder = root.AddComponent<StoreHolder>();
            root.AddComponent<PurchaserInitializer>();

            var window = Child(root.transform, "Store");
            window.SetActive(false);
            var store = window.AddComponent<Store>();
            var icons = new Sprite[ItemSlots];
            for (int i = 0; i < icons.Length; i++) icons[i] = Blank<Sprite>("coins_icon_" + i);
            Set(store, "itemCoinIcons", icons);
            Set(store, "storeTitleLabel", Child(window.transform, "Title").AddComponent<Text>());
            Scenes.Call(Child(window.transform, "StoreCloseButton").AddComponent<Button>(), store, nameof(Store.CloseDialog));

            // StoreHolder swaps this placeholder label for the script it names (a MonoScript in Unity).
            var money = Child(window.transform, "MoneyCount");
            money.AddComponent<StoreMoneyCountLabel>();
            Child(money.transform, "Label").AddComponent<Text>();
            var script = Blank<TextAsset>("StoreMoneyCountLabelKS");
            Set(holder, "moneyCountScript", script);
            Set(holder, "notificationToggle", Child(window.transform, "NotificationsToggle").AddComponent<Toggle>());

            var layout = Child(window.transform, "Items");
            layout.AddComponent<Animator>();
            layout.AddComponent<StoreItemLayout>();
            for (int i = 0; i < ItemSlots; i++)
            {
                // The whole slot is the buy button.
                var slot = Child(layout.transform, "StoreItem" + i);
                slot.AddComponent<Animator>();
                var item = slot.AddComponent<StoreItem>();
                Scenes.Call(slot.AddComponent<Button>(), item, nameof(StoreItem.BuyItem));
            }

            var bonus = Child(window.transform, "StoreBonus");
            bonus.AddComponent<Animator>();
            Set(bonus.AddComponent<BonusView>(), "collectButton", Child(bonus.transform, "StoreBonusCollectButton").AddComponent<Button>());
            Placeholders.Fill(root);
            return root;
        }

        /// <summary>The popup's canvas starts hidden; WelcomeBonusView shows it when a bonus is ready.</summary>
        static void BuildWelcomeBonus(Transform parent)
        {
            var go = Child(parent, "WelcomeBonus");
            var view = go.AddComponent<WelcomeBonusView>();
            var popup = Child(go.transform, "Popup");
            popup.SetActive(false);
            Set(view, "_popupCanvas", popup.AddComponent<CanvasGroup>());
            Set(view, "_collectButton", Child(popup.transform, "WelcomeCollectButton").AddComponent<Button>());
            Set(view, "_bonusAmountFade", Child(popup.transform, "AmountFade").AddComponent<Text>());
            Set(view, "_bonusAmount", Child(popup.transform, "Amount").AddComponent<TMPro.TextMeshProUGUI>());
            Placeholders.Fill(go);
        }

        static GameObject Child(Transform parent, string name) => Scenes.Ui(name, parent);

        static void Set(object target, string field, object value) => Scenes.Set(target, field, value);

        static T Blank<T>(string name) where T : UnityEngine.Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }
    }
}
