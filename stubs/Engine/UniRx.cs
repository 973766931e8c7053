// Stand-in for UniRx, written from the project's calls. The operators hand on to System.Reactive;
// what UniRx runs on Unity's main thread (time-based operators, ObserveOnMainThread) runs here on a
// scheduler that the EngineLoop drives, on the frame clock (Time.time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// UniRx's Subject also has a HasObservers property; this one does not.
    /// </summary>
    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);

        public void OnError(Exception error) => inner.OnError(error);

        public void OnCompleted() => inner.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);

        public void Dispose() => inner.Dispose();
    }

    /// <summary>
    /// Unlike UniRx's CompositeDisposable, this one has no IsDisposed property.
    /// </summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public int Count => inner.Count;

        public bool IsReadOnly => false;

        public void Add(IDisposable item) => inner.Add(item);

        public bool Remove(IDisposable item) => inner.Remove(item);

        public void Clear() => inner.Clear();

        public bool Contains(IDisposable item) => inner.Contains(item);

        public void CopyTo(IDisposable[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);

        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => inner.Dispose();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        public static IDisposable Create(Action disposeAction) => System.Reactive.Disposables.Disposable.Create(disposeAction);
    }

    public static class DisposableExtensions
    {
        /// <summary>
        /// Neither argument is checked here. UniRx's AddTo throws ArgumentNullException when the
        /// disposable or the container is null. Here a null container gives a
        /// NullReferenceException, and a null disposable is handed on to the container's own Add.
        /// </summary>
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }

    public class EventPattern<TEventArgs>
    {
        public EventPattern(object sender, TEventArgs e)
        {
            Sender = sender;
            EventArgs = e;
        }

        public object Sender { get; }

        public TEventArgs EventArgs { get; }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError);

    }

    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => Rx.Return(value, ImmediateScheduler.Instance);

        public static IObservable<T> Never<T>() => Rx.Never<T>();

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, MainThreadScheduler.Instance);

        public static IObservable<EventPattern<TEventArgs>> FromEventPattern<TDelegate, TEventArgs>(
            Func<EventHandler<TEventArgs>, TDelegate> conversion, Action<TDelegate> addHandler, Action<TDelegate> removeHandler)
        {
            return Rx.Create<EventPattern<TEventArgs>>(observer =>
            {
                TDelegate handler = conversion((sender, e) => observer.OnNext(new EventPattern<TEventArgs>(sender, e)));
                addHandler(handler);
                return System.Reactive.Disposables.Disposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Rx.Select(source, selector);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector) =>
            Rx.SelectMany(source, selector);

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) =>
            Rx.Buffer(source, timeSpan, MainThreadScheduler.Instance);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, MainThreadScheduler.Instance);

        public static IObservable<T> Share<T>(this IObservable<T> source) => Rx.RefCount(Rx.Publish(source));

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.ObserveOn(source, MainThreadScheduler.Instance);

        // On an error of type TException: onError, then subscribes again after delay, for ever; other errors go on.
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, TimeSpan delay)
            where TException : Exception
        {
            IObservable<T> retrying = null;
            retrying = Rx.Defer(() => Rx.Catch<T, TException>(source, ex =>
            {
                onError(ex);
                return Rx.DelaySubscription(Rx.Defer(() => retrying), delay, MainThreadScheduler.Instance);
            }));
            return retrying;
        }
    }

    // Unity's main thread, as the EngineLoop runs it: work is done during EngineLoop.Tick, when due on Time.time.
    internal sealed class MainThreadScheduler : IScheduler, ISchedulerPeriodic, IStopwatchProvider, IServiceProvider
    {
        sealed class FrameStopwatch : IStopwatch
        {
            readonly float start = Time.time;

            public TimeSpan Elapsed => TimeSpan.FromSeconds(Time.time - start);
        }

        sealed class Item : IDisposable
        {
            public float due;
            public long order;
            public Action run;
            public bool cancelled;

            public void Dispose() => cancelled = true;
        }

        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        readonly List<Item> queue = new List<Item>();
        long lastOrder;

        /// <summary>
        /// This clock is a fixed origin plus Time.time, so it follows the frame clock. UniRx's
        /// main-thread scheduler returns Scheduler.Now, which is the wall-clock UTC time.
        /// </summary>
        public DateTimeOffset Now => origin + TimeSpan.FromSeconds(Time.time);

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
            Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
            Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var item = new Item { due = Time.time + (float)Math.Max(0.0, dueTime.TotalSeconds) };
            var inner = new System.Reactive.Disposables.SerialDisposable();
            item.run = () => inner.Disposable = action(this, state);
            lock (queue)
            {
                item.order = ++lastOrder;
                queue.Add(item);
            }
            return new System.Reactive.Disposables.CompositeDisposable(item, inner);
        }

        // Periodic work keeps its rhythm on the frame clock: each run is due one period after the last due time.
        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            var cancel = new System.Reactive.Disposables.BooleanDisposable();
            float step = (float)Math.Max(period.TotalSeconds, 0.0);
            TState current = state;
            void Arm(float due)
            {
                var item = new Item { due = due };
                item.run = () =>
                {
                    if (cancel.IsDisposed)
                    {
                        return;
                    }
                    current = action(current);
                    Arm(Math.Max(item.due + step, step == 0f ? Time.time : item.due + step));
                };
                lock (queue)
                {
                    item.order = ++lastOrder;
                    queue.Add(item);
                }
            }
            Arm(Time.time + step);
            return cancel;
        }

        public IStopwatch StartStopwatch() => new FrameStopwatch();

        public object GetService(Type serviceType) =>
            serviceType == typeof(ISchedulerPeriodic) || serviceType == typeof(IStopwatchProvider) ? this : null;

        internal void RunDue()
        {
            List<Item> due;
            lock (queue)
            {
                due = queue.FindAll(i => i.cancelled || i.due <= Time.time);
                queue.RemoveAll(i => i.cancelled || i.due <= Time.time);
            }
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (Item i in due)
            {
                if (!i.cancelled)
                {
                    try
                    {
                        i.run();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
