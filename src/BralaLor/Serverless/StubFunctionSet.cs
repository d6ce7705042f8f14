/*
 * Offline sharing backend with simulated latency: each call first waits on
 * StubUtilities.DelayedCall, then resolves from local data.
 */
using UnityEngine;
using RSG;

namespace BralaLor.Serverless
{
    public class StubFunctionSet : IFunctionSet
    {
        [SerializeField] private StubUtilities utils;
        
        public override IPromise<Deck> GetDeck(string id)
        {
            var promise = new Promise<Deck>();
            
            utils.DelayedCall().Then(() =>
            {
                // FetchDeck throws DeckNotFoundException for an unknown id. That throw rejects the
                // chained promise, and Catch forwards the rejection to promise.
                promise.Resolve(utils.FetchDeck(id));

            }).Catch(promise.Reject);

            return promise;
        }

        public override IPromise<Deck> UploadDeck(Deck deck)
        {
            var promise = new Promise<Deck>();
            
            utils.DelayedCall().Then(() =>
            {
                // The int Range excludes the upper bound, so the result lies between 100000 and
                // 999998 and always has six digits. Uniqueness is not checked.
                deck.ShareId = Random.Range(100000, 999999).ToString();
                promise.Resolve(deck);

            }).Catch(promise.Reject);
            
            return promise;
        }
    }
}
