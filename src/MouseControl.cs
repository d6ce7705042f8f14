/*
 * Drags 3D rigidbodies with a HingeJoint on this object's own body. When idle, the joint holds the
 * anchor body. A long press, or a pan that finds no grab yet, casts a ray along +z from the touch
 * point and joins the hit body to the joint at the touched spot. Pans then move this body, and the
 * joint pulls the grabbed body along. LateUpdate keeps the grabbed body's last ten velocities.
 * Ending a pan restores the anchor and applies their average one physics step later; ending a
 * press releases the body without velocity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MouseControl : MonoBehaviour
{
  #region EVENT METHODS
  protected void Start()
  {
    // TouchKitManager's events are static, so OnDestroy must remove these handlers or they outlive
    // this object.
    TouchKitManager.OnPan += OnPan;
    TouchKitManager.OnPanComplete += OnPanComplete;
    TouchKitManager.OnLongPress += OnLongPress;
    TouchKitManager.OnPressComplete += OnPressComplete;

    rb = GetComponent<Rigidbody>();
    joint = GetComponent<HingeJoint>();
    mainCamera = Camera.main;
    joint.connectedBody = anchor;
  }

  protected void OnDestroy()
  {
    TouchKitManager.OnPan -= OnPan;
    TouchKitManager.OnPanComplete -= OnPanComplete;
    TouchKitManager.OnLongPress -= OnLongPress;
    TouchKitManager.OnPressComplete -= OnPressComplete;
  }

  protected void LateUpdate()
  {
    if (hasControl)
    {
      lastConnectedVelocity.Add(joint.connectedBody.velocity);
      if (lastConnectedVelocity.Count > 10)
      {
        lastConnectedVelocity.RemoveAt(0);
      }
    }
  }
  #endregion

  #region PRIVATE METHODS

  #region EVENT HANDLERS
  private void OnLongPress(Vector2 tapLocation)
  {
    var mousePos = mainCamera.ScreenToWorldPoint(new Vector3(tapLocation.x, tapLocation.y, 0));
    transform.position = new Vector3(mousePos.x, mousePos.y, 0);

    // The hit body's motion is zeroed so it does not carry its previous velocity into the grab.
    if (Physics.Raycast(new Ray(mousePos, Vector3.forward), out RaycastHit hit) && hit.rigidbody != null)
    {
      hit.rigidbody.velocity = Vector3.zero;
      hit.rigidbody.angularVelocity = Vector3.zero;
      // The anchor is stored in the grabbed body's local space, so it hangs from the exact point
      // touched.
      joint.connectedAnchor = hit.rigidbody.transform.InverseTransformPoint(hit.point);
      joint.connectedBody = hit.rigidbody;
      hasControl = true;
    }
  }

  private void OnPressComplete()
  {
    if (hasControl)
    {
      joint.connectedBody = anchor;
      hasControl = false;
    }
  }

  private void OnPan(TKPanRecognizer pan)
  {
    var mousePos = mainCamera.ScreenToWorldPoint(new Vector3(pan.endPoint.x, pan.endPoint.y, 0));
    // While a body is held, only this joint body follows the finger. Until then, every pan event
    // retries the raycast, so sliding onto a body grabs it.
    if (hasControl)
    {
      mousePos.z = 0;
      rb.MovePosition(mousePos);
    }
    else
    {
      transform.position = new Vector3(mousePos.x, mousePos.y, 0);

      if (Physics.Raycast(new Ray(mousePos, Vector3.forward), out RaycastHit hit) && hit.rigidbody != null)
      {
        hit.rigidbody.velocity = Vector3.zero;
        hit.rigidbody.angularVelocity = Vector3.zero;
        joint.connectedAnchor = hit.rigidbody.transform.InverseTransformPoint(hit.point);
        joint.connectedBody = hit.rigidbody;
        hasControl = true;
      }

      rb.MovePosition(new Vector3(mousePos.x, mousePos.y, 0));
    }
  }

  private void OnPanComplete(TKPanRecognizer pan)
  {
    if (hasControl)
    {
      // Kept before the joint is reset, because the reset replaces connectedBody with the anchor.
      var releaseBody = joint.connectedBody;
      joint.connectedBody = anchor;
      hasControl = false;

      StartCoroutine(CR_CheckReleaseVelocity(releaseBody));
    }
  }

  /// <summary>
  /// Waits one physics step after release, then applies the average of the grab's sampled
  /// velocities, clamped to 30, and clears them. With no samples the average is NaN.
  /// </summary>
  private IEnumerator CR_CheckReleaseVelocity(Rigidbody releaseBody)
  {
    yield return new WaitForFixedUpdate();

    var avgVel = Vector3.zero;
    for(int i = 0; i < lastConnectedVelocity.Count; i++)
    {
      avgVel += lastConnectedVelocity[i];
    }
    avgVel /= lastConnectedVelocity.Count;

    if (avgVel.magnitude > 30)
    {
      avgVel *= 30 / avgVel.magnitude;
    }

    releaseBody.velocity = avgVel;
    lastConnectedVelocity.Clear();
  }
  #endregion

  #endregion

  #region PRIVATE FIELDS

  [SerializeField]
  private Rigidbody anchor;
  [SerializeField]
  private float velocityMultipier = 10;

  private List<Vector3> lastConnectedVelocity = new List<Vector3>();
  private Rigidbody rb;
  private HingeJoint joint;
  private Camera mainCamera;
  private bool hasControl;

  #endregion
}
