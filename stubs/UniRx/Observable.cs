// Stand-in for UniRx (not on NuGet): the few operators the game uses, handed on to the System.Reactive package.
// Everything runs on the frame loop's thread, so ObserveOnMainThread passes values on; retry delays wait on the frame loop.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx {
	public static class Observable {
		public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source;

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

		// On an error of TException: onError is told (an exception it throws ends the sequence), then the source is subscribed
		// again after the delay, at most retryCount times in all.
		public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError,
			int retryCount, TimeSpan delay) where TException : Exception {
			IObservable<TSource> Attempt(int left) => Rx.Catch(source, (TException e) => {
				onError(e);
				return left > 1 ? Rx.DelaySubscription(Attempt(left - 1), delay, FrameScheduler.Instance) : Rx.Throw<TSource>(e);
			});
			return Attempt(retryCount);
		}

		private class FrameScheduler : LocalScheduler {
			public static readonly FrameScheduler Instance = new FrameScheduler();

			public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) {
				var cancel = new BooleanDisposable();
				EngineLoop.Delay((float) dueTime.TotalSeconds, () => {
					if (!cancel.IsDisposed) action(this, state);
				});
				return cancel;
			}
		}
	}
}
