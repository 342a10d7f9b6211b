/*
 * Short-lived shield that lasts 1.8 seconds from each enable and then turns itself off, destroying
 * any red, blue, green or yellow tagged object it touches in that time.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class ProtectionPlayer : MonoBehaviour
    {
        private float _countdown = 1.8f;

        void Start()
        {
        }

        private void OnEnable()
        {
            // Restarts the timer on each enable, since GameManager re-enables the same object for
            // a continue.
            _countdown = 1.8f;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(TagAndString.BlueTag) || other.gameObject.CompareTag(TagAndString.GreenTag) ||
                other.gameObject.CompareTag(TagAndString.YellowTag) || other.gameObject.CompareTag(TagAndString.RedTag))
            {
                GameManager.Gm.PlayProtectionSound();
                Destroy(other.gameObject);
            }
        }

        private void Update()
        {
            if (!gameObject.activeInHierarchy) return;
            _countdown -= Time.deltaTime;
            if (_countdown <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
