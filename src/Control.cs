using UnityEngine;
using UnityEngine.EventSystems;

namespace Bellanor {
	/// <summary>
	/// Base of every UI control. Initialize runs once per life (from Awake, or from Clone when the
	/// control comes back from the pool) and always before Clone returns; Shutdown undoes it.
	/// Attach runs once the creator has set the control up (first Start, or on re-use when it
	/// enters an active hierarchy); Detach runs before Shutdown.
	/// </summary>
	public class Control : UIBehaviour {
		static bool _controlPoolEnabled = true;

		bool _initialized;
		bool _attached;
		bool _started;
		string _poolKey;

		public Control() {
		}

		/// <summary>
		/// Pooled clones come from and go back to Pool; switched off, every clone is new and every
		/// destroy is real.
		/// </summary>
		public static bool ControlPoolEnabled {
			get { return _controlPoolEnabled; }
			set { _controlPoolEnabled = value; }
		}

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}

		protected override void Awake() {
			base.Awake();

			RunInitialize();
		}

		protected override void Start() {
			base.Start();

			_started = true;
			RunAttach();
		}

		protected override void OnEnable() {
			base.OnEnable();

			// A control re-used from the pool does not Start again.
			if (_started) {
				RunAttach();
			}
		}

		protected override void OnDisable() {
			base.OnDisable();
		}

		protected override void OnDestroy() {
			RunShutdown();

			base.OnDestroy();
		}

		protected virtual void Initialize() {
		}

		protected virtual void Shutdown() {
		}

		public virtual void Attach() {
		}

		public virtual void Detach() {
		}

		/// <summary>
		/// Whether Back or a tap on the backdrop may close this window.
		/// </summary>
		public virtual bool CanGoBack() {
			return true;
		}

		void RunInitialize() {
			if (_initialized) {
				return;
			}

			_initialized = true;
			Initialize();
		}

		void RunAttach() {
			if (_attached || !_initialized) {
				return;
			}

			_attached = true;
			Attach();
		}

		void RunShutdown() {
			if (_attached) {
				_attached = false;
				Detach();
			}

			if (_initialized) {
				_initialized = false;
				Shutdown();
			}
		}

		public static T Clone<T>(T prefab, bool pooled = false) where T : Control {
			if (prefab == null) {
				Debug.LogError("Control.Clone: prefab is null");
				return null;
			}

			string key = prefab.name;
			T clone = null;

			if (pooled && ControlPoolEnabled && Pool.instance != null) {
				GameObject go = Pool.instance.Acquire(key);

				// A parked object may have been destroyed with its pool (destroyed compares equal
				// to null but is still a reference): skip those.
				while (go == null && (object)go != null) {
					go = Pool.instance.Acquire(key);
				}

				if (go != null) {
					clone = go.GetComponent<T>();
				}
			}

			if (clone == null) {
				clone = Object.Instantiate<T>(prefab);
				clone.name = key;
			}

			clone._poolKey = pooled ? key : null;

			if (!clone.gameObject.activeSelf) {
				clone.gameObject.SetActive(true);
			}

			clone.RunInitialize();

			return clone;
		}

		public T Clone<T>() where T : Control {
			return Clone<T>(this as T);
		}

		/// <summary>
		/// Hides Object.Destroy for controls: a pooled control goes back to the pool.
		/// </summary>
		public static void Destroy(Control control) {
			if (control != null) {
				control.Destroy();
			}
		}

		public void Destroy() {
			if (this == null) {
				return;
			}

			if (_poolKey != null && ControlPoolEnabled && Pool.instance != null && (Game.instance == null || !Game.instance.exiting)) {
				RunShutdown();
				_started = true;

				gameObject.SetActive(false);
				Pool.instance.Release(_poolKey, gameObject);
			} else {
				Game.Destroy(gameObject);
			}
		}

		public void SetParent(Control parent) {
			transform.SetParent(parent != null ? parent.transform : null, false);
		}

		public void SetParent(RectTransform parent) {
			transform.SetParent(parent, false);
		}

		public void SetParent(Transform parent) {
			transform.SetParent(parent, false);
		}

		public static void SetParent(RectTransform child, RectTransform parent) {
			child.SetParent(parent, false);
		}

		/// <summary>
		/// Parents the child and stretches it over this control's rect.
		/// </summary>
		public void AddChild(Control child) {
			child.SetParent(this);

			RectTransform rt = child.rectTransform;
			if (rt != null) {
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;
				rt.offsetMin = Vector2.zero;
				rt.offsetMax = Vector2.zero;
				rt.localScale = Vector3.one;
			}
		}
	}
}
