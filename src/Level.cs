/*
 * Empty component with no behaviour of its own.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class Level : MonoBehaviour
    {
    }
}
