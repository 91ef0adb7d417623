// Stands in for Dark Tonic's Master Audio mixer (DarkTonic.MasterAudio: MasterAudio, GroupBus,
// PlaySoundResult, SoundGroupVariation). It plays no sound: it keeps the buses by name, the mixer mute
// and which played sounds are still going; a bus's mute and volume change nothing.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		static readonly Dictionary<string, GroupBus> _buses = new Dictionary<string, GroupBus>();
		static bool _mixerMuted;

		/// <summary>Mutes every sound group at once.</summary>
		public static bool MixerMuted
		{
			get { return _mixerMuted; }
			set { _mixerMuted = value; }
		}

		/// <summary>
		/// Plays a variation of the sound group (silently). The result's variation counts as playing
		/// until it is stopped; a null group name plays nothing and returns null.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null,
			float delaySoundTime = 0f, string variationName = null, bool isChaining = false,
			bool isSingleSubscribedPlay = false)
		{
			if (string.IsNullOrEmpty(sType))
			{
				return null;
			}
			return new PlaySoundResult(new SoundGroupVariation());
		}

		/// <summary>
		/// Plays the sound group and waits until it has finished: the stand-in's sounds have no clip,
		/// so the sound ends on the next frame.
		/// </summary>
		public static IEnumerator PlaySoundAndWaitUntilFinished(string sType, float volumePercentage = 1f,
			float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			PlaySoundResult result = PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName);
			if (result == null)
			{
				yield break;
			}
			yield return null;
			result.ActingVariation.Stop();
		}

		/// <summary>The bus of that name; the mixer makes it on first use.</summary>
		public static GroupBus GrabBusByName(string busName)
		{
			if (busName == null)
			{
				return null;
			}
			GroupBus bus;
			if (!_buses.TryGetValue(busName, out bus))
			{
				bus = new GroupBus(busName);
				_buses[busName] = bus;
			}
			return bus;
		}

		public static void MuteBus(string busName)
		{
		}

		public static void UnmuteBus(string busName)
		{
		}

		public static void SetBusVolumeByName(string busName, float newVolume)
		{
		}
	}

	public class GroupBus
	{
		public string busName;

		public GroupBus(string busName)
		{
			this.busName = busName;
		}
	}

	public class PlaySoundResult
	{
		public PlaySoundResult(SoundGroupVariation actingVariation)
		{
			ActingVariation = actingVariation;
		}

		public SoundGroupVariation ActingVariation { get; private set; }
	}

	/// <summary>One voice of a sound group, playing (silently) until stopped.</summary>
	public class SoundGroupVariation
	{
		bool _isPlaying = true;

		public bool IsPlaying
		{
			get { return _isPlaying; }
		}

		public void Stop(bool stopEndDetection = false, bool skipLinked = false)
		{
			_isPlaying = false;
		}
	}
}
