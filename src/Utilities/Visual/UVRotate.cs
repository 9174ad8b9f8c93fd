/*
 * Spins each listed transform about its local Z axis by 360 times rotationsPerSecond times
 * deltaTime degrees per frame, so a rate of 0.5 over a 0.02-second frame gives 3.6 degrees.
 */
using UnityEngine;

namespace Utilities.Visual
{
    public class UVRotate : MonoBehaviour
    {
        public float rotationsPerSecond;
        public Transform[] objects;

        private void Update()
        {
            float rotations = Time.deltaTime;
            foreach (Transform obj in objects)
            {
                obj.Rotate(0, 0, 360 * rotationsPerSecond * rotations);
            }
        }
    }
}
