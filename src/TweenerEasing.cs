namespace Bellanor {
	/// <summary>
	/// Easing curves of Tweener; Tweener.Ease evaluates them.
	/// </summary>
	public enum TweenerEasing {
		Linear,
		QuadIn,
		QuadOut,
		QuadInOut,
		ExpoIn,
		ExpoOut,
		ExpoInOut
	}
}
