using System;

namespace Bellanor
{
	/// <summary>
	/// What opens a worker up to maxLevel; its payload is either improvement or achievement data.
	/// </summary>
	public class WorkerUnlockData
	{
		public enum Type
		{
			Improvement = 0,
			Achievement = 1
		}

		public Type type;
		public long maxLevel;
		public object data;

		public WorkerUnlockData() { }

		public WorkerUnlockData(Type type, long maxLevel, object data)
		{
			this.type = type;
			this.maxLevel = maxLevel;
			this.data = data;
		}

		public AchievementData achievementData
		{
			get { return data as AchievementData; }
		}

		public ImprovementData improvementData
		{
			get { return data as ImprovementData; }
		}
	}
}
