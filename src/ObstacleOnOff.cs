/*
 * Keeps an obstacle's physics off until the player comes near. Update turns on its collider and a
 * dynamic Rigidbody2D once the player is within 6.5 units, and leaving the camera view turns them
 * off again. _active makes the switch-on happen once per approach.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class ObstacleOnOff : MonoBehaviour
    {
        private Collider2D _collider2D;
        private bool _active;
        private float _activationDistance = 6.5f;

        void Start()
        {
            _collider2D = GetComponent<Collider2D>();
        }

        private void OnBecameInvisible()
        {
            TurnOffPhysic();
        }

        private void OnBecameVisible()
        {
        }

        private void TurnOnPhysic()
        {
            _collider2D.enabled = true;
            Rigidbody2D body2D = gameObject.GetComponent<Rigidbody2D>();
            if (body2D == null)
            {
                // A body created here weighs twice its automatic mass (for example, 1.5 becomes
                // 3), with no drag and no gravity.
                body2D = gameObject.AddComponent<Rigidbody2D>();
                body2D.useAutoMass = true;
                float mass = body2D.mass;
                mass *= 2;
                body2D.useAutoMass = false;
                body2D.mass = mass;
                body2D.drag = 0f;
                body2D.angularDrag = 0f;
                body2D.gravityScale = 0f;
            }
            else
            {
                // An existing body is woken and made dynamic again.
                body2D.WakeUp();
                if (body2D.isKinematic)
                {
                    body2D.isKinematic = false;
                }
            }
        }

        private void TurnOffPhysic()
        {
            // Clearing _active lets Update switch the physics back on at the next approach.
            _active = false;
            _collider2D.enabled = false;
            Rigidbody2D body2D = gameObject.GetComponent<Rigidbody2D>();
            if (body2D != null)
            {
                body2D.isKinematic = true;
            }
        }

        private void OnDestroy()
        {
            Destroy(gameObject); // if we destroy a obstacle that not active
        }

        private void Update()
        {
            float distanceToPlayer = Vector3.Distance(transform.position,
                GameManager.Gm.PlayerPos.position);
            if (distanceToPlayer <= _activationDistance)
            {
                if (!_active)
                {
                    TurnOnPhysic();
                    _active = true;
                }
            }
        }
    }
}
