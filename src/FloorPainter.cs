/*
 * Drives a rectangular floor brush over the shop floor tiles it has been given. Tiles and the
 * texture names painted on them are stored by absolute floor coordinates. Pointer input either
 * drags the rectangle or, through a handle, resizes it; Update moves it each frame from the press
 * snapshot and clamps it inside the floor. Apply paints the tiles and records their names, which
 * GetTilesPlacement later turns into the floor's identifier string.
 */
using UnityEngine;
using Bellanor.SparseCollections;

namespace Bellanor
{
	/// <summary>
	/// The shop editor's floor brush: a rectangle of floor tiles, moved by dragging it and resized
	/// from its handles, that previews a floor texture and paints it on Apply.
	/// </summary>
	public class FloorPainter : BasePainter
	{
		public ViewShop viewShop;

		Sparse2DMatrix<int, int, GameObject> _tiles = new Sparse2DMatrix<int, int, GameObject>();
		Sparse2DMatrix<int, int, string> _tileTextures = new Sparse2DMatrix<int, int, string>();

		Texture _texture;
		string _selectedTextureName = string.Empty;
		Vector2i _position;
		Vector2i _size = new Vector2i(1, 1);
		bool _dragging;
		bool _resizing;
		PainterController.PainterControllerDirection _resizeDirection;
		/// <summary>
		/// Pointer, position and size captured at press. Update works out the whole move from them
		/// instead of adding up frame deltas.
		/// </summary>
		Vector2i _startMouse;
		Vector2i _startPosition;
		Vector2i _startSize;

		public Vector2i position
		{
			get { return _position; }
		}

		public Vector2i size
		{
			get { return _size; }
		}

		Floor floor
		{
			get { return viewShop.currentFloor; }
		}

		public void RegisterTile(Vector2i pos, GameObject tile, string tileTextureName)
		{
			_tiles[pos.x, pos.y] = tile;
			_tileTextures[pos.x, pos.y] = tileTextureName;
		}

		public override void StartPaint()
		{
			Vector2i mouse = floor.GetFloorIsoPosFromMouse();
			// The rectangle starts under the pointer, clamped so it stays on the floor.
			_position = Clamp(mouse, _size);
			gameObject.SetActive(true);
			if (IsoCamera.currentIsoCam != null)
			{
				// The camera is aimed at the rectangle's origin corner in world space, keeping its
				// current zoom.
				Vector3 center = floor.WorldRootPos + _position.x * Floor.xGraphicUnitVector + _position.y * Floor.yGraphicUnitVector;
				IsoCamera.currentIsoCam.SetWantedZoomAndPosition(IsoCamera.currentIsoCam.zoom, center.x, center.y, 5f);
			}
		}

		public override void SetTexture(Texture texture)
		{
			_texture = texture;
			// When the texture is null or unnamed, the recorded name falls back to textureName.
			_selectedTextureName = texture != null && !string.IsNullOrEmpty(texture.name) ? texture.name : textureName;
		}

		/// <summary>
		/// Paints the selected texture on the tiles under the rectangle, then shrinks it back to
		/// one tile.
		/// </summary>
		public override void Apply()
		{
			for (int x = _position.x; x < _position.x + _size.x; x++)
			{
				for (int y = _position.y; y < _position.y + _size.y; y++)
				{
					// Positions with no registered tile are skipped.
					GameObject tile = _tiles[x, y];
					if (tile == null)
					{
						continue;
					}
					Renderer tileRenderer = tile.GetComponent<Renderer>();
					if (tileRenderer != null)
					{
						tileRenderer.material.mainTexture = _texture;
					}
					// An empty selected name leaves the tile's previous recorded name, so
					// GetTilesPlacement keeps reporting the old texture there.
					if (!string.IsNullOrEmpty(_selectedTextureName))
					{
						_tileTextures[x, y] = _selectedTextureName;
					}
				}
			}
			ResetPlacement();
		}

		public override void ResetPlacement()
		{
			_size = new Vector2i(1, 1);
			_position = Clamp(_position, _size);
		}

		/// <summary>
		/// One identifier per floor tile, row by row from the origin, as the server stores it.
		/// </summary>
		public override string GetTilesPlacement()
		{
			string placement = string.Empty;
			// The x loop is outer and y inner, offset by the floor origin. Tiles whose recorded
			// name is too short, or whose name minus its first four characters is not a known
			// customization, add nothing to the string.
			for (int x = 0; x < floor.gfxSizeX; x++)
			{
				for (int y = 0; y < floor.gfxSizeY; y++)
				{
					Vector2i pos = new Vector2i(x, y) + floor.origin;
					string name = _tileTextures[pos.x, pos.y];
					ShopCustomizationData data;
					if (name != null && name.Length > 4 && Game.instance.data.ShopCustomizationsMap.TryGetValue(name.Substring(4), out data))
					{
						placement += data.identifier;
					}
				}
			}
			return placement;
		}

		/// <summary>
		/// Turns the rectangle a quarter (its sides swap).
		/// </summary>
		public override void Flip(bool updateCamera)
		{
			// A 3x1 rectangle becomes 1x3. It is then clamped again, since the turned shape can
			// stick out past the floor edge.
			_size = new Vector2i(_size.y, _size.x);
			_position = Clamp(_position, _size);
		}

		public override void OnControllerDown(PainterController.PainterControllerDirection direction)
		{
			_resizing = true;
			_dragging = false;
			_resizeDirection = direction;
			_startMouse = floor.GetFloorIsoPosFromMouse();
			_startPosition = _position;
			_startSize = _size;
			if (IsoCamera.currentIsoCam != null)
			{
				// The camera is locked so that the pointer drag resizes the rectangle instead of
				// panning the view.
				IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Locked;
			}
		}

		protected override void OnInputMouseDown()
		{
			_dragging = true;
			_resizing = false;
			_startMouse = floor.GetFloorIsoPosFromMouse();
			_startPosition = _position;
			if (IsoCamera.currentIsoCam != null)
			{
				IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Locked;
			}
		}

		protected override void OnInputMouseUpAsButton()
		{
			StopInput();
		}

		protected override void OnInputMouseUpAfterDrag()
		{
			StopInput();
		}

		void StopInput()
		{
			_dragging = false;
			_resizing = false;
			if (IsoCamera.currentIsoCam != null)
			{
				IsoCamera.currentIsoCam.cameraMode = IsoCamera.CameraMode.Free;
			}
		}

		Vector2i Clamp(Vector2i pos, Vector2i rectSize)
		{
			// The highest allowed corner is the floor's far edge minus the rectangle size. With
			// origin (0,0), a 10x8 floor and a 3x2 rectangle, positions lie from (0,0) to (7,6).
			Vector2i min = floor.origin;
			Vector2i max = floor.origin + new Vector2i(floor.gfxSizeX, floor.gfxSizeY) - rectSize;
			pos.Max(min);
			pos.Min(max);
			return pos;
		}

		void Update()
		{
			if (viewShop == null || floor == null)
			{
				return;
			}
			if (_dragging)
			{
				Vector2i delta = floor.GetFloorIsoPosFromMouse() - _startMouse;
				_position = Clamp(_startPosition + delta, _size);
			}
			else if (_resizing)
			{
				Vector2i delta = floor.GetFloorIsoPosFromMouse() - _startMouse;
				if (_resizeDirection == PainterController.PainterControllerDirection.eRight)
				{
					// The right handle grows from the start size, keeps at least 1x1, and stops at
					// the floor edge measured from the fixed start position.
					Vector2i newSize = _startSize + delta;
					newSize.Max(new Vector2i(1, 1));
					newSize.Min(floor.origin + new Vector2i(floor.gfxSizeX, floor.gfxSizeY) - _startPosition);
					_size = newSize;
				}
				else
				{
					// The far corner stays; the near one follows the pointer.
					Vector2i far = _startPosition + _startSize;
					Vector2i newPos = _startPosition + delta;
					newPos.Max(floor.origin);
					// The near corner may come no closer than one tile to the fixed far corner.
					// Example: start (2,3), size (4,2), far (6,5); a delta of (-1,0) gives
					// position (1,3) and size (5,2).
					newPos.Min(far - new Vector2i(1, 1));
					_position = newPos;
					_size = far - newPos;
				}
			}
			// Release is also polled here, so a drag or resize ends and the camera unlocks on
			// release even without the mouse-up callbacks.
			if (Input.GetMouseButtonUp(0) && (_dragging || _resizing))
			{
				StopInput();
			}
		}
	}
}
