// Stands in for the Spine runtime's skeleton model (spine-csharp: Skeleton, SkeletonData, Animation,
// Slot, SlotData, BoneData, Attachment, Event). No skeleton file is loaded here: a skeleton is a
// placeholder with no bones or slots whose data has every animation asked for, each of no length.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			Name = name;
			Duration = duration;
		}

		public string Name { get; private set; }

		/// <summary>Length in seconds.</summary>
		public float Duration { get; set; }
	}

	public class SkeletonData
	{
		readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();

		/// <summary>
		/// The animation of that name; the placeholder data has every animation (of no length),
		/// the same object for the same name.
		/// </summary>
		public Animation FindAnimation(string animationName)
		{
			if (animationName == null)
			{
				throw new ArgumentNullException("animationName");
			}
			Animation animation;
			if (!_animations.TryGetValue(animationName, out animation))
			{
				animation = new Animation(animationName, 0f);
				_animations[animationName] = animation;
			}
			return animation;
		}
	}

	public class Skeleton
	{
		readonly SkeletonData _data;
		readonly List<Slot> _slots = new List<Slot>();

		public Skeleton(SkeletonData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			_data = data;
		}

		public SkeletonData Data
		{
			get { return _data; }
		}

		/// <summary>The slots in draw order (a placeholder skeleton has none).</summary>
		public List<Slot> Slots
		{
			get { return _slots; }
		}

		/// <summary>Tint alpha of the whole skeleton.</summary>
		public float A { get; set; } = 1f;
	}

	public class BoneData
	{
		public string name { get; private set; }
	}

	public class SlotData
	{
		public BoneData BoneData { get; private set; }
	}

	public class Slot
	{
		public SlotData Data { get; private set; }

		/// <summary>What the slot draws; null draws nothing.</summary>
		public Attachment attachment { get; set; }
	}

	public abstract class Attachment
	{
	}

	/// <summary>An event key an animation passed.</summary>
	public class Event
	{
	}
}
