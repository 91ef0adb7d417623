/*
 * Holds one swappable part under a parent skeleton. ChangePart destroys the old children and
 * starts an async load of the suffixed part name. OnPartLoaded instantiates the loaded asset as a
 * child, and if it is a Spine skeleton it restarts both that skeleton and the parent on the
 * parent's animation. LateUpdate keeps the child's sorting order at the parent's last sorting plus
 * layer.
 */
using Bellanor;
using UnityEngine;

using Spine;

namespace Bellanor
{
	[ExecuteInEditMode]
	public class Attachment : MonoBehaviour
	{
		public int layer;
		
		GameObject _attachment;
		ParentSorting _parentSorting;
		AttachmentSortOffset _sortOffset;
		bool _attchmentIsSpine;
		
		SkeletonAnimation _parentAnim;
		SkeletonAnimation _anim;

		bool _isFemale;
		bool _isBack;
		
		ParentSorting[] _sorintgParentInChildren;

		float _lastFrameZ = -1e+16f;

		LoadingReference _partLoader = new LoadingReference();
		
		
		int _lastFrameSorting = -1;

		void Start()
		{
			_parentSorting = transform.parent.GetComponent<ParentSorting>();
			// Each layer step moves local z by half a Z_LAYER_OFFSET in the negative direction, so
			// layer 2 gives z = -Z_LAYER_OFFSET.
			transform.localPosition = new Vector3(0, 0, layer * IsoSorting.Z_LAYER_OFFSET * -.5f);
		}
		
		void Awake()
		{
			_partLoader.OnAsyncResult += OnPartLoaded;
		}

		void OnDestroy()
		{
			_partLoader.OnAsyncResult -= OnPartLoaded;
		}

		void LateUpdate() {
			if (_parentSorting != null && _attachment != null && _attachment.renderer != null) {
				
				// Force the updating of the order in layer
				int sortingOrder = _parentSorting.lastFrameSorting + this.layer;

				// Example: parent sorting 10 and layer 3 give 13. The renderer and nested
				// ParentSorting components are updated only when that differs from the last
				// applied value.
				if (_lastFrameSorting != sortingOrder) {
					_lastFrameSorting = sortingOrder;
					
					_attachment.renderer.sortingOrder = sortingOrder;

					foreach (ParentSorting ps in _sorintgParentInChildren) {
						ps.UpdateSorting();
					}
				}
			}
		}

		public void ChangePart(string partName, bool isFemale, bool isBack)
		{
			Utils.DestroyChildren(transform, true);

			if (partName == null) {
				return;
			}
			
			// For example, "cape" with both flags becomes "cape_f_b", with the female suffix
			// always first.
			if (isFemale) partName += "_f";
			if (isBack    ) partName += "_b";

			if (_partLoader.isLoaded) {
				_partLoader.Unload();
			}

			_parentAnim = transform.parent.GetComponent<SkeletonAnimation>();
			_isFemale = isFemale;
			_isBack   = isBack;
			
			// Cleared before loading so that LateUpdate and SetColor skip the part until
			// OnPartLoaded sets it.
			_attachment = null;
			_anim = null;
			
			_partLoader.LoadAsync(partName, typeof(GameObject));
		}

		public void OnOtherAttachementChange() {
			if (_anim != null && _attchmentIsSpine) {
				TrackEntry te = _anim.state.SetAnimation(0, _parentAnim.AnimationName, true);
				te.time = 0.0f;
			}
		}
		
		void OnPartLoaded(LoadResult result)
		{
			if (result != LoadResult.Success) {
				return;
			}
			
			_attachment = GameObject.Instantiate(_partLoader.GetAsset<GameObject>()) as GameObject;
			_sortOffset = _attachment.GetComponent<AttachmentSortOffset>();
			_attachment.layer = transform.gameObject.layer;
			_attachment.transform.SetParent(transform, false);

			_anim = _attachment.GetComponent<SkeletonAnimation>();
			_attchmentIsSpine = _anim != null;
			if (_attchmentIsSpine) {
				TrackEntry te = _parentAnim.state.SetAnimation(0, _parentAnim.AnimationName, true);
				te.time = 0.0f;
				te = _anim.state.SetAnimation(0, _parentAnim.AnimationName, true);
				te.time = 0.0f;
			}      

			_sorintgParentInChildren = _attachment.GetComponentsInChildren<ParentSorting>();
			// Reset to -1 so the next LateUpdate applies sorting to the new renderer even when the
			// parent's value is unchanged.
			_lastFrameSorting = -1;
		}
		
		public void SetColor(Color c)
		{
			if (_attachment) {
				if (_attchmentIsSpine) {
					// Spine parts are not tinted: they are shown only at alpha exactly 1 and
					// hidden otherwise, while other parts take the whole color on their material.
					if (c.a == 1) {
						_attachment.SetActive(true);
					} else {
						_attachment.SetActive(false);
					}
				} else {
					_attachment.renderer.material.color = c;
				}
			}
		}
	}
}
