/*
 * Wall whose box collider width is set to its RectTransform's absolute width, keeping the height.
 * This happens at the end of the frame after enabling.
 */
using System.Collections;
using UnityEngine;

public class HistoryWall : Wall
{
  protected void OnEnable()
  {
    StartCoroutine(CR_SetSize());
  }

  private IEnumerator CR_SetSize()
  {
    yield return new WaitForEndOfFrame();
    var rectTrans = GetComponent<RectTransform>();
    var box = GetComponent<BoxCollider2D>();
    box.size = new Vector2(Mathf.Abs(rectTrans.rect.width), box.size.y);
  }
}
