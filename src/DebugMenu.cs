/*
 * Debug overlay that opens with the minus key or with a hold of four or more touches for two
 * seconds. It exposes its state through the static Instance and Active. While the menu shows, the
 * EventSystem captured in Start is disabled, so clicks and touches don't reach the game UI.
 * OnDestroy clears the static Instance and the shared DebugMenuGUI style when they still point to
 * this menu.
 */
namespace Bellanor
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class DebugMenu : MonoBehaviour
    {
        public static DebugMenu Instance { get; private set; }

        public static bool Active
        {
            // False when no instance exists, so callers need no null check.
            get { return Instance != null && Instance.Showing; }
        }

        public bool Showing
        {
            get
            {
                return m_showing;
            }
            set
            {
                // Only a real change touches the EventSystem, which is skipped while it is still
                // null before Start.
                if (m_showing != value)
                {
                    m_showing = value;

                    if (_eventSystem != null)
                    {
                        _eventSystem.enabled = !m_showing;
                    }
                }
            }
        }

        private bool m_showing;
        private DebugMenuSection _currentSection;
        public GUIStyle GUIStyle;
        public List<DebugMenuSection> DebugMenuSections = new List<DebugMenuSection>();
        private EventSystem _eventSystem;

        private int _touchCount;
        private float _gestureTime;
        private Vector2 _navigationScroll = new Vector2();

        private void Awake()
        {
            if (DebugMenu.Instance != null && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            _eventSystem = EventSystem.current;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            if (DebugMenuGUI.GUIStyle == GUIStyle)
            {
                DebugMenuGUI.GUIStyle = null;
            }
        }

        public void AddDebugMenuSection(DebugMenuSection section)
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // The key toggles both ways, but the touch gesture below can only open the menu.
            if (Input.GetKeyUp(KeyCode.Minus))
            {
                Showing = !Showing;
            }

            if (!Showing)
            {
                int touchCount = Input.touches.Length;

                // Hold time adds up only while at least four touches stay down, and drops to zero
                // as soon as fewer remain. At 60 frames per second that is about 120 frames in a
                // row.
                if (touchCount >= 4)
                {
                    _gestureTime += Time.deltaTime;
                }
                else
                {
                    _gestureTime = 0.0f;
                }

                if (_gestureTime >= 2.0f)
                {
                    Showing = true;
                }
            }
        }
    }
}
