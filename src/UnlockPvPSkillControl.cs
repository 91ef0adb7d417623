/*
 * Shows the unlock view for a hero's PvP skill: it passes data to pvpSkillControl in unlock mode
 * and loads the hero's detail card body asynchronously under heroBodyRoot. The body stays loaded
 * until the asset name changes or the control is destroyed; UnloadBody then drops the listener,
 * the reference and the instance.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class UnlockPvPSkillControl : ObjectControl
	{
		public RectTransform heroBodyRoot;
        public DetailHeroPvpSkillControl pvpSkillControl;

		private GameObject _heroBody;
		private SkeletonAnimation _skeletonAnim;
		private LoadingReference _bodyReference;

        /// <summary>
        /// data must be a HeroPvpSkillInfo; the cast throws for any other non-null type.
        /// </summary>
        private Customer hero { get { return data != null ? ((DetailHeroPvpSkillControl.HeroPvpSkillInfo)data).hero : null; } }

		protected override void OnDestroy()
		{
			UnloadBody();

			base.OnDestroy();
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
                pvpSkillControl.isUnlockMode = true;
                pvpSkillControl.data = data;

				if (hero != null)
				{
					string assetName = hero.data.miniAsset + "DetailCard";
					if (_bodyReference != null)
					{
						// Reloads only when the hero's asset changes, so repeated updates for the
						// same hero keep the current body.
						if (assetName != _bodyReference.name)
						{
							UnloadBody();
						}
					}

					if (_bodyReference == null)
					{
						_bodyReference = new LoadingReference();
						_bodyReference.OnAsyncResult += OnHeroBodyLoad;
						_bodyReference.LoadAsync(assetName, typeof(GameObject));
					}
				}
			}
		}

		private void UnloadBody()
		{
			if (_bodyReference != null)
			{
				_bodyReference.OnAsyncResult -= OnHeroBodyLoad;
				_bodyReference.Unload();
				_bodyReference = null;
				if (_heroBody != null)
				{
					Object.Destroy(_heroBody);
				}
				_heroBody = null;
				_skeletonAnim = null;
			}
		}

		private void OnHeroBodyLoad(LoadResult result)
		{
			// Unsubscribes first, so each load request is handled once.
			_bodyReference.OnAsyncResult -= OnHeroBodyLoad;

			if (result == LoadResult.Success)
			{
				GameObject assetProto = _bodyReference.GetAsset<GameObject>();
				_heroBody = Object.Instantiate(assetProto);
				// Copies the prototype's name onto the instance.
				_heroBody.name = assetProto.name;
				_heroBody.transform.SetParent(heroBodyRoot.transform, false);

				_skeletonAnim = _heroBody.GetComponentInChildren<SkeletonAnimation>();

				if (_skeletonAnim != null)
				{
					_skeletonAnim.AnimationName = "idle";
				}
			}
		}
	}
}
