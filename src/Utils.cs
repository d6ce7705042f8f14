/*
 * Helpers for the keyboard-aware scrolling on the setup screen. One asks the Android view how much
 * of the screen its visible display frame leaves out and returns that as a fraction of
 * Screen.height. The other tests whether two RectTransforms overlap by comparing their world-space
 * bounding rectangles.
 */
using UnityEngine;

public static class Utils
{
    public static float GetKeyboardHeight()
    {
        var result = 285f;
        using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            var view = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView");
            using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect"))
            {
                view.Call("getWindowVisibleDisplayFrame", rect);
                // Height not covered by the visible frame, divided by the screen height: a 1920
                // screen with a 1152-high frame gives 768 / 1920 = 0.4.
                result = Screen.height - rect.Call<int>("height");
                result /= Screen.height;
            }
        }

        return result;
    }

    //Modified from https://support.unity3d.com/hc/en-us/articles/208500946-How-to-check-if-a-RectTransform-overlaps
    public static bool RectOverlaps(RectTransform rectTransform1, RectTransform rectTransform2)
    {
        Vector3[] byReferenceCorners = new Vector3[4];

        //Rect 1
        rectTransform1.GetWorldCorners(byReferenceCorners);
        // Corners 0 and 2 are the bottom-left and top-right, so rotation is ignored and the rect
        // is their axis-aligned span.
        Rect rect1 = new Rect(byReferenceCorners[0].x, byReferenceCorners[0].y, byReferenceCorners[2].x - byReferenceCorners[0].x, byReferenceCorners[2].y - byReferenceCorners[0].y);

        //Rect 2
        rectTransform2.GetWorldCorners(byReferenceCorners);
        Rect rect2 = new Rect(byReferenceCorners[0].x, byReferenceCorners[0].y, byReferenceCorners[2].x - byReferenceCorners[0].x, byReferenceCorners[2].y - byReferenceCorners[0].y);

        return rect1.Overlaps(rect2);
    }
}
