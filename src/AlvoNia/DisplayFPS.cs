/*
 * Shows a frames-per-second readout in the TextMeshPro text on the same object, refreshed by a
 * coroutine started in Start.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace AlvoNia
{
    public class DisplayFPS : MonoBehaviour
    {
        [SerializeField] private float frequency = 0.5f;

        private TextMeshProUGUI counter;
        public int FramesPerSec { get; protected set; }

        private void Start()
        {
            counter = GetComponent<TextMeshProUGUI>();
            counter.text = "";
            StartCoroutine(FPS());
        }

        /// <summary>
        /// Counts frames across each wait and divides by the real time that passed, not frequency,
        /// since WaitForSeconds uses scaled time; e.g. 31 frames in 0.52 s rounds to 60.
        /// </summary>
        private IEnumerator FPS()
        {
            while (true)
            {
                // Capture frame-per-second
                var lastFrameCount = Time.frameCount;
                var lastTime = Time.realtimeSinceStartup;
                yield return new WaitForSeconds(frequency);
                var timeSpan = Time.realtimeSinceStartup - lastTime;
                var frameCount = Time.frameCount - lastFrameCount;

                // Display it
                FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
                counter.text = "FPS: " + FramesPerSec;
            }
        }
    }
}
