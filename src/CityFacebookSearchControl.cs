/*
 * Facebook friend picker that loads the player's friends and invitable friends through two Graph
 * API requests, merges both into one list and shows them filtered by the search text. Rows are
 * CityFacebookFriendControl instances fed with Info objects. Row selections come back through
 * listView.onObjectSelected and are tracked in _selectedItems, which drives the send button's
 * count label. Sending passes the selected ids to FB.AppRequest in batches of at most 50.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class CityFacebookSearchControl : Control
    {
        public TextMeshProUGUI title;
        public ButtonController exitButton;
        public InputFieldController inputField;
        public ButtonController selectAll;
        public ButtonController sendInvites;
        public Text placeholder;
        public ListView listView;

        private List<FacebookFriendData> _selectedItems = new List<FacebookFriendData>();
        private List<object> _friendList = new List<object>();

        private bool _hasFriends;
        private bool _hasInvitableFriends;

        protected override void Start()
        {
            base.Start();

            // List
            FB.API("/me/friends?fields=name,picture&offset=0&limit=1000", HttpMethod.GET, OnFriendsCallback);
            // Each request asks for up to 1000 entries at offset 0, and both callbacks append to
            // the same _friendList.
            FB.API("/me/invitable_friends?fields=name,picture&offset=0&limit=1000", HttpMethod.GET, OnInvitableFriendsCallback);

            listView.onObjectSelected += OnItemSelected;

            // Inputfield
            inputField.onValueChanged.AddListener(FilterList);

            // Buttons
            exitButton.onClick.AddListener(OnExit);

            sendInvites.onClick.AddListener(OnSendInvites);
            selectAll.onClick.AddListener(OnSelectAll);

            selectAll.text = Game.instance.text.GetText("social_select_all");
            sendInvites.text = string.Format(Game.instance.text.GetText("social_send"), 0);
            sendInvites.interactable = false;
            placeholder.text = Game.instance.text.GetText("social_search_friends");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // List
            listView.onObjectSelected -= OnItemSelected;

            // Inputfield
            inputField.onValueChanged.RemoveListener(FilterList);

            // Buttons
            exitButton.onClick.RemoveListener(OnExit);

            sendInvites.onClick.RemoveListener(OnSendInvites);
            selectAll.onClick.RemoveListener(OnSelectAll);
        }

        private void OnFriendsCallback(IResult response)
        {
            _hasFriends = true;
            ParseFriends(response);
            // FilterList is called after each response but returns early until both flags are set,
            // so the list is first filled once both sets of friends are parsed.
            FilterList(null);
        }

        private void OnInvitableFriendsCallback(IResult response)
        {
            _hasInvitableFriends = true;
            ParseFriends(response);
            FilterList(null);
        }

        private void ParseFriends(IResult response)
        {
            // A failure anywhere in the parse is swallowed: entries added before it stay in
            // _friendList and the rest of that response is skipped.
            try
            {
                var json = MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;

                foreach (var d in json["data"] as List<object>)
                {
                    var user = d as Dictionary<string, object>;
                    _friendList.Add(new FacebookFriendData(System.Convert.ToString(user["id"]), user["name"] as string, ((user["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string));
                }
            }
            catch (System.Exception) { }

        }

        private void OnItemSelected()
        {
            var selectedObj = (listView.SelectedObject as CityFacebookFriendControl.Info).friendData;

            // Selecting an already tracked friend removes it, so the handler acts as a toggle; a
            // removal also re-enables selectAll, which OnSelectAll disables.
            if (!_selectedItems.Contains(selectedObj))
            {
                _selectedItems.Add(selectedObj);
            }
            else
            {
                _selectedItems.Remove(selectedObj);
                selectAll.interactable = true;
            }

            sendInvites.text = string.Format(Game.instance.text.GetText("social_send"), _selectedItems.Count);
            sendInvites.interactable = _selectedItems.Count > 0;
        }

        private void FilterList(string value)
        {
            if (!_hasFriends || !_hasInvitableFriends)
            {
                return;
            }

            // The rows are rebuilt from scratch. The search text comes from the field itself,
            // lowercased to compare with nameLC, so an empty search matches every name. index
            // counts only matches, so the alternating row materials stay in step after filtering.
            listView.DeleteAll();

            var searchText = inputField.text.ToLower();
            var index = 0;

            foreach (FacebookFriendData fb in _friendList)
            {
                if (fb.nameLC.Contains(searchText))
                {
                    listView.AddItem(new CityFacebookFriendControl.Info(fb, index));
                    index++;
                }
            }
        }

        private void OnSendInvites()
        {
            // Example: with 120 selected, this call sends the first 50 ids, then _selectedItems is
            // cut to the remaining 70 and the method calls itself, sending 50 more and then the
            // last 20. Only that last batch has isLastBatch set, so only its callback closes the
            // popups.
            var fbIds = _selectedItems.Select(x => x.id).Take(50).ToArray();
            var isLastBatch = _selectedItems.Count <= 50;

            FB.AppRequest(Game.instance.text.GetText("social_invitation"), fbIds, null, null, null, Game.instance.user.Id, Game.instance.text.GetText("social_select_friend"), fb =>
            {
                if (isLastBatch)
                {
                    WindowManager.instance.RemovePopupWindow();
                    // The popup window stack is popped twice.
                    WindowManager.instance.RemovePopupWindow();
                }
            }
            );

            if (_selectedItems.Count > 50)
            {
                _selectedItems = _selectedItems.Skip(50).ToList();
                OnSendInvites();
            }
        }

        private void OnSelectAll()
        {
            foreach (CityFacebookFriendControl.Info item in listView.Items)
            {
                // Items not yet selected or tracked are assigned as the list's SelectedObject, the
                // property OnItemSelected reads. Every item is then marked selected, and
                // forceUpdate makes its row redraw the checkmark.
                if (!item.isSelected && !_selectedItems.Contains(item.friendData))
                {
                    listView.SelectedObject = item;
                }

                item.isSelected = true;
                item.forceUpdate.Fire();
            }

            selectAll.interactable = false;
        }

        private void OnExit()
        {
            WindowManager.instance.RemovePopupWindow();
        }
    }
}
