using System;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Moves a number from Current to a target over time and shows it through Apply. Not a
	/// MonoBehaviour: while tweening it updates itself through the game scheduler (or, with no
	/// game, through TweenerUpdater).
	/// </summary>
	public abstract class Tweener {
		double _current;
		double _from;
		double _target;
		double _duration;
		double _elapsed;
		float _delay;
		TweenerEasing _easing;
		Action _onDone;
		bool _tweening;
		bool _registered;
		bool _onScheduler;

		protected Tweener(double start) {
			_current = start;
		}

		public double Current {
			get { return _current; }
			set {
				_current = value;
				if (_tweening) {
					// The running tween goes on from here.
					_from = value;
					_elapsed = 0;
				}
				Apply(value);
			}
		}

		public double Target {
			get { return _target; }
		}

		public bool IsTweening {
			get { return _tweening; }
		}

		/// <summary>
		/// Shows the value; returns false when the target widget is gone, which stops the tween.
		/// </summary>
		protected abstract bool Apply(double value);

		public void TweenTo(double target, double duration = 1, TweenerEasing easing = TweenerEasing.Linear, Action onDone = null, float delay = 0) {
			_from = _current;
			_target = target;
			_duration = duration;
			_elapsed = 0;
			_delay = delay;
			_easing = easing;
			_onDone = onDone;

			if (duration <= 0 && delay <= 0) {
				Finish();
				return;
			}

			_tweening = true;
			Register();
		}

		public void Stop() {
			_tweening = false;
			_onDone = null;
			Unregister();
		}

		void Update() {
			if (!_tweening) {
				Unregister();
				return;
			}

			float dt = Time.deltaTime;
			if (_delay > 0) {
				_delay -= dt;
				if (_delay > 0) {
					return;
				}
				dt = -_delay;
				_delay = 0;
			}

			_elapsed += dt;
			if (_elapsed >= _duration) {
				Finish();
				return;
			}

			_current = _from + (_target - _from) * Ease(_easing, _elapsed / _duration);
			if (!Apply(_current)) {
				Stop();
			}
		}

		void Finish() {
			_tweening = false;
			Unregister();

			_current = _target;
			Action done = _onDone;
			_onDone = null;

			if (!Apply(_current)) {
				return;
			}

			if (done != null) {
				done();
			}
		}

		void Register() {
			if (_registered) {
				return;
			}

			_registered = true;
			_onScheduler = Game.instance != null && Game.instance.gameScheduler != null;
			if (_onScheduler) {
				Game.instance.gameScheduler.RegisterUpdate(Update, Scheduler.Priority.Ui);
			} else {
				TweenerUpdater.Add(Update);
			}
		}

		void Unregister() {
			if (!_registered) {
				return;
			}

			_registered = false;
			if (_onScheduler) {
				if (Game.instance != null && Game.instance.gameScheduler != null) {
					Game.instance.gameScheduler.UnregisterUpdate(Update);
				}
			} else {
				TweenerUpdater.Remove(Update);
			}
		}

		/// <summary>
		/// The eased progress for t in [0, 1].
		/// </summary>
		public static double Ease(TweenerEasing easing, double t) {
			if (t <= 0) return 0;
			if (t >= 1) return 1;

			switch (easing) {
				case TweenerEasing.QuadIn:
					return t * t;
				case TweenerEasing.QuadOut:
					return t * (2 - t);
				case TweenerEasing.QuadInOut:
					return t < 0.5 ? 2 * t * t : -1 + (4 - 2 * t) * t;
				case TweenerEasing.ExpoIn:
					return Math.Pow(2, 10 * (t - 1));
				case TweenerEasing.ExpoOut:
					return 1 - Math.Pow(2, -10 * t);
				case TweenerEasing.ExpoInOut:
					return t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
				default:
					return t;
			}
		}
	}
}
