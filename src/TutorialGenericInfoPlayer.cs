/*
 * Wraps one TutorialInfoData group. Init spawns the matching TutorialInfo prefab under the
 * tutorial UI root and hands it the data and the first, last and block flags. Update reports the
 * panel's Finished state, and ShutDown animates the panel out and destroys it. Init must run
 * before Update, because _info is set only there.
 */
using UnityEngine;

namespace Bellanor
{
	public class TutorialGenericInfoPlayer 
	{
		public TutorialInfoData data;

		protected bool _isFirst;
		protected bool _isLast;

		protected TutorialInfo _info;

		protected float _alpha = -1.0f;

		public int index = 0;

		public TutorialGenericInfoPlayer()
		{
		}

		public void Init(bool isFirst, bool isLast, bool forceBlockAll)
		{
			// The three right-side types share one prefab, and TutorialInfo.Start picks the
			// character. Highlight and other types fall to the assert.
			switch (data.infoType)
			{
				case eTutorialInfoType.InfoLeft:
					_info = Game.instance.assets.CloneGameObject<TutorialInfo>("info_genericLeft");
					break;
				case eTutorialInfoType.InfoLeftLowBubble:
					_info = Game.instance.assets.CloneGameObject<TutorialInfo>("info_genericLeft_lowBubble");
					break;
				case eTutorialInfoType.InfoRight:
				case eTutorialInfoType.InfoRightBarman:
				case eTutorialInfoType.InfoRightCarpenter:
					_info = Game.instance.assets.CloneGameObject<TutorialInfo>("info_genericRight");
					break;
				default:
					Debug.Assert(false, "wrong enum, see a programmer");
					break;
			}
			_info.data = data;

			_isFirst = _info.isFirst = isFirst;
			_isLast = _info.isLast = isLast;
			_info.forceBlockAll = forceBlockAll;
			_info.transform.SetParent(WindowManager.instance.tutorialObjectsRoot, false);
		}

		public void ShutDown()
		{
			if (_info != null)
			{
				_info.AnimOut(() => 
					{
						Utils.DestroyChildren(_info.transform);
						Game.instance.DestroyObject(_info);
					}
					);
			}
		}

		public bool Update()
		{
			return _info.Finished();
		}

		protected void DisableHighLightObject()
		{
			WindowManager.instance.inputBlocker.UnLock();
		}

		public void SetAlpha(float alpha)
		{
			_alpha = alpha;
		}
	}
}
