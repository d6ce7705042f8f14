/*
 * Stores and fetches shared decks in a Firebase Realtime Database and wraps the SDK's Tasks in RSG
 * promises. Each public call runs CheckConnection first, which connects once and caches the root
 * reference in dbRef. GetDeck reads the node named by a share code, deserializes it into a Deck
 * and bumps its download counter. UploadDeck asks GetNewShareCode for an unused six-character code
 * and then writes the deck as raw JSON under that code. Every database continuation is passed
 * through HandleExceptions, so a throw inside it also rejects the promise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;
using Newtonsoft.Json;
using RSG;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BralaLor.Serverless {
    public class FirebaseFunctionSet : IFunctionSet
    {
        [SerializeField] private string databaseUrl;
        /// <summary>
        /// False until the first Connect; CheckConnection reads it so the setup runs once per
        /// instance.
        /// </summary>
        private bool isConnected;
        private DatabaseReference dbRef;

        private void Connect()
        {
            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, databaseUrl);
            dbRef = FirebaseDatabase.DefaultInstance.RootReference;
            isConnected = true;
        }
        
        private void CheckConnection()
        {
            if (isConnected == false)
                Connect();
        }

        public override IPromise<Deck> GetDeck(string id)
        {
            CheckConnection();
            var promise = new Promise<Deck>();
            
            // The continuation runs on the synchronization context that is current when GetDeck is
            // called, so the promise settles on that thread. A throw inside the body, such as bad
            // JSON, faults the continuation task, and HandleExceptions turns that fault into a
            // rejection.
            HandleExceptions(dbRef.Child(id).GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    // Handle the error...
                    promise.Reject(task.Exception);
                }
                else if (task.IsCompleted) {
                    var snapshot = task.Result;
                    if (snapshot != null && snapshot.Exists)
                    {
                        var deck = JsonConvert.DeserializeObject<Deck>(snapshot.GetRawJsonValue(), new DeckCreation());
                        // ShareId comes from the snapshot key, which equals id, not from the
                        // stored JSON.
                        deck.ShareId = snapshot.Key;
                        // This write is not awaited, and the resolved deck keeps the old count: a
                        // stored value of 4 writes 5 while deck.Downloads stays 4.
                        dbRef.Child(id).Child("downloads").SetValueAsync(deck.Downloads + 1);
                        promise.Resolve(deck);
                    }
                    else
                        promise.Reject(new DeckNotFoundException(id));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext()),
                exceptions =>
                {
                    promise.Reject(exceptions);
                });

            return promise;
        }

        /// <summary>
        /// Runs after task ends, synchronously on the default scheduler. When task faulted, its
        /// AggregateException is flattened and each inner exception goes to exceptionsHandler.
        /// Returning true marks every one as handled, so none is rethrown. Callers pass in the
        /// ContinueWith task, so this catches throws from the continuation body; a failed database
        /// call is handled inside that body through IsFaulted.
        /// </summary>
        public Task HandleExceptions(Task task, Action<Exception> exceptionsHandler)
        {
            return task.ContinueWith(t => {
                var ex = t.Exception;
                if (ex == null)
                    return;
                ex.Flatten().Handle(ie => {
                    exceptionsHandler(ie);
                    return true;
                });
            }, System.Threading.CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// If no code can be obtained, Catch forwards that rejection to promise. Otherwise the
        /// passed deck is changed in place and the same instance is resolved.
        /// </summary>
        public override IPromise<Deck> UploadDeck(Deck deck)
        {
            CheckConnection();
            
            var promise = new Promise<Deck>();
            GetNewShareCode().Then(code =>
            {
                // These fields are set before the deck is serialized for the write; CreatedAt is
                // local time.
                deck.CreatedAt = DateTime.Now;
                deck.Downloads = 0;
                deck.ShareId = code;
                HandleExceptions(dbRef.Child(code).SetRawJsonValueAsync(JsonConvert.SerializeObject(deck)).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // Handle the error...
                        promise.Reject(task.Exception);
                    }
                    else if (task.IsCompleted)
                    {
                        deck.ShareId = code;
                        promise.Resolve(deck);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext()),
                    exceptions =>
                    {
                        promise.Reject(exceptions);
                    });
                
            }).Catch(promise.Reject);
            return promise;
        }
        
        /// <summary>
        /// Holds 36 symbols, digits then uppercase letters. The int overload of Random.Range
        /// excludes its upper bound, so the index runs 0 to 35.
        /// </summary>
        private List<string> validChars = new List<string>(){ "0","1","2","3","4","5","6","7","8","9","A","B","C","D","E","F","G","H","I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z"};
        /// <summary>
        /// Six symbols drawn from 36 give 36^6 = 2,176,782,336 possible codes.
        /// </summary>
        private const int SHARE_CODE_LENGTH = 6;
        /// <summary>
        /// Resolves only once it finds a code with no existing node. On a hit it calls itself with
        /// the same promise, so the promise the caller holds settles with the first free code. It
        /// uses dbRef without CheckConnection, so it has to run after a connect.
        /// </summary>
        private IPromise<string> GetNewShareCode(Promise<string> promise = null)
        {
            var code = string.Empty;
            
            if(promise == null)
                promise = new Promise<string>();
            
            for (int i = 0; i < SHARE_CODE_LENGTH; i++)
                code += validChars[Random.Range(0, validChars.Count)];

            HandleExceptions(dbRef.Child(code).GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    // Handle the error...
                    promise.Reject(task.Exception);
                }
                else if (task.IsCompleted) {
                    var snapshot = task.Result;
                    if (snapshot != null && snapshot.Exists)
                        GetNewShareCode(promise);
                    else
                        promise.Resolve(code);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext()),
                exceptions =>
                {
                    promise.Reject(exceptions);
                });
            
            return promise;
        }
    }
}
