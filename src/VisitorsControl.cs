/*
 * Fills the content panel with one VisitorControl per unlocked visitor when the control starts,
 * setting each visitor as the card's data before parenting it.
 */
using System.Linq;
using UnityEngine;

namespace Bellanor
{
    public class VisitorsControl : Control
    {
        public VisitorControl visitorPrefab;
        public RectTransform content;

        protected override void Start()
        {
            base.Start();

            foreach (Visitor visitor in Game.instance.user.Visitors.Where(x => !x.IsLocked))
            {
                VisitorControl visitorControl = Clone(visitorPrefab, false);
                visitorControl.data = visitor;
                visitorControl.SetParent(content);  
            }
        }
    }
}
