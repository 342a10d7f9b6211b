/*
 * Continue screen shown after a game over. StartCountDown runs a once-per-second countdown that
 * reloads the scene at zero. Update reveals the decline button after a delay and drains a fill
 * bar, and the continue button hides the panel and requests a rewarded video.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Game.Scripts
{
    public class GameOverUi : MonoBehaviour
    {
        [SerializeField] private Image _fillAmountCounter;
        [SerializeField] private Text _levelText;
        [SerializeField] private Text _countdownText;
        [SerializeField] private Button _continueBtn, _noThanksBtn;
        [SerializeField] private float _countDownTime1; //7 second
        [SerializeField] private float _countDownTime2;
        [SerializeField] private float _delayNoThanks;

        private bool _showLevelName;

        private void Awake()
        {
            // Listeners are attached once in Awake, so they stay in place across repeated
            // activations.
            _continueBtn.onClick.AddListener(ContinuePress);
            _noThanksBtn.onClick.AddListener(NoThanksPress);
            _noThanksBtn.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Overrides any inspector value, so the countdown starts at 7.
            _countDownTime1 = 7f;
        }

        private void ContinuePress()
        {
            // Hides the panel before the video is requested.
            gameObject.SetActive(false);
            //show rewarded video
            BrivarioAds.Instance.ShowRewardBasedVideo();
        }

        private void NoThanksPress()
        {
            //load scene
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public void StartCountDown()
        {
            StartCoroutine(CountDownCo());
        }

        IEnumerator CountDownCo()
        {
            // Traces 7, 6, ... 0: the text shows each value, and the scene reloads when the
            // counter reaches exactly 0, after seven seconds.
            while (_countDownTime1 > -1f)
            {
                yield return new WaitForSeconds(1);
                _countDownTime1--;

                if (_countdownText != null)
                {
                    _countdownText.text = _countDownTime1.ToString(CultureInfo.InvariantCulture);
                }

                if (Math.Abs(_countDownTime1) <= 0f)
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
            }
        }

        private void Update()
        {
            if (!gameObject.activeInHierarchy) return;
            // After _delayNoThanks seconds the decline button appears, and it is set active again
            // each frame after that.
            _delayNoThanks -= Time.deltaTime;
            if (_delayNoThanks <= 0)
            {
                ShowNoThanksButton();
            }

            if (!_showLevelName)
            {
                int level = Utils.GetCurrentLevel();
                _levelText.text = "LEVEL " + level;
                _showLevelName = true;
            }

            if (_countDownTime2 > 0f)
            {
                _countDownTime2 -= Time.deltaTime;
                // Divides by 7, so a _countDownTime2 of 7 drains from full to empty; once it is 0
                // or below, the fill stops changing.
                float fillAmount = _countDownTime2 / 7f;
                _fillAmountCounter.fillAmount = fillAmount;
            }
        }

        void ShowNoThanksButton()
        {
            _noThanksBtn.gameObject.SetActive(true);
        }
    }
}
