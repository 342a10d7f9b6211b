using UnityEngine;

namespace Game.Scripts
{
    /// <summary>
    /// Empty marker component: a detached obstacle that ResetScene destroys.
    /// </summary>
    public class Abandon : MonoBehaviour
    {
    }
}
