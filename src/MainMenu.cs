/*
 * Menu screen with a level-select panel. Start shows the menu and unlocks buttons under
 * LevelParent from child 1 on. Choosing one stores its index as the last level played and loads
 * scene 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Game.Scripts
{
    public class MainMenu : MonoBehaviour
    {
        public GameObject MenuUI, LevelSelection;
        public Transform LevelParent;

        private void Awake()
        {
        }

        void Start()
        {
            MenuUI.SetActive(true);
            LevelSelection.SetActive(false);

            PlayerPrefs.SetInt("Level1", 1); // Level 1
            // Each key is written as 1 just before it is read, so the unlocked branch is taken for
            // every button.
            for (int i = 1; i < LevelParent.childCount; i++) // 0 not level
            {
                PlayerPrefs.SetInt("Level" + i, 1);
                if (PlayerPrefs.GetInt("Level" + i) > 0)
                {
                    LevelParent.GetChild(i).GetChild(0).gameObject.SetActive(true);
                    LevelParent.GetChild(i).GetComponent<Button>().interactable = true;
                }
                else
                {
                    LevelParent.GetChild(i).GetChild(0).gameObject.SetActive(false);
                    LevelParent.GetChild(i).GetComponent<Button>().interactable = false;
                }
            }
        }

        public void LoadLevel()
        {
            // Child i of LevelParent is level i.
            Utils.SetLastLevelPlayed(EventSystem.current.currentSelectedGameObject.transform.GetSiblingIndex());
            PlayButton();
        }

        public void PlayButton()
        {
            // Build index 1 is loaded for both the play button and a level choice.
            SceneManager.LoadScene(1);
        }

        public void Home()
        {
            MenuUI.SetActive(true);
            LevelSelection.SetActive(false);
        }
    }
}
