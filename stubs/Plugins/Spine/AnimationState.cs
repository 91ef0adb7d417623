// Stands in for the Spine runtime's animation state (spine-csharp, pre-3.5 API: Spine.AnimationState,
// AnimationStateData, TrackEntry and the Complete/Event delegates). It keeps the tracks and their
// times; a placeholder animation has no length, so a non-looping one completes on the first update
// that advances it and a looping one completes a loop on every such update.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		readonly SkeletonData _skeletonData;

		public AnimationStateData(SkeletonData skeletonData)
		{
			if (skeletonData == null)
			{
				throw new ArgumentNullException("skeletonData");
			}
			_skeletonData = skeletonData;
		}

		public SkeletonData SkeletonData
		{
			get { return _skeletonData; }
		}
	}

	public class TrackEntry
	{
		internal float lastTime = -1f;
		internal int completedLoops;

		internal TrackEntry(Animation animation, bool loop)
		{
			Animation = animation;
			Loop = loop;
		}

		public Animation Animation { get; private set; }
		public bool Loop { get; set; }

		/// <summary>Seconds played on this track.</summary>
		public float time { get; set; }
	}

	public class AnimationState
	{
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>Fired for each event key passed (placeholder animations have none).</summary>
		public event EventDelegate Event;

		/// <summary>Fired when a track's animation reaches its end, or the end of a loop.</summary>
		public event CompleteDelegate Complete;

		readonly AnimationStateData _data;
		readonly List<TrackEntry> _tracks = new List<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			_data = data;
		}

		public AnimationStateData Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Plays the named animation on the track from its start, replacing what the track played.
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = _data.SkeletonData.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName);
			}
			while (_tracks.Count <= trackIndex)
			{
				_tracks.Add(null);
			}
			TrackEntry entry = new TrackEntry(animation, loop);
			_tracks[trackIndex] = entry;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= _tracks.Count)
			{
				return null;
			}
			return _tracks[trackIndex];
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex >= 0 && trackIndex < _tracks.Count)
			{
				_tracks[trackIndex] = null;
			}
		}

		/// <summary>
		/// Advances every track by delta seconds and fires Complete for each track whose animation
		/// ended (or ended a loop) during this step; a step of zero completes nothing. Handlers may set
		/// or clear tracks.
		/// </summary>
		public void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry entry = _tracks[i];
				if (entry == null)
				{
					continue;
				}
				entry.time += delta;
				float endTime = entry.Animation.Duration;
				bool completed;
				if (delta <= 0f)
				{
					completed = false;
				}
				else if (entry.Loop)
				{
					completed = endTime <= 0f
						|| (entry.lastTime < 0f ? entry.time >= endTime : entry.lastTime % endTime > entry.time % endTime);
				}
				else
				{
					completed = entry.lastTime < endTime && entry.time >= endTime;
				}
				entry.lastTime = entry.time;
				if (completed)
				{
					entry.completedLoops = endTime > 0f ? (int)(entry.time / endTime) : entry.completedLoops + 1;
					if (Complete != null)
					{
						Complete(this, i, entry.completedLoops);
					}
				}
			}
		}
	}
}
