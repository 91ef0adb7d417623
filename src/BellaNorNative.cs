/*
 * Static helpers for the Android build. They read build-flavour flags from Bootstrap's build
 * settings, share images through the Prime31 Etcetera plugin, and forward permission and device
 * queries to a Java singleton obtained in Init. The watch methods do nothing and report no
 * connection.
 */
using UnityEngine;
using Prime31;

using System;
using UnityEngine.UI;
using Bellanor;

public class BellanorNative : MonoBehaviour
{
	
	public static bool SupportShareImage{get{ 
			return true;
		}}

	public static void ShareImage(string path, string text) {
		Prime31.EtceteraAndroid.shareImageWithNativeShareIntent(path, text);
	}

	/// <summary>
	/// True only when neither the isAmazon nor the isSamsung flag is set.
	/// </summary>
	public static bool isGooglePlay { get { return !isAmazon && !isSamsung; } }
	public static bool isAmazon { get { return Bootstrap.instance.buildSettings.isAmazon; } }
	public static bool isSamsung { get { return Bootstrap.instance.buildSettings.isSamsung; } }
	public static bool isSteam { get { return Bootstrap.instance.buildSettings.isSteam; } }
	public static bool isAvazu { get { return Bootstrap.instance.buildSettings.isAvazu; } }
	public static bool isChina { get { return Bootstrap.instance.buildSettings.isChina; } }

	/// <summary>
	/// Case-sensitive Contains on the manufacturer string from the Java side, so only a lowercase
	/// "sony" matches.
	/// </summary>
	public static bool IsSony()
	{
		return GetManufacturer().Contains("sony");
	}

	static AndroidJavaObject androidBellanorLib = null;

	/// <summary>
	/// Must run before the permission and device helpers, which call through androidBellanorLib and
	/// reach a null field until this has run.
	/// </summary>
	public static void Init()
	{
		// Calls the Java class's static instance() and keeps the returned object; the using block
		// disposes only the class handle.
		using (AndroidJavaClass lib = new AndroidJavaClass("com.bellanor.utils.BellanorUtils"))
		{
			if (lib != null)
			{
				androidBellanorLib = lib.CallStatic<AndroidJavaObject>("instance");
			}
		}
	}

	public const string PERMISSION_ACCOUNT = "android.permission.GET_ACCOUNTS";
	public const string PERMISSION_PHONE_STATE = "android.permission.READ_PHONE_STATE";
	public const string PERMISSION_WRITE_DISK = "android.permission.WRITE_EXTERNAL_STORAGE";

	/// <summary>
	/// These helpers call the Java singleton by method name, so each name here must match the Java
	/// method exactly.
	/// </summary>
	public static bool CheckAndroidPermission(string permission)
	{
		return androidBellanorLib.Call<bool>("hasPermission",permission);
	}
	
	public static void RequestAndroidPermission(string permission)
	{
		androidBellanorLib.Call("requestPermission",permission);
	}
	
	public static string GetDeviceID()
	{
		return androidBellanorLib.Call<string>("getDeviceID");
	}
	
	public static string GetManufacturer()
	{
		return androidBellanorLib.Call<string>("getManufacturer");
	}

	//
	// Watch communication
	//
	public static void LinkWatchId(string watchId, string serverIp)
	{

	}
	
	public static bool WatchConnected()
	{
		return false;
	}	
}
