// Stands in for spine-unity's SkeletonAnimation (Spine.Unity, old API with the alpha extension the
// game's copy has): the component that plays a Spine skeleton. It draws nothing but keeps the state:
// the skeleton, the animation state with its tracks, the current animation name, loop, time scale and
// alpha; every frame it advances the state, so Complete fires for animations that end.
using UnityEngine;

namespace Spine.Unity
{
	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class SkeletonAnimation : MonoBehaviour
	{
		/// <summary>Whether the animation set through AnimationName loops.</summary>
		public bool loop;

		/// <summary>Speed factor of the animation (1 = normal).</summary>
		public float timeScale = 1f;

		[SerializeField]
		string _animationName = "";

		[SerializeField]
		float _alpha = 1f;

		[System.NonSerialized]
		SkeletonData _skeletonData;

		[System.NonSerialized]
		Skeleton _skeleton;

		[System.NonSerialized]
		Spine.AnimationState _state;

		[System.NonSerialized]
		Material _atlasMaterial;

		[System.NonSerialized]
		bool _valid;

		public Skeleton skeleton
		{
			get
			{
				Initialize(false);
				return _skeleton;
			}
		}

		public Spine.AnimationState state
		{
			get
			{
				Initialize(false);
				return _state;
			}
		}

		/// <summary>
		/// The animation playing on track 0 (null when none). Setting a different name plays it on
		/// track 0 from its start with the current loop setting; an empty name clears the track;
		/// setting the name already set does nothing.
		/// </summary>
		public string AnimationName
		{
			get
			{
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				if (_animationName == value)
				{
					return;
				}
				_animationName = value;
				if (string.IsNullOrEmpty(value))
				{
					state.ClearTrack(0);
				}
				else
				{
					state.SetAnimation(0, value, loop);
				}
			}
		}

		/// <summary>Tint alpha of the whole skeleton, kept across resets.</summary>
		public float alpha
		{
			get { return _alpha; }
			set
			{
				_alpha = value;
				if (_valid)
				{
					_skeleton.A = value;
				}
			}
		}

		/// <summary>
		/// Builds the skeleton and a new animation state (dropping the old state and its handlers),
		/// then plays the set animation name from its start. Without overwrite, an existing skeleton
		/// is kept.
		/// </summary>
		public void Initialize(bool overwrite)
		{
			if (_valid && !overwrite)
			{
				return;
			}
			if (_skeletonData == null)
			{
				_skeletonData = new SkeletonData();
			}
			_skeleton = new Skeleton(_skeletonData);
			_skeleton.A = _alpha;
			_state = new Spine.AnimationState(new AnimationStateData(_skeletonData));
			_valid = true;
			if (!string.IsNullOrEmpty(_animationName))
			{
				_state.SetAnimation(0, _animationName, loop);
			}
			// As the atlas material the renderer draws with.
			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				if (_atlasMaterial == null)
				{
					_atlasMaterial = new Material(Shader.Find("Spine/Skeleton"));
				}
				meshRenderer.sharedMaterials = new Material[] { _atlasMaterial };
			}
		}

		/// <summary>Rebuilds the skeleton and its animation state (Initialize(true)).</summary>
		public void Reset()
		{
			Initialize(true);
		}

		void Awake()
		{
			Initialize(false);
		}

		void Update()
		{
			if (!_valid)
			{
				return;
			}
			_state.Update(Time.deltaTime * timeScale);
		}
	}
}
