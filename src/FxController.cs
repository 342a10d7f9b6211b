using UnityEngine;

namespace Game.Scripts
{
    /// <summary>
    /// Stops its particle system while off screen and plays it again when it comes back.
    /// </summary>
    public class FxController : MonoBehaviour
    {
        private ParticleSystem _particleSystem;

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        private void OnBecameInvisible()
        {
            _particleSystem.Stop();
        }

        private void OnBecameVisible()
        {
            _particleSystem.Play();
        }
    }
}
