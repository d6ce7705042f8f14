/*
 * Moves the object up and down around its starting position along a sine wave of the given
 * amplitude and frequency.
 */
using UnityEngine;

namespace MivoNor.Utils
{
    public class SmoothBob : MonoBehaviour
    {
        public float amplitude = 1f;
        public float frequency = 1f;

        private float current;
        private Vector3 startVal;

        protected void Start()
        {
            // A random starting phase keeps several bobbing objects out of step.
            current = Random.Range(0f, Mathf.PI * 2);
            startVal = transform.position;
        }

        protected void Update()
        {
            transform.position = startVal + new Vector3(0, amplitude * Mathf.Sin(frequency * current), 0);
            current += Time.smoothDeltaTime;
            current = Mathf.Repeat(current, Mathf.PI * 10);
        }
    }
}
