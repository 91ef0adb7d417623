/*
 * Records one hero unlock as a source kind, a maximum level and an untyped payload. Each typed
 * property returns the payload cast to its type, or null when the payload is another type or null.
 */
using System;

namespace Bellanor
{
	public class HeroUnlockData 
	{
		public enum Type
		{
			City = 0,
			Achievement = 1
		}

		public Type type;
		public long maxLevel;
		public object data;
		public HeroUnlockData() {}
		public HeroUnlockData(Type type, long maxLevel, object data) {
			this.type = type;
			this.maxLevel = maxLevel;
			this.data = data;
		}

		public AchievementData achievementData
		{
			get
			{
				if (data is AchievementData)
					return (AchievementData)data;
				return null;
			}
		}

		public ImprovementData improvementData
		{
			get
			{
				if (data is ImprovementData)
					return (ImprovementData)data;
				return null;
			}
		}
	}
}
