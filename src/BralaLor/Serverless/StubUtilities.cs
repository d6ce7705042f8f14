/*
 * Supplies canned data and artificial delays for the stub backend. FetchDeck searches an in-memory
 * list of three sample decks that is built on first use. DelayedCall returns a promise that a
 * coroutine on this component resolves after a wait.
 */
using System.Collections;
using System.Collections.Generic;
using RSG;
using UnityEngine;

namespace BralaLor.Serverless
{
    public class StubUtilities : MonoBehaviour
    {
        /// <summary>
        /// Starts empty; FetchDeck fills it through CreateList whenever Count is 0.
        /// </summary>
        private List<Deck> stubDecks = new List<Deck>();

        private void CreateList()
        {
            stubDecks = new List<Deck>()
            {
                new Deck()
                {
                    Name = "Awesome Deck",
                    CardIds = new List<string>() {"abc1", "abc2", "abc3"},
                    ShareId = "1234AB"
                },
                new Deck()
                {
                    Name = "Awesome Deck",
                    CardIds = new List<string>() {"abc1", "abc2", "abc3"},
                    ShareId = "1234CD"
                },
                new Deck()
                {
                    Name = "Awesome Deck",
                    CardIds = new List<string>() {"abc1", "abc2", "abc3"},
                    ShareId = "1234EF"
                }
            };
        }

        public Deck FetchDeck(string shareId)
        {
            if (stubDecks.Count == 0)
                CreateList();
            
            // Find returns the first deck whose ShareId matches exactly, or null. The match is
            // case-sensitive, so "1234ab" does not find "1234AB".
            var deck = stubDecks.Find(d => d.ShareId == shareId);

            if (deck == null)
                throw new DeckNotFoundException(shareId);

            return deck;
        }

        /// <summary>
        /// A delay of exactly 0, which is the default, is replaced by a random wait of 0.2 to 1
        /// second. WaitForSeconds counts scaled game time, so a timeScale of 0 holds the promise
        /// pending.
        /// </summary>
        public IPromise DelayedCall(float delay = 0f)
        {
            var p = new Promise();

            if (delay == 0)
                delay = Random.Range(0.2f, 1f);

            StartCoroutine(CR_DelayCall(delay, p));

            return p;
        }

        private IEnumerator CR_DelayCall(float delay, Promise promise)
        {
            yield return new WaitForSeconds(delay);
            promise.Resolve();
        }
    }
}
