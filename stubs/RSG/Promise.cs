// Stand-in for the RSG C# Promise library (RSG.Promise, RSG.Promise<T>, RSG.IPromise): promises that
// settle once; handlers added after settling run at once, and a handler's exception rejects the promise
// its Then/Catch returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);

        IPromise Catch(Action<Exception> onRejected);
    }

    public class Promise : IPromise, IPendingPromise, IPromiseInfo
    {
        private readonly Promise<bool> core = new Promise<bool>();

        public int Id => core.Id;

        public string Name => core.Name;

        public void Resolve() => core.Resolve(true);

        public void Reject(Exception ex) => core.Reject(ex);

        public void ReportProgress(float progress) => core.ReportProgress(progress);

        public IPromise Then(Action onResolved) => core.Then(_ => onResolved());

        public IPromise Catch(Action<Exception> onRejected) => core.Catch(onRejected);
    }

    public class Promise<T> : IPromise<T>, IPendingPromise<T>, IPromiseInfo
    {
        private static int nextId;
        private readonly List<Action> handlers = new List<Action>();
        private readonly List<Action<float>> progressHandlers = new List<Action<float>>();
        private PromiseState state;
        private T value;
        private Exception error;

        public int Id { get; } = Interlocked.Increment(ref nextId);

        public string Name { get; private set; }

        public IPromise<T> WithName(string name)
        {
            Name = name;
            return this;
        }

        public void Resolve(T resolved)
        {
            value = resolved;
            Settle(PromiseState.Resolved);
        }

        public void Reject(Exception ex)
        {
            error = ex;
            Settle(PromiseState.Rejected);
        }

        private void Settle(PromiseState final)
        {
            if (state != PromiseState.Pending)
                throw new InvalidOperationException("Promise " + Id + " is already " + state);
            state = final;
            var run = handlers.ToArray();
            handlers.Clear();
            progressHandlers.Clear();
            foreach (var handler in run)
                handler();
        }

        public void ReportProgress(float progress)
        {
            foreach (var handler in progressHandlers.ToArray())
                handler(progress);
        }

        /// <summary>
        /// Runs one of the two callbacks once settled; whatever they throw rejects next.
        /// </summary>
        private void Subscribe(IRejectable next, Action<T> onResolved, Action<Exception> onRejected)
        {
            Action run = () =>
            {
                try
                {
                    if (state == PromiseState.Resolved)
                        onResolved(value);
                    else
                        onRejected(error);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                }
            };
            if (state == PromiseState.Pending)
                handlers.Add(run);
            else
                run();
        }

        private static void Adopt<C>(IPromise<C> source, Promise<C> target) => source.Then(target.Resolve, target.Reject);

        private static void Adopt(IPromise source, Promise target) => source.Then(target.Resolve).Catch(target.Reject);

        /// <summary>
        /// The Done overloads here only chain Then, so a rejection that reaches them, or an
        /// exception thrown by their handlers, is dropped. RSG instead raises
        /// Promise.UnhandledException for it.
        /// </summary>
        public void Done(Action<T> onResolved, Action<Exception> onRejected) => Then(onResolved, onRejected);

        public void Done(Action<T> onResolved) => Then(onResolved);

        public void Done() => Then(_ => { });

        public IPromise Catch(Action<Exception> onRejected) => Then(_ => { }, onRejected);

        public IPromise<T> Catch(Func<Exception, T> onRejected)
        {
            var next = new Promise<T>();
            Subscribe(next, next.Resolve, ex => next.Resolve(onRejected(ex)));
            return next;
        }

        public IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved) => Then(onResolved, null, null);

        public IPromise Then(Func<T, IPromise> onResolved) => Then(onResolved, null, null);

        public IPromise Then(Action<T> onResolved) => Then(onResolved, null, null);

        public IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved, Func<Exception, IPromise<C>> onRejected) => Then(onResolved, onRejected, null);

        public IPromise Then(Func<T, IPromise> onResolved, Action<Exception> onRejected) => Then(onResolved, onRejected, null);

        public IPromise Then(Action<T> onResolved, Action<Exception> onRejected) => Then(onResolved, onRejected, null);

        public IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved, Func<Exception, IPromise<C>> onRejected, Action<float> onProgress)
        {
            Progress(onProgress);
            var next = new Promise<C>();
            Subscribe(next, v => Adopt(onResolved(v), next), ex =>
            {
                if (onRejected == null)
                    next.Reject(ex);
                else
                    Adopt(onRejected(ex), next);
            });
            return next;
        }

        public IPromise Then(Func<T, IPromise> onResolved, Action<Exception> onRejected, Action<float> onProgress)
        {
            return Then((v, next) => Adopt(onResolved(v), next), onRejected, onProgress);
        }

        public IPromise Then(Action<T> onResolved, Action<Exception> onRejected, Action<float> onProgress)
        {
            return Then((v, next) =>
            {
                onResolved(v);
                next.Resolve();
            }, onRejected, onProgress);
        }

        /// <summary>
        /// onResolved settles the returned promise; a handled rejection resolves it, as Catch does.
        /// </summary>
        private IPromise Then(Action<T, Promise> onResolved, Action<Exception> onRejected, Action<float> onProgress)
        {
            Progress(onProgress);
            var next = new Promise();
            Subscribe(next, v => onResolved(v, next), ex =>
            {
                if (onRejected == null)
                    next.Reject(ex);
                else
                {
                    onRejected(ex);
                    next.Resolve();
                }
            });
            return next;
        }

        public IPromise<C> Then<C>(Func<T, C> transform)
        {
            var next = new Promise<C>();
            Subscribe(next, v => next.Resolve(transform(v)), next.Reject);
            return next;
        }

        public IPromise<IEnumerable<C>> ThenAll<C>(Func<T, IEnumerable<IPromise<C>>> chain)
        {
            return Then(v =>
            {
                var all = chain(v).ToArray();
                var results = new C[all.Length];
                var next = new Promise<IEnumerable<C>>();
                var left = all.Length;
                if (left == 0)
                    next.Resolve(results);
                for (var i = 0; i < all.Length; i++)
                {
                    var index = i;
                    all[i].Then(r =>
                    {
                        results[index] = r;
                        if (--left == 0 && next.state == PromiseState.Pending)
                            next.Resolve(results);
                    }, ex => next.RejectIfPending(ex));
                }
                return (IPromise<IEnumerable<C>>)next;
            });
        }

        public IPromise ThenAll(Func<T, IEnumerable<IPromise>> chain)
        {
            return ThenAll(v => chain(v).Select(Typed)).Then(_ => { });
        }

        public IPromise<C> ThenRace<C>(Func<T, IEnumerable<IPromise<C>>> chain)
        {
            return Then(v =>
            {
                var all = chain(v).ToArray();
                if (all.Length == 0)
                    throw new InvalidOperationException("ThenRace needs at least one promise");
                var next = new Promise<C>();
                foreach (var p in all)
                    p.Then(r =>
                    {
                        if (next.state == PromiseState.Pending)
                            next.Resolve(r);
                    }, ex => next.RejectIfPending(ex));
                return (IPromise<C>)next;
            });
        }

        public IPromise ThenRace(Func<T, IEnumerable<IPromise>> chain)
        {
            return ThenRace(v => chain(v).Select(Typed)).Then(_ => { });
        }

        private void RejectIfPending(Exception ex)
        {
            if (state == PromiseState.Pending)
                Reject(ex);
        }

        private static IPromise<bool> Typed(IPromise source)
        {
            var typed = new Promise<bool>();
            source.Then(() => typed.Resolve(true)).Catch(typed.Reject);
            return typed;
        }

        public IPromise<T> Finally(Action onComplete)
        {
            var next = new Promise<T>();
            Subscribe(next, v =>
            {
                onComplete();
                next.Resolve(v);
            }, ex =>
            {
                onComplete();
                next.Reject(ex);
            });
            return next;
        }

        public IPromise ContinueWith(Func<IPromise> onComplete)
        {
            var next = new Promise();
            Subscribe(next, _ => Adopt(onComplete(), next), _ => Adopt(onComplete(), next));
            return next;
        }

        public IPromise<C> ContinueWith<C>(Func<IPromise<C>> onComplete)
        {
            var next = new Promise<C>();
            Subscribe(next, _ => Adopt(onComplete(), next), _ => Adopt(onComplete(), next));
            return next;
        }

        public IPromise<T> Progress(Action<float> onProgress)
        {
            if (onProgress != null && state == PromiseState.Pending)
                progressHandlers.Add(onProgress);
            return this;
        }
    }
}
