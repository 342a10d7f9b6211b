/*
 * Hides its own object four seconds after it starts.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class HideInstruction : MonoBehaviour
    {
        void Start()
        {
            Invoke(nameof(Hide), 4);
        }

        void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
