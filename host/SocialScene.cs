// The leaderboard and Facebook parts of the scenes (Unity's part: what their prefab and scene files wire).
// WireOverlays completes PlatformMain's overlay prefabs (connect popup, top list, prizes table, win popup,
// invite popup, their list item prefabs and buttons); WireLobby adds the lobby's leaderboard button and
// badge, the joined friends view and the button that opens the invite popup.
using System;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.Facebook.Scripts.View;
using Assets.Platform.InviteFriends.Scripts.View;
using Assets.Platform.LeaderBoard.Scripts.View;
using Assets.Platform.LeaderboardBadge.Scripts;
using Assets.Platform.LeaderboardsBadge.Scripts;
using Assets.Platform.WebApi.Core;
using Assets.PlatformLocalAssets.Leaderboards;
using Assets.Scripts.View.Windows.Locations;
using RenbeVik.InfinityScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class SocialScene
    {
        // Stands in for Zenject's auto-injecter on list item prefabs: a row cloned by a scroll view gets
        // its [Inject] fields from the platform container before it is reloaded.
        public class RowInjector : MonoBehaviour
        {
            void Awake()
            {
                foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true))
                    PlatformInstaller.DiContainer.Inject(b);
            }
        }

        public static void WireOverlays(PlatformMain main)
        {
            // Friends' pictures come from the server stand-in's avatar images.
            Facebook.Unity.FB.PictureUrlFormat = WebApiConfig.Instance.ApiUrl + "users/avatar/{0}";
            Scenes.Set(main, "prefabFaceBook", FaceBookPrefab());
            Scenes.Set(main, "prefabLeaderBoard", LeaderBoardPrefab());
            Scenes.Set(main, "prefabInviteFriends", InviteFriendsPrefab());
        }

        static GameObject FaceBookPrefab()
        {
            var prefab = Placeholders.NewPrefab("FaceBookHolder");
            var holder = prefab.AddComponent<FaceBookHolder>();
            var popup = Ui<ConnectToFBPopup>("ConnectToFBPopup", prefab.transform, false);
            Tap("LoginWithFacebookButton", popup.transform, popup.OnLoginPressed);
            Tap("CloseConnectToFBButton", popup.transform, holder.OnCloseConnectToFaceBookPopupPressed);
            Scenes.Set(holder, "connectToFbPopup", popup);
            Placeholders.Fill(prefab);
            return prefab;
        }

        static GameObject LeaderBoardPrefab()
        {
            var prefab = Placeholders.NewPrefab("LeaderBoardHolder");
            var holder = prefab.AddComponent<LeaderBoardHolder>();
            var topList = Ui<TopListView>("TopListView", prefab.transform, false);
            Tap("CloseTopListButton", topList.transform, topList.OnCloseButtonPress);
            Scenes.Set(topList, "infinityScrollView", List<LeaderboardScoreItemView>("ScoresList", topList.transform));
            Scenes.Set(topList, "currentUserScorePanel", Ui<LeaderboardScoreItemView>("PlayerScoreRow", topList.transform));

            // TopListView finds the prizes table among its children.
            var prizes = Ui<PrizesTable>("PrizesTable", topList.transform);
            var content = Ui<RectTransform>("PrizesContent", prizes.transform);
            Scenes.Set(prizes, "content", content);
            var prizeRow = Row<PrizeItemKSView>();
            Scenes.Set(prizeRow.GetComponent<PrizeItemKSView>(), "cups", Cups());
            Scenes.Set(prizes, "infinityScrollView", List("PrizesList", content.transform, prizeRow));
            var viewPrizes = Ui<ViewPrizesButton>("ViewPrizesButton", topList.transform);
            Tap(viewPrizes.gameObject.AddComponent<Button>(), prizes.OnShowHideTable);
            Scenes.Set(prizes, "viewPrizesButton", viewPrizes);
            Tap("ClosePrizesButton", content.transform, prizes.OnShowHideTable);

            var win = Ui<WinLostPopupKS>("WinLostPopup", prefab.transform, false);
            win.gameObject.AddComponent<PopupGenericAnimation>();
            Scenes.Set(win, "cups", Cups());
            Scenes.Set(holder, "topList", topList);
            Scenes.Set(holder, "winLostPopup", win.gameObject);
            Scenes.Set(holder, "closeWinLosePopup", Tap("CloseWinPopupButton", win.transform, null));
            Scenes.Set(holder, "collectPrizeWinLosePopup", Tap("CollectPrizeButton", win.transform, null));
            Scenes.Set(holder, "_bragAboutWinToggle", Ui<Toggle>("ShareWinToggle", win.transform));
            Placeholders.Fill(prefab);
            return prefab;
        }

        static GameObject InviteFriendsPrefab()
        {
            var prefab = Placeholders.NewPrefab("InviteFriendsHolder");
            var holder = prefab.AddComponent<InviteFriendsHolder>();
            var content = Ui<RectTransform>("InviteFriendsContent", prefab.transform, false).transform;
            Scenes.Set(holder, "_content", content.gameObject);
            Scenes.Set(holder, "_buttonClose", Tap("CloseInviteFriendsButton", content, null));
            Scenes.Set(holder, "_buttonInvite", Tap("InviteButton", content, null));
            Scenes.Set(holder, "_selectAllToggle", Ui<Toggle>("SelectAllToggle", content));
            Scenes.Set(holder, "_searchBarText", Ui<InputField>("SearchBar", content));
            Scenes.Set(holder, "_titleText", Ui<TextMeshProUGUI>("InviteTitle", content));
            Scenes.Set(holder, "_descriptionText", Ui<Text>("InviteDescription", content));
            Scenes.Set(holder, "_selectedFriendsText", Ui<Text>("SelectedFriends", content));
            Scenes.Set(holder, "_noFriends", Ui<RectTransform>("NoFriends", content, false).gameObject);
            Scenes.Set(holder, "_infinityScrollView", List<InviteFriendsListItemView>("FriendsList", content));
            Placeholders.Fill(prefab);
            return prefab;
        }

        public static void WireLobby(GameObject lobbyWindow)
        {
            var lobby = lobbyWindow.GetComponent<LobbyWindow>();
            var button = Ui<Button>("LeaderboardButton", lobby.transform);
            button.gameObject.AddComponent<LeaderboardButton>();
            Scenes.Set(lobby, "leaderboardButton", button.GetComponent<LeaderboardButton>());

            var joined = Ui<FBJoinedFriendsView>("FBJoinedFriendsView", lobby.transform);
            var container = Ui<RectTransform>("JoinedFriends", joined.transform).transform;
            Scenes.Set(joined, "_conatiner", container.gameObject);
            Scenes.Set(joined, "_claim", Tap("ClaimFriendsBonusButton", container, null));
            Scenes.Set(joined, "_infinityScrollView", List<JoinedFriendsListItemView>("JoinedFriendsList", container));
            Scenes.Set(lobby, "_fBJoinedFriendsView", joined.gameObject);

            // The badge: the player's place or the contest's time left, or a prompt to connect.
            var widget = Ui<LeaderBoardWidget>("LeaderBoardWidget", lobby.transform);
            var content = Ui<RectTransform>("LeaderboardBadge", widget.transform).transform;
            Scenes.Set(widget, "widgetContent", content.gameObject);
            Scenes.Set(widget, "youPlacePanel", Ui<YouPlacePanel>("YouPlacePanel", content));
            Scenes.Set(widget, "timeLeftPanel", Ui<TimerPanel>("TimerPanel", content));
            Scenes.Set(widget, "leaderboardsButton", new[] { Tap("LeaderboardBadgeButton", content, null) });
            var connect = Ui<RectTransform>("ConnectToFBPanel", widget.transform).transform;
            Scenes.Set(widget, "connectToFBPanel", connect.gameObject);
            Scenes.Set(widget, "connectToFBButton", Tap("ConnectToFBButton", connect, null));

            Tap("InviteFriendsPopupButton", lobby.transform, () => Object.FindObjectOfType<PlatformMain>().ShowInviteFriendsPopup());
        }

        static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static Button Tap(string name, Transform parent, Action onClick)
        {
            var button = Ui<Button>(name, parent);
            Ui<Text>("Text", button.transform).text = name;
            return Tap(button, onClick);
        }

        static Button Tap(Button button, Action onClick)
        {
            if (onClick != null) button.onClick.AddListener(() => onClick());
            return button;
        }

        // A list item prefab (not in any scene) whose clones get injected.
        static GameObject Row<T>() where T : InfinityBaseItem
        {
            var prefab = Placeholders.NewPrefab(typeof(T).Name);
            prefab.AddComponent<RowInjector>();
            prefab.AddComponent<T>();
            Placeholders.Fill(prefab);
            return prefab;
        }

        static InfinityScrollView List<T>(string name, Transform parent) where T : InfinityBaseItem => List(name, parent, Row<T>());

        static InfinityScrollView List(string name, Transform parent, GameObject row)
        {
            var list = Ui<InfinityScrollView>(name, parent);
            list.content = Ui<RectTransform>("Content", list.transform);
            list.itemPrefab = row;
            return list;
        }

        // The cup sprites for places 1, 2, 3 and the rest.
        static Sprite[] Cups() => new[] { new Sprite { name = "cup1" }, new Sprite { name = "cup2" }, new Sprite { name = "cup3" }, new Sprite { name = "cup" } };
    }
}
