// Stands in for Prime31's Etcetera Android plug-in (EtceteraAndroid): there is no Android share
// sheet here, so a share request is only logged.
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void shareImageWithNativeShareIntent(string pathToImage, string title)
		{
			Debug.Log("EtceteraAndroid: no native share here; not shared: " + pathToImage + " (" + title + ")");
		}
	}
}
