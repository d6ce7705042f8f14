/*
 * Defines the deck-sharing contract as an abstract MonoBehaviour, so an implementation can be
 * assigned in the inspector. It also defines the exception for a share code that has no deck.
 */
using System;
using RSG;
using Object = UnityEngine.Object;

namespace BralaLor.Serverless
{
    public class DeckNotFoundException : Exception
    {
        public DeckNotFoundException(string id) : base("Deck not found with id: " + id) { }
    }
    
    public abstract class IFunctionSet : UnityEngine.MonoBehaviour
    {
        public abstract IPromise<Deck> GetDeck(string id);
        public abstract IPromise<Deck> UploadDeck(Deck deck);
    }
}
