/*
 * Interfaces for RSG promises. A pending promise is settled by Resolve or Reject and can report
 * progress. IPromise<PromisedT> chains handlers with Then, Catch, Finally and ContinueWith.
 * IPromiseTimer creates promises that depend on elapsed time or on predicates.
 */
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>
    /// Handler structs in PromiseTypes hold one of these as the target that receives a rejection.
    /// </summary>
    public interface IRejectable
    {
        void Reject(Exception ex);
    }

    public interface IPendingPromise : IRejectable
    {
        int Id { get; }

        void Resolve();

        void ReportProgress(float progress);
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        int Id { get; }

        void Resolve(PromisedT value);

        void ReportProgress(float progress);
    }

    public interface IPromiseInfo
    {
        int Id { get; }

        string Name { get; }
    }

    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);

        IPromise WaitUntil(Func<TimeData, bool> predicate);

        IPromise WaitWhile(Func<TimeData, bool> predicate);

        void Update(float deltaTime);

        bool Cancel(IPromise promise);
    }

    public interface IPromise<PromisedT>
    {
        int Id { get; }

        IPromise<PromisedT> WithName(string name);

        /// <summary>
        /// Done returns void and so ends a chain, while Then and Catch return a new promise.
        /// </summary>
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);

        void Done(Action<PromisedT> onResolved);

        void Done();

        /// <summary>
        /// The Action overload returns an untyped IPromise. The Func overload keeps PromisedT by
        /// supplying a replacement value.
        /// </summary>
        IPromise Catch(Action<Exception> onRejected);

        IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected);

        /// <summary>
        /// A handler that returns a promise chains onto that promise. An Action handler yields an
        /// untyped IPromise, and the transform overload maps the value directly.
        /// </summary>
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);

        IPromise Then(Func<PromisedT, IPromise> onResolved);

        IPromise Then(Action<PromisedT> onResolved);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);

        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected);

        IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected, Action<float> onProgress);

        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected, Action<float> onProgress);

        IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected, Action<float> onProgress);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform);

        /// <summary>
        /// ThenAll yields every result as an IEnumerable, while ThenRace yields a single result.
        /// </summary>
        IPromise<IEnumerable<ConvertedT>> ThenAll<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);

        IPromise ThenAll(Func<PromisedT, IEnumerable<IPromise>> chain);

        IPromise<ConvertedT> ThenRace<ConvertedT>(Func<PromisedT, IEnumerable<IPromise<ConvertedT>>> chain);

        IPromise ThenRace(Func<PromisedT, IEnumerable<IPromise>> chain);

        /// <summary>
        /// Finally and Progress return IPromise&lt;PromisedT&gt;, so the value type carries on down
        /// the chain.
        /// </summary>
        IPromise<PromisedT> Finally(Action onComplete);

        IPromise ContinueWith(Func<IPromise> onResolved);

        IPromise<ConvertedT> ContinueWith<ConvertedT>(Func<IPromise<ConvertedT>> onComplete);

        IPromise<PromisedT> Progress(Action<float> onProgress);
    }
}
