/*
 * Gives a card its own motion when it is not held. Each LateUpdate samples the card's displacement
 * into a velocity history, applies decaying inertia and spin, and nudges the card back inside 95%
 * of the camera's view through its Rigidbody2D. MouseControlUI drives it with BeginDrag and
 * EndDrag. During a drag the body is dynamic and solid; otherwise it is kinematic and a trigger.
 * While this card is held or coasting, its trigger contacts push overlapping cards through
 * KnockCard, and wall contacts reverse its inertia. Init must run before any drag, because the
 * scale tweens use the scale it records.
 */
using DG.Tweening;
using MivoNor.Extensions;
using MivoNor.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardInteraction : MonoBehaviour
{
  #region PUBLIC PROPERTIES

  public bool IsSlidingIn { get; set; }
  public Card CardInfo { get; private set; }
  public Vector3 StartPosition { get; private set; }

  #endregion

  #region PROPERTIES

  /// <summary>
  /// Mean of the sampled displacements, each already scaled by AdjustedFixedDeltaTime. LateUpdate
  /// adds one sample per frame, so after the first frame the history holds one to ten entries; an
  /// empty history yields NaN.
  /// </summary>
  public Vector2 Velocity
  {
    get
    {
      Vector2 avgVel = Vector2.zero;
      for (int i = 0; i < velocityList.Count; i++)
      {
        avgVel += velocityList[i];
      }

      avgVel /= velocityList.Count;

      return avgVel;
    }
  }

  /// <summary>
  /// With a fixed step of 0.02 s this is 0.6. It scales displacement samples, inertia, spin and
  /// knocks.
  /// </summary>
  private float AdjustedFixedDeltaTime => Time.fixedDeltaTime * 30;
  #endregion

  #region EVENT METHODS

  protected void OnCollisionEnter2D(Collision2D collision)
  {
    var wall = collision.gameObject.GetComponent<Wall>();
    if (wall != null && !IsSlidingIn)
    {
      if (wall.IsGlass)
        AudioController.Instance.CardBounceGlass();
      else
        AudioController.Instance.CardBounceWall();
      // Lets the next knock bounce this card away, and makes EndDrag reverse its fling.
      isInWall = true;
    }
  }

  protected void OnCollisionExit2D(Collision2D collision)
  {
    var wall = collision.gameObject.GetComponent<Wall>();
    if (wall != null)
      isInWall = false;
  }

  protected void OnTriggerEnter2D(Collider2D collision)
  {
    if (collision.gameObject.GetComponent<CardInteraction>() != null)
    {
      // Touching another card while loose gives a 50% chance of a random spin between -0.5 and
      // 0.5.
      if (!isDragging && UnityEngine.Random.value > 0.5f)
      {
        angularVelocity = UnityEngine.Random.Range(-0.5f, 0.5f);
      }
    }

    if (!isDragging)
    {
      knockAngle = UnityEngine.Random.Range(-20f, 20f);
    }

    // Hitting a wall while coasting reverses inertia at half strength, so (4, 0) becomes (-2, 0).
    if (collision.gameObject.GetComponent<Wall>() != null && inertia.magnitude != 0)
                inertia *= -.5f;
  }

  protected void OnTriggerStay2D(Collider2D collision)
  {
    var card = collision.gameObject.GetComponent<CardInteraction>();

    if (card != null)
    {
      if (isDragging || inertia != Vector2.zero)
      {
        // A moving card pushes the other card. Its average velocity is turned by the other card's
        // knock angle and scaled by Lerp(0, 0.15, 1 - dist/2). That gives 0.15 at distance 0,
        // 0.075 at 1, and nothing from 2 on, since Lerp clamps.
        var velocity = Velocity;
        if (velocity.magnitude > 0.01f)
        {
          float dist = Vector2.Distance(collision.gameObject.transform.position, transform.position);

          // Transform our 2D vector into a 3D Unity Vector
          Vector3 hitForce = new Vector3(velocity.x, velocity.y, 0);

          // Effect Knock Angle
          hitForce = Quaternion.Euler(0, 0, card.knockAngle) * hitForce;

          // Calculate Jostle Force
          Vector3 jostleForce = hitForce * Mathf.Lerp(0, 0.15f, 1 - dist / 2);

          // Apply the collision force
          card.KnockCard(jostleForce * AdjustedFixedDeltaTime);
        }
      }
    }

    // A resting card overlapping a wall counts as in the wall, so a later knock bounces it off.
    if (!isDragging && collision.gameObject.GetComponent<Wall>() != null && inertia.magnitude == 0)
      isInWall = true;

    // Every stay callback lifts the card another 0.1 units while it overlaps a HistoryWall.
    if (collision.gameObject.GetComponent<HistoryWall>() != null)
      transform.position += new Vector3(0, 0.1f, 0);
  }

  protected void OnTriggerExit2D(Collider2D collision)
  {
    if (collision.gameObject.GetComponent<Wall>() != null)
      isInWall = false;
  }

  protected void Start()
  {
    lastPosition = transform.position;

    _body = GetComponent<Rigidbody2D>();
    _collider = GetComponent<Collider2D>();

    mainCamera = Camera.main;
  }

  protected void LateUpdate()
  {
    // Velocity
    velocityList.Add((new Vector2(transform.position.x, transform.position.y) - lastPosition) * AdjustedFixedDeltaTime);
    lastPosition = new Vector2(transform.position.x, transform.position.y);
    if (velocityList.Count > 10)
    {
      velocityList.RemoveAt(0);
    }

    // Inertia
    if (inertia != Vector2.zero)
    {
      transform.position += new Vector3(inertia.x, inertia.y, 0) * AdjustedFixedDeltaTime;
      // Decays by linearDrag each frame and stops below 0.01. At 0.98, a speed of 1 stops after
      // about 228 frames.
      inertia *= linearDrag;
      if (inertia.magnitude < 0.01f)
        inertia = Vector2.zero;
    }

    if (angularVelocity != 0)
    {
      transform.eulerAngles += new Vector3(0, 0, angularVelocity) * AdjustedFixedDeltaTime;
      angularVelocity *= angularDrag;
      if (Mathf.Abs(angularVelocity) < 0.01f)
        angularVelocity = 0;
    }

    // Keep on screen
    var maxY = mainCamera.orthographicSize * 0.95f;
    // For example, orthographic size 5 and aspect 16:9 give limits of 4.75 and about 8.44. Past a
    // limit, the card moves 0.08 units per frame toward the centre on that axis.
    var maxX = maxY * mainCamera.aspect;
    Vector2 interactForce = Vector2.zero;
    if (transform.position.x < -maxX || transform.position.x > maxX)
    {
      interactForce = new Vector2(0.08f * Mathf.Sign(maxX - transform.position.x), interactForce.y) ;
    }
    if (transform.position.y < -maxY || transform.position.y > maxY)
    {
      interactForce = new Vector2(interactForce.x, 0.08f * Mathf.Sign(maxY - transform.position.y));
    }
    _body.MovePosition(new Vector2(transform.position.x, transform.position.y) + interactForce);
  }

  #endregion
  #region PUBLIC METHODS
  public void Init(Card card, Vector3 startPosition)
  {
    CardInfo = card;
    StartPosition = startPosition;
    originalScale = transform.localScale.x;
  }

  /// <summary>
  /// Ignored while held. Against a wall, the knock becomes reversed inertia and clears the wall
  /// flag. Otherwise the card is shifted directly, but only if it has no inertia of its own.
  /// </summary>
  private void KnockCard(Vector3 amount)
  {
    if (isDragging)
      return;

    if (isInWall)
    {
      inertia = -amount;
      isInWall = false;
    }
    else
    {
      if (inertia.magnitude == 0f)
        transform.position += amount;
    }
  }

  public void BeginDrag(MouseControlUI controller)
  {
    inertia = Vector2.zero;
    angularVelocity = 0;
    this.controller = controller;
    // A held card is a solid dynamic body, so it gets collision callbacks. DOKill stops any
    // running tween before the 10% scale-up.
    _body.bodyType = RigidbodyType2D.Dynamic;
    _collider.isTrigger = false;
    isDragging = true;
    transform.DOKill();
    transform.DOScale(originalScale * 1.1f, 0.1f);
  }

  public void EndDrag()
  {
    transform.DOKill();
    transform.DOScale(originalScale, 0.1f);

    // Release speed is the sampled velocity, reversed against a wall and capped at maxSpeed. With
    // the default cap of 10, a speed of 20 is halved to 10. A speed of 5 or more plays the fling
    // sound.
    inertia = Velocity * (isInWall ? -1 : 1);

    if (inertia.magnitude > maxSpeed)
    {
      inertia *= maxSpeed / inertia.magnitude;
    }

    if (inertia.magnitude >= flingInertia)
    {
      AudioController.Instance.CardFling();
    }

    controller = null;
    _body.angularVelocity = 0;
    _body.velocity = Vector2.zero;
    _body.bodyType = RigidbodyType2D.Kinematic;
    _collider.isTrigger = true;
    isDragging = false;
  }

  #endregion

  #region PRIVATE FIELDS and METHODS

  [Header("Settings")]
  [SerializeField]
  private float linearDrag = 0.98f;
  [SerializeField]
  private float angularDrag = 0.9f;
  [SerializeField]
  private float maxSpeed = 10f;
  [SerializeField]
  private float flingInertia = 5f;

  // Movement
  private List<Vector2> velocityList = new List<Vector2>();

  // Cached refs
  private MouseControlUI controller;
  private Rigidbody2D _body;
  private Collider2D _collider;
  private Camera mainCamera;

  // State
  private bool isInWall;
  private Vector2 lastPosition;
  private bool isDragging = false;
  private float knockAngle;
  private Vector2 inertia;
  private float angularVelocity;


  private float originalScale;

  #endregion
}
