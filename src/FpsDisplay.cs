using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Frame rate probe shown by Bootstrap's debug line: every half second, averagefps is the
	/// frames per second over that half second and worseTime the longest frame in it (seconds).
	/// </summary>
	public class FpsDisplay : MonoBehaviour
	{
		public const float SAMPLE_TIME = 0.5f;

		public float averagefps = 0f;
		public float worseTime = 0f;

		float _elapsed = 0f;
		int _frames = 0;
		float _worse = 0f;

		void Update()
		{
			float dt = Time.deltaTime;
			_elapsed += dt;
			_frames++;
			if (dt > _worse)
				_worse = dt;

			if (_elapsed >= SAMPLE_TIME)
			{
				averagefps = _frames / _elapsed;
				worseTime = _worse;
				_elapsed = 0f;
				_frames = 0;
				_worse = 0f;
			}
		}
	}
}
