using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The orthographic camera of a world view (shop, tavern, city, PvP). While Free the player
	/// pans it by dragging the world and zooms with the wheel, within the zoom and position
	/// bounds; Locked (while something is dragged) or ForceCameraLock (tutorials, PvP) keep it
	/// still. SetWantedZoomAndPosition glides it to a target. The enabled one is currentIsoCam.
	/// </summary>
	public class IsoCamera : MonoBehaviour
	{
		public enum CameraMode
		{
			Free,
			Locked
		}

		public static IsoCamera currentIsoCam { get; private set; }

		public float minZoom = 4f;
		public float maxZoom = 30f;
		public float zoomSpeed = 5f;
		public float wheelZoomStep = 1f;
		/// <summary>
		/// Area the camera centre stays in; ignored while its size is zero.
		/// </summary>
		public Rect bounds;

		public CameraMode cameraMode { get; set; }
		public bool ForceCameraLock { get; set; }

		Camera _camera;
		bool _hasWanted;
		float _wantedZoom;
		Vector2 _wantedPos;
		float _wantedSpeed;

		bool _dragging;
		Vector3 _dragStartMouse;
		Vector3 _dragStartPos;

		public Camera camera
		{
			get
			{
				if (_camera == null)
				{
					_camera = GetComponent<Camera>();
					if (_camera == null)
					{
						_camera = gameObject.AddComponent<Camera>();
					}
					_camera.orthographic = true;
				}
				return _camera;
			}
		}

		public float zoom
		{
			get { return camera.orthographicSize; }
		}

		public Vector3 localPosition
		{
			get { return transform.localPosition; }
		}

		public bool isLocked
		{
			get { return cameraMode == CameraMode.Locked || ForceCameraLock; }
		}

		private void Awake()
		{
			Camera cam = camera;
			cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, minZoom, maxZoom);
		}

		private void OnEnable()
		{
			currentIsoCam = this;
		}

		private void OnDisable()
		{
			if (currentIsoCam == this)
			{
				currentIsoCam = null;
			}
			_dragging = false;
		}

		public void SetPosition(float x, float y)
		{
			Vector2 clamped = ClampPosition(new Vector2(x, y));
			transform.localPosition = new Vector3(clamped.x, clamped.y, transform.localPosition.z);
		}

		public void SetZoom(float value)
		{
			camera.orthographicSize = Mathf.Clamp(value, minZoom, maxZoom);
		}

		/// <summary>
		/// Glides to the zoom and position; speed is the glide rate, below zero the camera's
		/// zoomSpeed.
		/// </summary>
		public void SetWantedZoomAndPosition(float wantedZoom, float x, float y, float speed)
		{
			_wantedZoom = Mathf.Clamp(wantedZoom, minZoom, maxZoom);
			_wantedPos = ClampPosition(new Vector2(x, y));
			_wantedSpeed = speed < 0f ? zoomSpeed : speed;
			_hasWanted = true;
			_dragging = false;
		}

		Vector2 ClampPosition(Vector2 pos)
		{
			if (bounds.width <= 0f || bounds.height <= 0f)
			{
				return pos;
			}
			return new Vector2(Mathf.Clamp(pos.x, bounds.xMin, bounds.xMax), Mathf.Clamp(pos.y, bounds.yMin, bounds.yMax));
		}

		private void Update()
		{
			if (_hasWanted)
			{
				float t = Mathf.Clamp01(_wantedSpeed * Time.deltaTime);
				float newZoom = Mathf.Lerp(zoom, _wantedZoom, t);
				Vector2 pos = Vector2.Lerp((Vector2)transform.localPosition, _wantedPos, t);
				if (Mathf.Abs(newZoom - _wantedZoom) < 0.01f && (pos - _wantedPos).magnitude < 0.01f)
				{
					newZoom = _wantedZoom;
					pos = _wantedPos;
					_hasWanted = false;
				}
				camera.orthographicSize = newZoom;
				transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
				return;
			}

			if (isLocked)
			{
				_dragging = false;
				return;
			}

			UpdateDrag();
		}

		void UpdateDrag()
		{
			// A window over the world takes the pointer.
			InputManager input = Game.instance != null && Game.instance.inputManager != null ? Game.instance.inputManager : InputManager.instance;
			if (input != null && input.mode != InputManager.Mode.World)
			{
				_dragging = false;
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				_dragging = true;
				_dragStartMouse = camera.ScreenToWorldPoint(Input.mousePosition) - transform.position;
				_dragStartPos = transform.localPosition;
			}
			else if (_dragging && Input.GetMouseButton(0))
			{
				// The world point grabbed stays under the pointer.
				Vector3 mouse = camera.ScreenToWorldPoint(Input.mousePosition) - transform.position;
				Vector3 delta = mouse - _dragStartMouse;
				SetPosition(_dragStartPos.x - delta.x, _dragStartPos.y - delta.y);
			}
			else
			{
				_dragging = false;
			}

			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel != 0f)
			{
				SetZoom(zoom - wheel * wheelZoomStep * zoomSpeed);
			}
		}
	}
}
