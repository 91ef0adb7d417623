/*
 * Keeps a list view of neighbour cards in step with the user's city. RefreshItems removes stale
 * and empty-slot cards, adds missing members, sorts by level and restores the selection, then
 * appends one empty card per free slot. It runs at start and whenever the member list or free-slot
 * count changes. Selection changes are forwarded through onNeighbourCardSelected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Bellanor
{
    public class NeighbourCardsControl : Control
    {

        public ListView listView;

        public System.Action<object> onNeighbourCardSelected;

        protected override void Start()
        {
            base.Start();
            listView.onObjectSelected += OnSelectedObjectChange;
            Game.instance.user.City.free.onChange += OnCityFreeChange;
            Game.instance.user.City.members.onChange += OnMembersChange;

            RefreshItems();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            listView.onObjectSelected -= OnSelectedObjectChange;
            Game.instance.user.City.free.onChange -= OnCityFreeChange;
            Game.instance.user.City.members.onChange -= OnMembersChange;
        }

        private void RefreshItems()
        {
            var city = Game.instance.user.City;
            // Keyed by member id; ToDictionary throws if two members share an id.
            var members = city.members.ToDictionary(x => x.id);

            var selectedObject = listView.SelectedObject;

            var objectsToDeselect = new List<object>();
            foreach (NeighbourCardControl.CardInfo item in listView.Items)
            {
                // Empty-slot cards are always removed here and added again at the end, so their
                // count follows city.free.
                if (item.cityMember == null || !members.ContainsKey(item.cityMember.id))
                {
                    objectsToDeselect.Add(item);
                    // A remembered selection that points at a departed member is dropped so it is
                    // not restored after sorting.
                    if (item.cityMember != null && selectedObject != null && item.cityMember.id == ((NeighbourCardControl.CardInfo)selectedObject).cityMember.id)
                    {
                        selectedObject = null;    
                    }
                }
            }

            foreach(var item in objectsToDeselect)
            {
                listView.DeleteItem(item);
            }

            foreach (var member in members.Values)
            {
                var cardInfo = new NeighbourCardControl.CardInfo(member);

                if (!listView.HasItem(x => {
                    var item = (NeighbourCardControl.CardInfo)x;
                    return cardInfo.cityMember.id == item.cityMember.id;
                }))
                {
                    listView.AddItem(cardInfo);

                    if (cardInfo.cityMember.id == Game.instance.user.Id)
                    {
                        // Only a newly added card for the local user gets focus, so later
                        // refreshes do not jump back to it.
                        listView.FocusOnItem(cardInfo);
                    }
                }
            }

            listView.SortItems((a, b) => SortingUtils.SortByCityMemberLevel(((NeighbourCardControl.CardInfo)a).cityMember, ((NeighbourCardControl.CardInfo)b).cityMember));

            // The selection is restored after sorting so that it follows the item rather than its
            // position.
            listView.SelectedObject = selectedObject;

            // Empty slots are added after the sort, so they always come after all member cards.
            for (int i = 0; i < city.free; ++i)
            {
                listView.AddItem(new NeighbourCardControl.CardInfo(null, i));
            }
        }

        private void OnMembersChange(object sender, CallbackArg e)
        {
            // The selection is cleared before the refresh, so RefreshItems finds nothing to
            // restore after these changes.
            listView.SelectedObject = null;
            RefreshItems();
        }

        private void OnCityFreeChange(object sender, CallbackArg e)
        {
            listView.SelectedObject = null;
            RefreshItems();
        }

        private void OnSelectedObjectChange()
        {
           onNeighbourCardSelected.Fire(listView.SelectedObject);
        }
    }
}
