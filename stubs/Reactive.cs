// Stand-in for the phone's Rx (Microsoft.Phone.Reactive), handing on to System.Reactive. Work that it
// starts runs off the UI thread and is counted by the dispatcher, so the phone can wait for it.
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using Rx = System.Reactive.Linq.Observable;

namespace Microsoft.Phone.Reactive
{
    public struct Unit
    {
        public static Unit Default { get { return new Unit(); } }
    }

    public sealed class BooleanDisposable : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public static class Observable
    {
        /// <summary>Starts the work at once, off the UI thread; its result is kept for later subscribers.</summary>
        public static IObservable<T> Start<T>(Func<T> function)
        {
            var subject = new AsyncSubject<T>();
            Dispatcher.Current.Start(() =>
            {
                T result;
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    subject.OnError(e);
                    return;
                }
                subject.OnNext(result);
                subject.OnCompleted();
            });
            return subject;
        }

        public static IObservable<Unit> Start(Action action)
        {
            return Start(() =>
            {
                action();
                return Unit.Default;
            });
        }

        public static Func<T1, IObservable<Unit>> ToAsync<T1>(Action<T1> action)
        {
            return a => Start(() => action(a));
        }

        public static Func<T1, T2, IObservable<TResult>> ToAsync<T1, T2, TResult>(Func<T1, T2, TResult> function)
        {
            return (a, b) => Start(() => function(a, b));
        }

        /// <summary>The last value of each source, once all of them have completed.</summary>
        public static IObservable<T[]> ForkJoin<T>(params IObservable<T>[] sources)
        {
            return Rx.Select(Rx.Zip(sources.Select(s => Rx.LastAsync(s))), values => values.ToArray());
        }

        public static IObservable<T> CreateWithDisposable<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return Rx.Create(subscribe);
        }

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
        {
            return Rx.Finally(source, finallyAction);
        }

        /// <summary>Hands each notification to the phone's UI thread.</summary>
        public static IObservable<T> ObserveOnDispatcher<T>(this IObservable<T> source)
        {
            return Rx.Create<T>(o => source.Subscribe(
                value => Dispatcher.Current.BeginInvoke(() => o.OnNext(value)),
                error => Dispatcher.Current.BeginInvoke(() => o.OnError(error)),
                () => Dispatcher.Current.BeginInvoke(o.OnCompleted)));
        }
    }
}
