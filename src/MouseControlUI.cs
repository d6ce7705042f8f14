/*
 * Drags 2D cards with TouchKit pan gestures and handles taps on cards. The first pan event over a
 * card picks the card with the lowest z, records the finger offset and calls BeginDrag. Later pan
 * events only update dragTarget. FixedUpdate moves the card's body toward that target at a capped
 * speed and swings its rotation around cupTransform. Pan completion calls DropCard, which calls
 * EndDrag and pushes earlier dragged cards slightly back in z. A tap shows and removes a card in
 * game, or just removes it on the menu.
 */
using MivoNor.Extensions;
using MivoNor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class MouseControlUI : MonoBehaviour
{
  [SerializeField]
  private float cardFollowSpeed = 5f;

  [SerializeField]
  private Transform cupTransform;

  private List<CardInteraction> interactedCardList = new List<CardInteraction>();
  private bool isPanning;

  private float lastRot;

  private GameObject dragObject;
  private Rigidbody2D dragBody;
  private Vector2 dragOffset;
  private Vector2 dragTarget;

  private float AdjustedFixedDeltaTime => Time.fixedDeltaTime * 30;

  protected void OnEnable()
  {
    TouchKitManager.OnPan += OnPan;
    TouchKitManager.OnPanComplete += OnPanComplete;
    TouchKitManager.OnTap += OnTap;
  }

  protected void OnDisable()
  {
    TouchKitManager.OnPan -= OnPan;
    TouchKitManager.OnPanComplete -= OnPanComplete;
    TouchKitManager.OnTap -= OnTap;
  }

  protected void FixedUpdate()
  {
    if (dragObject != null)
    {
      // A change of 20 degrees or more since the last step means something else spun the card. The
      // card then only snaps to the nearest right angle: 100 degrees rounds to 90.
      float angleDist = Mathf.Abs(Mathf.DeltaAngle(dragBody.transform.eulerAngles.z, lastRot));
      // Steps at most cardFollowSpeed × 0.6, which is 3 units per step with the defaults and a
      // 0.02 s step.
      Vector2 targetXY = Vector2.MoveTowards(new Vector2(dragObject.transform.position.x, dragObject.transform.position.y), dragTarget, cardFollowSpeed * AdjustedFixedDeltaTime);
      // Rotation follows a share of the angle the move sweeps around the cup. A 10 degree sweep
      // turns the card 10 × 0.4 × 0.6 = 2.4 degrees.
      float angle = Vector2.SignedAngle(dragObject.transform.position - cupTransform.position, new Vector3(targetXY.x, targetXY.y, 0) - cupTransform.position) * 0.4f * AdjustedFixedDeltaTime;

      if (angleDist < 20)
      {
        dragBody.MovePosition(targetXY);
        dragBody.MoveRotation(dragObject.transform.eulerAngles.z + angle);
      }
      else
      {
        dragBody.MoveRotation(Mathf.Round(dragBody.transform.eulerAngles.z / 90) * 90);
      }

      lastRot = dragObject.transform.eulerAngles.z;
    }
  }

  private void OnTap(Vector2 tapLocation)
  {
    // If this is the InGame Screen, bring up card image on modal if tapped
    if (UIManager.Instance != null)
    {
      if (UIManager.Instance.ScreenManager.CurrentScreen == UIManager.Instance.InGameScreen && !UIManager.Instance.ScreenManager.HasModalOpen &&
      !UIManager.Instance.InGameScreen.IsShowingCard)
      {
        var hitColliders = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(new Vector3(tapLocation.x, tapLocation.y, Camera.main.transform.position.z)));
        hitColliders = hitColliders.Where(c => c.GetComponent<CardInteraction>() != null).ToArray();

        if (hitColliders != null && hitColliders.Length > 0)
        {
          // Lowest z wins. Dragging sets z to -2 and dropping to -1, while drops push other cards
          // back, so the most recently handled card is chosen.
          var col = hitColliders.OrderBy(c => c.transform.position.z).First();

          if (col != null)
          {
            var card = col.GetComponent<CardInteraction>();
            if (card != null)
            {
              UIManager.Instance.InGameScreen.ShowCard(card.CardInfo, false);

              Destroy(card.gameObject);
            }
          }
        }
      }
    }
    // If not, assume it's the Menu Screen just to destroy the card
    else
    {
      var hitColliders = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(new Vector3(tapLocation.x, tapLocation.y, Camera.main.transform.position.z)));
      hitColliders = hitColliders.Where(c => c.GetComponent<CardInteraction>() != null).ToArray();
      if (hitColliders != null && hitColliders.Length > 0)
      {
        // On the menu, the first collider returned is removed, with no z ordering.
        Destroy(hitColliders[0].gameObject);
      }
    }
  }

  private void OnPan(TKPanRecognizer pan)
  {
    if (UIManager.Instance != null)
    {
      // These guards apply only when a UIManager exists; without one, panning is never blocked.
      if (UIManager.Instance.InGameScreen.IsShowingCard || UIManager.Instance.ScreenManager.HasModalOpen)
        return;
    }

    Vector2 movePosition = Camera.main.ScreenToWorldPoint(new Vector3(pan.endPoint.x, pan.endPoint.y, Camera.main.transform.position.z));
    
    // isPanning is set only once a card is hit, so each pan event retries the hit test until a
    // drag starts.
    if (!isPanning)
    {
      var hitColliders = Physics2D.OverlapPointAll(movePosition);
      hitColliders = hitColliders.Where(c => c.GetComponent<CardInteraction>() != null).ToArray();

      if (hitColliders != null && hitColliders.Length > 0)
      {
        var col = hitColliders.OrderBy(c => c.transform.position.z).First();
        dragObject = col.gameObject;
        dragBody = dragObject.GetComponent<Rigidbody2D>();
        lastRot = dragObject.transform.eulerAngles.z;
        // The offset keeps the card's grip point under the finger rather than centring the card on
        // it.
        dragOffset = new Vector2(dragObject.transform.position.x, dragObject.transform.position.y) - movePosition;

        var card = dragObject.GetComponent<CardInteraction>();
        if (card != null)
        {
          card.transform.SetAsLastSibling();
          card.transform.position = new Vector3(card.transform.position.x, card.transform.position.y, -2);
          card.BeginDrag(this);

          // Add interacted card to list to animate
          if (!interactedCardList.Contains(card))
            interactedCardList.Add(card);
        }

        isPanning = true;
      }
    }

    if (dragObject != null)
    {
      var hits = Physics2D.OverlapPointAll(movePosition);
      Collider2D wallCol = hits.FirstOrDefault(c => c.GetComponent<Wall>() != null);
      dragTarget = movePosition + dragOffset;
    }
  }

  private void OnPanComplete(TKPanRecognizer pan)
  {
    DropCard();

    isPanning = false;
  }

  /// <summary>
  /// Does nothing when no card is held.
  /// </summary>
  public void DropCard()
  {
    if (dragObject != null)
    {
      var card = dragObject.GetComponent<CardInteraction>();
      if (card != null)
      {
        card.transform.position = new Vector3(card.transform.position.x, card.transform.position.y, -1);
        card.EndDrag();

        // Animate cards so it looks like they're overlapping
        for (int i = 0; i < interactedCardList.Count; i++)
        {
          var c = interactedCardList[i];
          if (c != card)
          {
            if (c != null)
            {
              // Subtracting -0.01 raises z by 0.01, so each drop moves other touched cards one
              // step behind the dropped card.
              c.transform.position -= new Vector3(0, 0, -0.01f);
            }
            else
            {
              // Destroyed cards compare equal to null; they are removed, and i is stepped back so
              // the next entry is not skipped.
              interactedCardList.RemoveAt(i);
              i--;
            }
          }
        }
      }

      dragObject = null;
      dragBody = null;
    }
  }
}
