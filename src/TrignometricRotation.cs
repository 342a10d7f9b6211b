/*
 * Swings its object around its starting local angles: each axis is start + sin(time × frequency) ×
 * limit. For example, a limit of 30 and a frequency of 2 swing ±30 degrees with a period of about
 * 3.14 seconds. Time is measured from the scene load, so after a halt the swing resumes at the
 * current phase rather than where it stopped.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class TrignometricRotation : MonoBehaviour
    {
        public Vector3 RotationLimit;
        public Vector3 RotationFrequency;

        private Vector3 _startRotation, _finalRotation;

        void Start()
        {
            _startRotation = transform.localEulerAngles;
        }

        void Update()
        {
            if (!GameManager.Gm.GameStarted) return;
            if (GameManager.Gm.GameOver) return;

            _finalRotation.x = _startRotation.x + Mathf.Sin(Time.timeSinceLevelLoad * RotationFrequency.x) *
                RotationLimit.x;
            _finalRotation.y = _startRotation.y + Mathf.Sin(Time.timeSinceLevelLoad * RotationFrequency.y) *
                RotationLimit.y;
            _finalRotation.z = _startRotation.z + Mathf.Sin(Time.timeSinceLevelLoad * RotationFrequency.z) *
                RotationLimit.z;

            transform.localEulerAngles = _finalRotation;
        }
    }
}
