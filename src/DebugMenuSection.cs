/*
 * Base debug menu page. It draws a navigation button labelled with SectionName, and its main area
 * wraps the overridable DrawMain in a scroll view that keeps its own position.
 */
namespace Bellanor
{
    using UnityEngine;

    public class DebugMenuSection : MonoBehaviour, IDebugMenuSection
    {
        public virtual string SectionName
        {
            get { return GetType().ToString(); }
        }

        protected Vector2 _sectionScroll = new Vector2();

        public virtual bool DrawNavigationButton()
        {
            return DebugMenuGUI.Button(SectionName);
        }

        public virtual void DrawMainGUI()
        {
            DebugMenuGUI.DrawScrollView(DrawMain, ref _sectionScroll);
        }

        protected virtual void DrawMain() { }

        public virtual void Selected()
        {
            // Each selection starts the page scrolled to the top.
            _sectionScroll = Vector2.zero;
        }

        public virtual void Deselected() { }
    }
}
