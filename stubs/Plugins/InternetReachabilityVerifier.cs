// Stand-in for the Internet Reachability Verifier plug-in: asks its URL setting over HTTP (GET) when
// enabled and again every few seconds. A 2xx answer gives NetVerified, anything else
// NetVerificationFailed; with no URL set the status stays Offline. The request runs on a background
// task that the coroutine polls, so the status changes on the player loop.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
  public enum Status { Offline, PendingVerification, NetVerified, NetVerificationFailed }

  private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

  public static InternetReachabilityVerifier Instance { get; private set; }

  /// <summary>The address to ask (the deck-sharing server, from the example's --database).</summary>
  public string customMethodURL = "";
  public float recheckSeconds = 3f;

  public Status status { get; private set; } = Status.Offline;

  private void Awake() => Instance = this;

  private void OnEnable() => StartCoroutine(Verify());

  private IEnumerator Verify()
  {
    while (true)
    {
      string url = customMethodURL;
      if (string.IsNullOrEmpty(url)) status = Status.Offline;
      else
      {
        if (status == Status.Offline) status = Status.PendingVerification;
        Task<bool> ask = Task.Run(() => Ask(url));
        yield return new WaitUntil(() => ask.IsCompleted);
        status = ask.Result ? Status.NetVerified : Status.NetVerificationFailed;
      }
      yield return new WaitForSeconds(recheckSeconds);
    }
  }

  private static async Task<bool> Ask(string url)
  {
    try
    {
      using (HttpResponseMessage answer = await http.GetAsync(url)) return answer.IsSuccessStatusCode;
    }
    catch (Exception) { return false; }
  }
}
