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
    /// <summary>
    /// Both entry points only build objects and set fields. WireOverlays fills three prefab fields
    /// of the given PlatformMain and sets the Facebook picture address. WireLobby needs lobbyWindow
    /// to carry a LobbyWindow component, since every later step hangs off lobby.transform.
    /// </summary>
    public static class SocialScene
    {
        // Stands in for Zenject's auto-injecter on list item prefabs: a row cloned by a scroll view gets
        // its [Inject] fields from the platform container before it is reloaded.
        public class RowInjector : MonoBehaviour
        {
            /// <summary>
            /// Runs when a clone of a row prefab awakes. The true argument also reaches inactive
            /// children, and the list includes this RowInjector itself, so it is injected along
            /// with the row's views.
            /// </summary>
            void Awake()
            {
                foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true))
                    PlatformInstaller.DiContainer.Inject(b);
            }
        }

        /// <summary>
        /// Each field name given to Set must match the PlatformMain field of that name, since
        /// fields are found by string.
        /// </summary>
        public static void WireOverlays(PlatformMain main)
        {
            // Friends' pictures come from the server stand-in's avatar images.
            Facebook.Unity.FB.PictureUrlFormat = WebApiConfig.Instance.ApiUrl + "users/avatar/{0}";
            Set(main, "prefabFaceBook", FaceBookPrefab());
            Set(main, "prefabLeaderBoard", LeaderBoardPrefab());
            Set(main, "prefabInviteFriends", InviteFriendsPrefab());
        }

        /// <summary>
        /// The connect popup starts inactive. Its login button calls the popup's own
        /// OnLoginPressed, while its close button calls the holder, so closing is handled one level
        /// up.
        /// </summary>
        static GameObject FaceBookPrefab()
        {
            var prefab = Placeholders.NewPrefab("FaceBookHolder");
            var holder = prefab.AddComponent<FaceBookHolder>();
            var popup = Ui<ConnectToFBPopup>("ConnectToFBPopup", prefab.transform, false);
            Tap("LoginWithFacebookButton", popup.transform, popup, "OnLoginPressed");
            Tap("CloseConnectToFBButton", popup.transform, holder, "OnCloseConnectToFaceBookPopupPressed");
            Set(holder, "connectToFbPopup", popup);
            Placeholders.Fill(prefab);
            return prefab;
        }

        static GameObject LeaderBoardPrefab()
        {
            var prefab = Placeholders.NewPrefab("LeaderBoardHolder");
            var holder = prefab.AddComponent<LeaderBoardHolder>();
            // The top list starts inactive. The prizes table, its content and the view-prizes
            // button are created active under it.
            var topList = Ui<TopListView>("TopListView", prefab.transform, false);
            Tap("CloseTopListButton", topList.transform, topList, "OnCloseButtonPress");
            Set(topList, "infinityScrollView", List<LeaderboardScoreItemView>("ScoresList", topList.transform));
            // The player's own row is a plain view, not a Row prefab, so it carries no RowInjector
            // and is never cloned by the scroll view.
            Set(topList, "currentUserScorePanel", Ui<LeaderboardScoreItemView>("PlayerScoreRow", topList.transform));

            // TopListView finds the prizes table among its children.
            var prizes = Ui<PrizesTable>("PrizesTable", topList.transform);
            var content = Ui<RectTransform>("PrizesContent", prizes.transform);
            Set(prizes, "content", content);
            // The prize row is built apart from List<T> so that its cups can be set on the prefab
            // before the scroll view gets it.
            var prizeRow = Row<PrizeItemKSView>();
            Set(prizeRow.GetComponent<PrizeItemKSView>(), "cups", Cups());
            // Beside the sliding panel, not in it: rows made while the panel is hidden must awake (be injected) at once.
            Set(prizes, "infinityScrollView", List("PrizesList", prizes.transform, prizeRow));
            var viewPrizes = Ui<ViewPrizesButton>("ViewPrizesButton", topList.transform);
            // This button and the close button inside the content both call OnShowHideTable, so
            // one method both opens and closes the table.
            Scenes.Call(viewPrizes.gameObject.AddComponent<Button>(), prizes, "OnShowHideTable");
            Set(prizes, "viewPrizesButton", viewPrizes);
            Tap("ClosePrizesButton", content.transform, prizes, "OnShowHideTable");

            var win = Ui<WinLostPopupKS>("WinLostPopup", prefab.transform, false);
            win.gameObject.AddComponent<PopupGenericAnimation>();
            Set(win, "cups", Cups());
            Set(holder, "topList", topList);
            Set(holder, "winLostPopup", win.gameObject);
            // These buttons are given no target, so Tap returns them with no listener from this
            // code; only the holder receives them.
            Set(holder, "closeWinLosePopup", Tap("CloseWinPopupButton", win.transform));
            Set(holder, "collectPrizeWinLosePopup", Tap("CollectPrizeButton", win.transform));
            Set(holder, "_bragAboutWinToggle", Ui<Toggle>("ShareWinToggle", win.transform));
            Placeholders.Fill(prefab);
            return prefab;
        }

        static GameObject InviteFriendsPrefab()
        {
            var prefab = Placeholders.NewPrefab("InviteFriendsHolder");
            var holder = prefab.AddComponent<InviteFriendsHolder>();
            // Everything in the invite popup lives under one content object that starts inactive,
            // as does the no-friends marker, so both stay hidden until turned on.
            var content = Ui<RectTransform>("InviteFriendsContent", prefab.transform, false).transform;
            Set(holder, "_content", content.gameObject);
            Set(holder, "_buttonClose", Tap("CloseInviteFriendsButton", content));
            Set(holder, "_buttonInvite", Tap("InviteButton", content));
            Set(holder, "_selectAllToggle", Ui<Toggle>("SelectAllToggle", content));
            Set(holder, "_searchBarText", Ui<InputField>("SearchBar", content));
            Set(holder, "_titleText", Ui<TextMeshProUGUI>("InviteTitle", content));
            Set(holder, "_descriptionText", Ui<Text>("InviteDescription", content));
            Set(holder, "_selectedFriendsText", Ui<Text>("SelectedFriends", content));
            Set(holder, "_noFriends", Ui<RectTransform>("NoFriends", content, false).gameObject);
            Set(holder, "_infinityScrollView", List<InviteFriendsListItemView>("FriendsList", content));
            Placeholders.Fill(prefab);
            return prefab;
        }

        /// <summary>
        /// GetComponent gives null when lobbyWindow has no LobbyWindow, and the next line then
        /// throws on lobby.transform.
        /// </summary>
        public static void WireLobby(GameObject lobbyWindow)
        {
            var lobby = lobbyWindow.GetComponent<LobbyWindow>();
            var button = Ui<Button>("LeaderboardButton", lobby.transform);
            // LeaderboardButton is added beside the Button and then fetched back, so the lobby
            // field holds the component on that same object.
            button.gameObject.AddComponent<LeaderboardButton>();
            Set(lobby, "leaderboardButton", button.GetComponent<LeaderboardButton>());

            var joined = Ui<FBJoinedFriendsView>("FBJoinedFriendsView", lobby.transform);
            var container = Ui<RectTransform>("JoinedFriends", joined.transform).transform;
            Set(joined, "_conatiner", container.gameObject);
            Set(joined, "_claim", Tap("ClaimFriendsBonusButton", container));
            Set(joined, "_infinityScrollView", List<JoinedFriendsListItemView>("JoinedFriendsList", container));
            Set(lobby, "_fBJoinedFriendsView", joined.gameObject);

            // The badge: the player's place or the contest's time left, or a prompt to connect.
            var widget = Ui<LeaderBoardWidget>("LeaderBoardWidget", lobby.transform);
            var content = Ui<RectTransform>("LeaderboardBadge", widget.transform).transform;
            Set(widget, "widgetContent", content.gameObject);
            Set(widget, "youPlacePanel", Ui<YouPlacePanel>("YouPlacePanel", content));
            Set(widget, "timeLeftPanel", Ui<TimerPanel>("TimerPanel", content));
            // The widget takes an array of buttons; here it holds one.
            Set(widget, "leaderboardsButton", new[] { Tap("LeaderboardBadgeButton", content) });
            var connect = Ui<RectTransform>("ConnectToFBPanel", widget.transform).transform;
            Set(widget, "connectToFBPanel", connect.gameObject);
            Set(widget, "connectToFBButton", Tap("ConnectToFBButton", connect));

            // PlatformMain is looked up at each click, not at wiring time, so the listener reaches
            // whichever instance exists when the button is pressed.
            Tap("InviteFriendsPopupButton", lobby.transform).onClick.AddListener(() => Object.FindObjectOfType<PlatformMain>().ShowInviteFriendsPopup());
        }

        // Sets a serialized field, as the prefab or scene file would.
        static void Set(object target, string field, object value) => Scenes.Set(target, field, value);

        /// <summary>
        /// Every UI object is a new GameObject with a RectTransform, parented without keeping its
        /// world position, so its local values stay at their defaults. The GetComponent branch lets
        /// T be RectTransform, which AddComponent could not add a second time.
        /// </summary>
        static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            // Activity is set before T is added: a component added to an object that is inactive
            // in the hierarchy gets no Awake until the object becomes active.
            go.SetActive(active);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// Each button gets a Text child labelled with the button's own name. The method is used
        /// only when a target is given, and Scenes.Call's result is returned as the button.
        /// </summary>
        static Button Tap(string name, Transform parent, Component target = null, string method = null)
        {
            var button = Ui<Button>(name, parent);
            Ui<Text>("Text", button.transform).text = name;
            return target == null ? button : Scenes.Call(button, target, method);
        }

        // A list item prefab (not in any scene) whose clones get injected.
        static GameObject Row<T>() where T : InfinityBaseItem
        {
            // The prefab is named after the view type, for example PrizeItemKSView. Fill runs
            // last, after the injector and the view are on it.
            var prefab = Placeholders.NewPrefab(typeof(T).Name);
            prefab.AddComponent<RowInjector>();
            prefab.AddComponent<T>();
            Placeholders.Fill(prefab);
            return prefab;
        }

        /// <summary>
        /// Each call builds a fresh row prefab, so no two lists share one.
        /// </summary>
        internal static InfinityScrollView List<T>(string name, Transform parent) where T : InfinityBaseItem => List(name, parent, Row<T>());

        static InfinityScrollView List(string name, Transform parent, GameObject row)
        {
            // The scroll view gets its own active Content child and the row prefab to clone.
            var list = Ui<InfinityScrollView>(name, parent);
            list.content = Ui<RectTransform>("Content", list.transform);
            list.itemPrefab = row;
            return list;
        }

        // The cup sprites for places 1, 2, 3 and the rest.
        static Sprite[] Cups() => new[] { new Sprite { name = "cup1" }, new Sprite { name = "cup2" }, new Sprite { name = "cup3" }, new Sprite { name = "cup" } };
    }
}
