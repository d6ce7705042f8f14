/*
 * Inspector-button helpers for the sharing backend. One fetches a shared deck by id. The other
 * uploads a deck built from the name and card-id fields. Each logs the result as JSON or logs the
 * exception.
 */
using UnityEngine;
using NaughtyAttributes;

using Newtonsoft.Json;
using System.Collections.Generic;
using MivoNor.Utils;

public class SharingTests : MonoBehaviour
{
  [Header("Get Deck")]
  [SerializeField]
  private string getShareId;


  [Header("Upload Deck")]
  [SerializeField]
  private string deckName;
  [SerializeField]
  private List<string> cards = new List<string>();

  [Button()]
  private void GetDeck()
  {
    BralaLor.Serverless.SharingManager.Instance.FunctionSet.GetDeck(getShareId)
      .Then((Deck deck) =>
      {
        Debug.Log(JsonConvert.SerializeObject(deck));
      })
      .Catch(ex =>
      {
        Debug.LogException(ex);
      });
  }

  [Button()]
  private void UploadDeck()
  {
    // Deck is a ScriptableObject, so it must be created through CreateInstance rather than a
    // constructor.
    var inputDeck = ScriptableObject.CreateInstance<Deck>();
    inputDeck.Name = deckName;
    inputDeck.CardIds = cards;
    BralaLor.Serverless.SharingManager.Instance.FunctionSet.UploadDeck(inputDeck).Then((Deck newDeck) =>
    {
      Debug.Log(JsonConvert.SerializeObject(newDeck));
    })
    .Catch(ex =>
    {
      Debug.LogException(ex);
    });
  }


}
