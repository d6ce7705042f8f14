/*
 * Turns the object from mouse movement and smooths it by averaging recent running totals of mouse
 * input per axis. Each frame, the chosen axes add input to their totals, push the totals into a
 * short history, then average and clamp that history. The local rotation is rebuilt from the
 * rotation captured at Start, so nothing else should drive this transform's local rotation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MivoNor.Utils
{
    public class SmoothMouseLook : MonoBehaviour
    {

        [Header("Settings")]
        public RotationAxes axes = RotationAxes.Both;
        public float sensitivityX = 2F;
        public float sensitivityY = 2F;

        public float minimumX = -360F;
        public float maximumX = 360F;

        public float minimumY = -60F;
        public float maximumY = 60F;

        /// <summary>
        /// The history drops its oldest entry once the count reaches this value after adding, so 20
        /// keeps the last 19 frames. It needs to be above 1: at 1 the list is emptied right after
        /// each add.
        /// </summary>
        public float frameCounter = 20;
        public bool disableCursor = false;

        /// <summary>
        /// Raw totals of scaled mouse input. They are never clamped; only their average is.
        /// </summary>
        float rotationX = 0F;
        float rotationY = 0F;

        List<float> rotArrayX = new List<float>();
        float rotAverageX = 0F;

        List<float> rotArrayY = new List<float>();
        float rotAverageY = 0F;

        Quaternion originalRotation;

        public enum RotationAxes { Both, X, Y}

        protected void Start()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            // Freezes physics rotation on a Rigidbody so collisions don't turn an object this
            // script steers.
            if (body) { body.freezeRotation = true; }
            originalRotation = transform.localRotation;

            Cursor.visible = !disableCursor;
        }

        protected void Update()
        {
            if (axes == RotationAxes.Both)
            {
                rotAverageY = 0f;
                rotAverageX = 0f;

                rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
                rotationX += Input.GetAxis("Mouse X") * sensitivityX;

                rotArrayY.Add(rotationY);
                rotArrayX.Add(rotationX);

                if (rotArrayY.Count >= frameCounter)
                {
                    rotArrayY.RemoveAt(0);
                }
                if (rotArrayX.Count >= frameCounter)
                {
                    rotArrayX.RemoveAt(0);
                }

                for (int j = 0; j < rotArrayY.Count; j++)
                {
                    rotAverageY += rotArrayY[j];
                }
                for (int i = 0; i < rotArrayX.Count; i++)
                {
                    rotAverageX += rotArrayX[i];
                }

                rotAverageY /= rotArrayY.Count;
                rotAverageX /= rotArrayX.Count;

                // Clamping applies to the average, not the totals, so moving past a limit keeps
                // growing the total, and the view only moves again once the total comes back
                // within the limits.
                rotAverageY = ClampAngle(rotAverageY, minimumY, maximumY);
                rotAverageX = ClampAngle(rotAverageX, minimumX, maximumX);

                // Pitch turns about Vector3.left so positive mouse Y tilts up. Yaw is applied
                // before pitch, so pitch uses the already turned local axis and no roll builds up.
                Quaternion yQuaternion = Quaternion.AngleAxis(rotAverageY, Vector3.left);
                Quaternion xQuaternion = Quaternion.AngleAxis(rotAverageX, Vector3.up);

                transform.localRotation = originalRotation * xQuaternion * yQuaternion;
            }
            else if (axes == RotationAxes.X)
            {
                rotAverageX = 0f;

                rotationX += Input.GetAxis("Mouse X") * sensitivityX;

                rotArrayX.Add(rotationX);

                if (rotArrayX.Count >= frameCounter)
                {
                    rotArrayX.RemoveAt(0);
                }

                for (int i = 0; i < rotArrayX.Count; i++)
                {
                    rotAverageX += rotArrayX[i];
                }

                rotAverageX /= rotArrayX.Count;

                rotAverageX = ClampAngle(rotAverageX, minimumX, maximumX);

                Quaternion xQuaternion = Quaternion.AngleAxis(rotAverageX, Vector3.up);
                transform.localRotation = originalRotation * xQuaternion;
            }
            else
            {
                rotAverageY = 0f;

                rotationY += Input.GetAxis("Mouse Y") * sensitivityY;

                rotArrayY.Add(rotationY);

                if (rotArrayY.Count >= frameCounter)
                {
                    rotArrayY.RemoveAt(0);
                }

                for (int j = 0; j < rotArrayY.Count; j++)
                {
                    rotAverageY += rotArrayY[j];
                }

                rotAverageY /= rotArrayY.Count;

                rotAverageY = ClampAngle(rotAverageY, minimumY, maximumY);

                Quaternion yQuaternion = Quaternion.AngleAxis(rotAverageY, Vector3.left);
                transform.localRotation = originalRotation * yQuaternion;
            }

            // Set every frame, so changing disableCursor at runtime takes effect at once.
            Cursor.visible = !disableCursor;
        }

        public static float ClampAngle(float angle, float min, float max)
        {
            // % keeps the sign, so 400 becomes 40 and -370 becomes -10 before clamping. With the
            // default X limits of -360 and 360, yaw is not limited at all.
            angle = angle % 360;
            return Mathf.Clamp(angle, min, max);
        }
    }
}
