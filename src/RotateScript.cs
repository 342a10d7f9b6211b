/*
 * Spins its object at RotationSpeed degrees per second on each axis, scaled by frame time, while
 * the game has started and is not over.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class RotateScript : MonoBehaviour
    {
        public Vector3 RotationSpeed;

        private void Update()
        {
            if (GameManager.Gm.GameOver) return;
            if (!GameManager.Gm.GameStarted) return;
            
            transform.Rotate(
                RotationSpeed.x * Time.deltaTime,
                RotationSpeed.y * Time.deltaTime,
                RotationSpeed.z * Time.deltaTime
            );
        }
    }
}
