using System.Collections.Generic;
using System.IO;
using Bellanor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The UI framework as the screens use it: the window stacks, the view life cycle, a list's
	/// selection and a tween, driven frame by frame through the engine stand-in.
	/// </summary>
	public class UiTests : System.IDisposable
	{
		public UiTests()
		{
			EngineLoop.Reset();
			EngineLoop.Log = TextWriter.Null;
		}

		public void Dispose()
		{
			if (WindowManager.instance != null)
				WindowManager.Shutdowm();
			EngineLoop.Reset();
		}

		class StickyWindow : Control
		{
			public override bool CanGoBack()
			{
				return false;
			}
		}

		class CountingView : View
		{
			public static bool pooled;
			public int inits, shows, hides, shutdowns;

			public override bool poolView { get { return pooled; } }

			protected override void OnViewInit() { inits++; }
			protected override void OnViewShow() { shows++; }
			protected override void OnViewHide() { hides++; }
			protected override void OnViewShutdown() { shutdowns++; }
		}

		static WindowManager CreateWindowManager()
		{
			new GameObject("WindowManager").AddComponent<WindowManager>();
			WindowManager.Init();
			return WindowManager.instance;
		}

		static T CreatePrefab<T>(string name) where T : Control
		{
			return new GameObject(name).AddComponent<T>();
		}

		[Fact]
		public void BackdropTapClosesOnlyTheTopWindow()
		{
			WindowManager wm = CreateWindowManager();
			Control full = Control.Clone(CreatePrefab<Control>("Full"));
			Control popup = Control.Clone(CreatePrefab<Control>("Popup"));

			wm.SetFullScreenWindow(full);
			wm.SetPopupWindow(popup);
			EngineLoop.Frame();

			Assert.Equal(WindowStacksManager.UILayer.Popup, wm.currentLayer);
			Assert.Equal(wm.stacksManager.popupStack.baseCanvas.worldCamera, wm.currentCamera);

			Assert.True(UiHost.Click(EngineLoop.PathOf(wm.stacksManager.popupStack.backdrop.gameObject)));
			EngineLoop.Frame();

			Assert.True(popup == null);
			Assert.False(full == null);
			Assert.True(full.gameObject.activeInHierarchy);
			Assert.Equal(WindowStacksManager.UILayer.Fullscreen, wm.currentLayer);
		}

		[Fact]
		public void AWindowThatCannotGoBackOrDisableCloseKeepsItOpen()
		{
			WindowManager wm = CreateWindowManager();
			StickyWindow sticky = Control.Clone(CreatePrefab<StickyWindow>("Sticky"));
			wm.SetPopupWindow(sticky);
			EngineLoop.Frame();

			UiHost.Click(EngineLoop.PathOf(wm.stacksManager.popupStack.backdrop.gameObject));
			EngineLoop.Frame();
			Assert.False(sticky == null);

			Control plain = Control.Clone(CreatePrefab<Control>("Plain"));
			wm.SetPopupWindow(plain);
			wm.disableClose = true;
			EngineLoop.Frame();
			UiHost.Click(EngineLoop.PathOf(wm.stacksManager.popupStack.backdrop.gameObject));
			EngineLoop.Frame();
			Assert.False(plain == null);

			// Removing the popup uncovers the one below it.
			wm.RemovePopupWindow();
			EngineLoop.Frame();
			Assert.True(plain == null);
			Assert.True(sticky.gameObject.activeInHierarchy);
			Assert.Equal(WindowStacksManager.UILayer.Popup, wm.currentLayer);
		}

		[Fact]
		public void ViewCreateShowCloseAndPooledReuse()
		{
			ViewManager views = new GameObject("ViewManager").AddComponent<ViewManager>();

			CountingView.pooled = false;
			CountingView view = views.ViewCreate<CountingView>();
			bool disposed = false;
			view.onDispose += () => disposed = true;
			Assert.Equal(1, view.inits);
			Assert.Same(view, views.GetView<CountingView>());

			view.ViewShow();
			view.ViewShow();
			Assert.True(view.visible);
			Assert.Equal(1, view.shows);

			view.ViewClose();
			view.ViewClose();
			EngineLoop.Frame();
			Assert.Equal(1, view.hides);
			Assert.Equal(1, view.shutdowns);
			Assert.True(disposed);
			Assert.True(view == null);
			Assert.Null(views.GetView<CountingView>());

			CountingView.pooled = true;
			CountingView first = views.ViewCreate<CountingView>();
			first.ViewShow();
			first.ViewClose();
			EngineLoop.Frame();
			Assert.False(first == null);
			Assert.Equal(0, first.shutdowns);
			Assert.Null(views.GetView<CountingView>());

			CountingView again = views.ViewCreate<CountingView>();
			Assert.Same(first, again);
			Assert.Equal(1, again.inits);
			again.ViewShow();
			Assert.Equal(2, again.shows);

			views.ViewDispose(again);
			Assert.Equal(1, again.shutdowns);
		}

		[Fact]
		public void TweenReachesItsTargetThenCallsBack()
		{
			TextMeshProUGUI text = new GameObject("Gold").AddComponent<TextMeshProUGUI>();
			TextTweener tweener = new TextTweener(text, 0, "{0}");
			bool done = false;

			tweener.TweenTo(100, 1, TweenerEasing.Linear, () => done = true);
			EngineLoop.Seconds(0.5f);
			Assert.True(tweener.IsTweening);
			Assert.InRange(tweener.Current, 30, 70);
			Assert.False(done);

			EngineLoop.Seconds(0.6f);
			Assert.False(tweener.IsTweening);
			Assert.Equal(100, tweener.Current);
			Assert.Equal("100", text.text);
			Assert.True(done);
		}
	}
}
