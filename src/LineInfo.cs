/*
 * On start, writes GameManager's current stage label into this object's TextMesh, showing the
 * stage that was current when it spawned.
 */
using UnityEngine;

namespace Game.Scripts
{
    public class LineInfo : MonoBehaviour
    {
        private TextMesh _textMesh;

        // Use this for initialization
        void Start()
        {
            _textMesh = GetComponent<TextMesh>();
            GameManager.Gm.SetLevelInfoText(_textMesh);
        }
    }
}
