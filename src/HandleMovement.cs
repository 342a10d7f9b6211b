/*
 * Player controller. While the game runs, the player either follows a held pointer or rises on its
 * own, and its colour decides what it may hit. The active colour is stored as the object's name; a
 * collision with an object whose tag matches that name knocks the object loose, and any other
 * collision ends the game. Trigger tags drive stage spawning and clean-up in GameManager, colour
 * switches, the finish, and instruction prompts.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class HandleMovement : MonoBehaviour
    {
        private Rigidbody2D _rb;
        private Vector2 _mousePos, _offset;
        private bool _clicked;
        /// <summary>
        /// Indexed by colour. Each entry becomes the object's name and must equal the tag of
        /// obstacles of that colour.
        /// </summary>
        public string[] Names;

        [SerializeField] private GameObject[] _playerColors;
        [SerializeField] private int _playerStartIndex;

        // 0 red, 1 blue, 2 green, 3 yellow

        private void Start()
        {
            _rb = GetComponent<Rigidbody2D>();
            _offset = transform.position;
            // GameManager.Gm must already be assigned here, because the status bar colour is
            // updated too.
            ChangePlayersColor(_playerStartIndex);
        }

        private void ChangePlayersColor(int index)
        {
            // The name is what OnCollisionEnter2D compares obstacle tags against.
            transform.name = Names[index];
            foreach (var t in _playerColors)
            {
                t.SetActive(false);
            }

            _playerColors[index].SetActive(true);
            GameManager.Gm.ChangeStatusBarColor(index);
        }

        private void FixedUpdate()
        {
            if (!GameManager.Gm.GameStarted) return;
            if (GameManager.Gm.GameOver) return;
            if (GameManager.Gm.GamePause) return;

            float z = (transform.position - Camera.main.transform.position).z;
            // Limits are taken from viewport coordinates at this depth. The lowest 15% of the
            // screen and the top edge bound y, and x runs from the left edge to 97% of the width.
            float minY = Camera.main.ViewportToWorldPoint(new Vector3(0, 0.15f, z)).y;
            float maxY = Camera.main.ViewportToWorldPoint(new Vector3(0, 1, z)).y;
            float minX = Camera.main.ViewportToWorldPoint(new Vector3(0, 0.07f, z)).x;
            float maxX = Camera.main.ViewportToWorldPoint(new Vector3(0.97f, 0, z)).x;

            if (Input.GetMouseButton(0))
            {
                _mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (!_clicked)
                {
                    // On the first held step, the offset between player and pointer is recorded
                    // plus MovementSpeed upward, so the player keeps its place relative to the
                    // finger instead of jumping to it.
                    _offset = (Vector2) transform.position - _mousePos + new Vector2(0, GameManager.Gm.MovementSpeed);
                    _clicked = true;
                }
                
                Vector2 nextPos = new Vector2(_mousePos.x + _offset.x,_mousePos.y + _offset.y);
                // Only x is clamped while dragging.
                nextPos.x = Mathf.Clamp(nextPos.x, minX, maxX);
                _rb.MovePosition(nextPos);
            }

            else 
            {
                // Without input the player rises MovementSpeed each physics step: 0.04 at 50 steps
                // per second is 2 units per second.
                Vector3 incrementY = new Vector3(0, GameManager.Gm.MovementSpeed, 0);
                Vector3 nextPos = transform.position + incrementY;
                nextPos.y = Mathf.Clamp(
                    nextPos.y,
                    minY, 
                    maxY
                );
                _rb.MovePosition(nextPos);
                // Clearing this lets the next press record a fresh offset.
                _clicked = false;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            switch (other.tag)
            {
                case TagAndString.CreateNextLevelTrig:
                {
                    GameManager.Gm.CreateNextLevel();
                    break;
                }
                case TagAndString.DestroyLastLevelTrig:
                {
                    GameManager.Gm.ResetScene();
                    break;
                }
                case TagAndString.BlueSwitchTag:
                {
                    GameManager.Gm.PlayCollectSound();
                    ChangePlayersColor(1);
                    // Hiding the switch stops it from firing again.
                    other.gameObject.SetActive(false);
                    break;
                }
                case TagAndString.RedSwitchTag:
                {
                    GameManager.Gm.PlayCollectSound();
                    ChangePlayersColor(0);
                    other.gameObject.SetActive(false);
                    break;
                }
                case TagAndString.GreenSwitchTag:
                {
                    GameManager.Gm.PlayCollectSound();
                    ChangePlayersColor(2);
                    other.gameObject.SetActive(false);
                    break;
                }
                case TagAndString.YellowSwitchTag:
                {
                    GameManager.Gm.PlayCollectSound();
                    ChangePlayersColor(3);
                    other.gameObject.SetActive(false);
                    break;
                }
                case TagAndString.FinishTag:
                {
                    GameManager.Gm.FinishLevelAction();
                    break;
                }
                case TagAndString.DetectTriggerTag:
                {
                    other.gameObject.SetActive(false);
                    // The prompt is placed at the trigger's parent.
                    GameManager.Gm.SwitcherInstruction(other.transform.parent);
                    break;
                }
                case TagAndString.TriggerFinishInstruction:
                {
                    BrivarioAds.Instance.RequestAllAds();
                    break;
                }
                default:
                    break;
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // For an obstacle of the player's colour, the obstacle is detached from its stage and
            // given Abandon, which ResetScene later destroys.
            if (other.transform.CompareTag(gameObject.name))
            {
                other.transform.parent = null;
                GameManager.Gm.PlayImpactSound();
                other.gameObject.AddComponent<Abandon>();
            }
            else
            {
                // Any other colour ends the game and hides the player.
                GameManager.Gm.GameOver = true;
                GameManager.Gm.GameOverAction();
                gameObject.SetActive(false);
            }
        }
    }
}
