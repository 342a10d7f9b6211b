using UnityEngine;

namespace Game.Scripts
{
    /// <summary>
    /// The first press starts the game. _swipeRan stops a second StartTheGame call.
    /// </summary>
    public class SwipeManager : MonoBehaviour
    {
        // Use this for initialization
        private bool _swipeRan;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (GameManager.Gm.GameStarted) return;

            if (_swipeRan) return;

            if (Input.GetMouseButtonDown(0))
            {
                GameManager.Gm.StartTheGame();
                _swipeRan = true;
            }
        }
    }
}
