/*
 * Central controller for one play session. Awake publishes this instance through the static Gm,
 * and the player, obstacle and UI components read its GameStarted, GameOver and GamePause flags
 * and call back into it. StartTheGame spawns the first stage above the player. As the player
 * climbs, trigger hits call CreateNextLevel to stack the next stage above the current finish
 * marker, and ResetScene to destroy the oldest stage. A status bar fills from the player's
 * distance to the finish-tagged object and is re-measured after each new stage. On a fatal
 * collision GameOverAction plays effects, and a second later DecideAfterSecond reloads the scene,
 * shows an interstitial, or offers a continue whose resume path is EditorAfterVideo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Scripts
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Indexed directly by stage number. Stages 1 to 3 use entries 1 to 3, stages 4 to 99 pick
        /// a random entry from 4 to 99, and stage 100 uses entry 100, so the array needs at least
        /// 101 entries.
        /// </summary>
        [Tooltip("0-level do not use")] [SerializeField]
        private GameObject[] _levels;

        /// <summary>
        /// Assigned in Awake; other components reach this manager through it, so they must not use
        /// it before Awake has run.
        /// </summary>
        public static GameManager Gm;

        public AudioSource LoopAudioSource;

        [SerializeField] private AudioSource _singleAudioSource;
        [SerializeField] private AudioClip _startClip;
        [SerializeField] private AudioClip _collectClip;
        [SerializeField] private AudioClip _winClip;
        [SerializeField] private AudioClip _impactClip;
        [SerializeField] private AudioClip _overClip;
        [SerializeField] private AudioClip _protectionClip;

        [Tooltip("Status bar background")] [SerializeField]
        private GameObject _statusBar;

        [Tooltip("Status bar Fill amount")] public Image LevelCompleteDistanceImage;

        [SerializeField] private Sprite[] _statusBarImages;

        /// <summary>
        /// Player movement and rotating props stop while this is set.
        /// </summary>
        [HideInInspector] public bool GameOver;
        /// <summary>
        /// Set during the finger and switcher prompts to freeze the player's movement without
        /// changing the time scale.
        /// </summary>
        [HideInInspector] public bool GamePause;
        [HideInInspector] public bool GameStarted;
        public GameObject GameOverUi;
        public GameObject MainMenuUi;

        [SerializeField] private GameObject _instructionGroup;
        [SerializeField] private GameObject _fingerGroup;
        private float _startDistance;

        public Transform _player;
        [SerializeField] private GameObject _protectionPlayer;

        public Text CurrentLevelNo, NextLevelNo;
        public Transform PlayerPos, EndPos;
        private GameObject _currentLevelObject;
        [SerializeField] private GameObject _fingerRootIns;

        /// <summary>
        /// World units the player rises per physics step when not dragging; IncreaseSpeed adds to
        /// it at each stage start.
        /// </summary>
        public float MovementSpeed = 0.04f;
        private int _currentLevel, _nextLevel;
        [SerializeField] private ParticleSystem _overFx, _winLevelFx;

        /// <summary>
        /// Spawned stages in creation order: index 0 is the oldest, the one ResetScene destroys and
        /// GameOverAction reads.
        /// </summary>
        private readonly List<GameObject> _lobbyLevels = new List<GameObject>();

        /// <summary>
        /// _newLevelCreated blocks a second spawn until ResetScene clears it. _levelComplete blocks
        /// repeated win effects for five seconds. _activePlayerCollider starts the post-continue
        /// collider timer in Update. _processStatusBar lets Update refresh the bar fill.
        /// </summary>
        private bool _newLevelCreated,
            _levelComplete,
            _activePlayerCollider,
            _processStatusBar;

        /// <summary>
        /// Seconds after a continue before the player's collider is turned back on.
        /// </summary>
        private float _timeToDeactive = 1.5f;

        /// <summary>
        /// Set once a continue has been used in this scene, so a later game over goes straight to a
        /// reload.
        /// </summary>
        [HideInInspector] public bool ContinuePlayed;

        private void Awake()
        {
            Gm = this;
            LoopAudioSource.loop = true;
            ContinuePlayed = false;

            // Caps mobile builds at 30 frames per second; other platforms keep their default.
            if (Application.isMobilePlatform)
            {
                Application.targetFrameRate = 30;
            }
        }

        private void OnEnable()
        {
            // Drops the player 3 units below its scene position before play begins.
            _player.position = new Vector3(_player.position.x, _player.position.y - 3f, _player.position.z);
            _statusBar.SetActive(false);
            _instructionGroup.SetActive(false);
        }

        private void Start()
        {
            GameOverUi.SetActive(false);
            _fingerGroup.SetActive(false);
            _fingerRootIns.SetActive(false);
            // Time.timeScale is global and survives a scene load, so resetting it here undoes a
            // zero left by ShowInstruction before a reload.
            Time.timeScale = 1f;
            LoopAudioSource.playOnAwake = false;
        }

        public void StartTheGame()
        {
            LoopAudioSource.Play();
            _singleAudioSource.PlayOneShot(_startClip);
            ContinuePlayed = false;
            MainMenuUi.SetActive(false);
            // Resumes from the stage recorded by FinishLevelAction or chosen in the menu, and
            // stores it as the current stage that IncreaseSpeed reads.
            _currentLevel = Utils.GetLastLevelPlayed();
            Utils.SetCurrentLevel(_currentLevel);
            
            GameObject level = null;
            if (_currentLevel <= 3)
            {
                level = Instantiate(_levels[_currentLevel]);
                // First-time players on stage 1 get the finger prompt after half a second, until
                // SetFinishIns(1) has been stored.
                if (_currentLevel == 1 && Utils.GetFinishIns() == 0)
                {
                    Invoke(nameof(ShowFingerToOpenIns), 0.5f);
                }
            }

            if (_currentLevel < 100 && _currentLevel > 3)
            {
                // The integer overload excludes the upper bound, so this picks entries 4 through
                // 99.
                int randomLevel = UnityEngine.Random.Range(4, 100);
                level = Instantiate(_levels[randomLevel]);
            }
            else if (_currentLevel >= 100)
            {
                level = Instantiate(_levels[100]);
            }

            _lobbyLevels.Add(level);
            // The stage root is placed 5 units above the player and centred at x = 0.
            Vector3 spawnPos = _player.position + new Vector3(0, 5f);
            spawnPos.x = 0;
            if (level != null)
            {
                level.transform.localPosition = spawnPos;
            }

            // CalculateStatusBar needs the new stage's finish object to measure the starting
            // distance, so it runs after the spawn; ShowStatusBar then zeroes the fill before
            // updates begin.
            CalculateStatusBar();
            IncreaseSpeed();
            ShowStatusBar();
            GameStarted = true;
            ProcessTheBar();
        }

        public void CreateNextLevel()
        {
            // At this point EndPos is still the finish of the stage being played, which anchors
            // the next one.
            FindEndPos();

            if (EndPos != null)
            {
                // The next stage root goes 8 units above the current finish marker.
                Vector3 spawnPos = EndPos.position + new Vector3(0, 8f, 0);
                if (!_newLevelCreated)
                {
                    _currentLevel++;
                    Utils.SetCurrentLevel(_currentLevel);
                    
                    GameObject level = null;
                    if (_currentLevel <= 3)
                    {
                        level = Instantiate(_levels[_currentLevel]);
                    }

                    if (_currentLevel < 100 && _currentLevel > 3)
                    {
                        int randomLevel = UnityEngine.Random.Range(4, 100);
                        level = Instantiate(_levels[randomLevel]);
                    }

                    if (_currentLevel == 100)
                    {
                        level = Instantiate(_levels[100]);
                    }

                    // From 101 on, the stored current level becomes 2 and a stage from 2 to 99 is
                    // used, while _currentLevel keeps counting.
                    if (_currentLevel > 100)
                    {
                        Utils.SetCurrentLevel(2);
                        // Random.Range(2, 100) picks entries 2 through 99.
                        int randomLevel = UnityEngine.Random.Range(2, 100);
                        level = Instantiate(_levels[randomLevel]);
                    }
                    
                    _lobbyLevels.Add(level);
                    if (level != null)
                    {
                        level.transform.position = spawnPos;
                        // Each particle system in the new stage gets an FxController component
                        // added.
                        ParticleSystem[] particles = level.GetComponentsInChildren<ParticleSystem>();
                        foreach (var ps in particles)
                        {
                            ps.gameObject.AddComponent<FxController>();
                        }
                    }

                    // Further hits of the same trigger spawn nothing until ResetScene clears this
                    // flag.
                    _newLevelCreated = true;
                }

                // One second later the bar is measured again against whichever finish-tagged
                // object is then found.
                Invoke(nameof(CalculateStatusBar), 1f);
            }
        }

        private void ShowFingerToOpenIns()
        {
            GamePause = true;
            _fingerGroup.SetActive(true);
        }

        private void FindEndPos()
        {
            // Needs an object with the finish tag in the scene, or the .transform access fails.
            EndPos = GameObject.FindGameObjectWithTag(TagAndString.FinishTag).transform;
        }

        public void ResetScene()
        {
            // Keeps at least one stage alive: the oldest is destroyed only when a newer one
            // exists.
            if (_lobbyLevels.Count > 1)
            {
                GameObject lastLevel = _lobbyLevels[0];
                _lobbyLevels.RemoveAt(0);
                Destroy(lastLevel);
            }

            // Removes the same-coloured obstacles the player knocked loose, which HandleMovement
            // marks with Abandon.
            Abandon[] abandonedObjs = FindObjectsOfType<Abandon>();
            foreach (var abandoned in abandonedObjs)
            {
                Destroy(abandoned.gameObject);
            }

            // Destroy takes effect at the end of the frame, so the delayed lookup no longer finds
            // the removed stage's finish object. Bar updates are switched on just after that new
            // baseline is taken.
            Invoke(nameof(CalculateStatusBar), 0.5f);
            ShowStatusBar();
            IncreaseSpeed();
            Invoke(nameof(ProcessTheBar), 0.6f);
            // Re-arms CreateNextLevel for the next trigger.
            _newLevelCreated = false;
        }

        private void ProcessTheBar()
        {
            _processStatusBar = true;
        }

        private void IncreaseSpeed()
        {
            // The increment grows with the stored stage number and accumulates. Starting at 0.04,
            // stage 10 adds 0.0002 to give 0.0402, and stage 11 then adds 0.00022 more.
            float increment = Utils.GetCurrentLevel() * 0.00002f;
            MovementSpeed += increment;
        }


        public void SetLevelInfoText(TextMesh infoText)
        {
            infoText.text = "STAGE " + _currentLevel;
        }

        private void CalculateStatusBar()
        {
            // Re-reads EndPos and sets the baseline distance that the fill is computed against.
            PlayerPos = _player;
            EndPos = GameObject.FindGameObjectWithTag(TagAndString.FinishTag).transform;
            _nextLevel = _currentLevel + 1;
            CurrentLevelNo.text = _currentLevel.ToString();
            NextLevelNo.text = _nextLevel.ToString();
            if (PlayerPos != null && EndPos != null)
            {
                _startDistance =
                    Vector3.Distance(PlayerPos.position, EndPos.position);

                _processStatusBar = true;
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            // Counts down after a continue. When it reaches zero the collider returns and the bar
            // is re-measured from the current position.
            if (_activePlayerCollider)
            {
                _timeToDeactive -= Time.deltaTime;
                if (_timeToDeactive <= 0)
                {
                    ActivePlayerCollider();
                    CalculateStatusBar();
                    _activePlayerCollider = false;
                }
            }

            if (_processStatusBar)
            {
                ProcessStatusBar();
            }
        }

        private void ProcessStatusBar()
        {
            // Above 0.95 the fill snaps to 1 and stays there until ShowStatusBar resets it.
            if (LevelCompleteDistanceImage.fillAmount > 0.95f)
            {
                LevelCompleteDistanceImage.fillAmount = 1f;
            }
            else
            {
                if (PlayerPos != null && EndPos != null)
                {
                    // The share of the baseline distance already covered: a baseline of 20 and a
                    // current distance of 5 give 1 - 5/20 = 0.75.
                    float processValue =
                        1f - (Vector3.Distance(PlayerPos.position, EndPos.position) /
                              _startDistance);
                    LevelCompleteDistanceImage.fillAmount = processValue;
                }
            }
        }

        private void ShowStatusBar()
        {
            LevelCompleteDistanceImage.fillAmount = 0f;
            _statusBar.SetActive(true);
        }

        private void HideStatusBar()
        {
            _statusBar.SetActive(false);
        }

        public void FinishLevelAction()
        {
            // Win effects and sound play once per five-second window, even if the finish trigger
            // fires again.
            if (!_levelComplete)
            {
                _winLevelFx.transform.position = PlayerPos.position;
                _winLevelFx.Play();
                PlayVictorySound();
                _levelComplete = true;
            }

            StopAllCoroutines();
            Invoke(nameof(HideStatusBar), 0.5f);
            Invoke(nameof(SetLevelComplete), 5f);
            // The stage reached is stored so the next StartTheGame resumes from it.
            Utils.SetLastLevelPlayed(_currentLevel);
        }

        private void SetLevelComplete()
        {
            _levelComplete = false;
        }

        public void GameOverAction()
        {
            GameOver = true;
            // Freezes the fill at its current value.
            _processStatusBar = false;
            _singleAudioSource.PlayOneShot(_overClip);
            _player.gameObject.SetActive(false);
            Utils.SetCurrentLevel(_currentLevel);

            StopAllCoroutines();
            _overFx.transform.position = _player.position;
            _overFx.Play();
            
            _currentLevelObject = _lobbyLevels[0];

            // The choice between reload, continue and interstitial is made one second later, after
            // the game-over effect.
            Invoke(nameof(DecideAfterSecond), 1f);
        }

        private void DecideAfterSecond()
        {
            // Stages 1 to 3 add nothing to the game-over tally and reload directly.
            if (_currentLevel <= 3)
            {
                Invoke(nameof(ReloadScene), 0.5f);
            }
            else
            {
                // The tally is read, incremented and stored; EditorAfterVideo takes one back off
                // when a continue is used.
                int countGameOver = Utils.GetCountGameOver();
                countGameOver++;
                Utils.SetCountGameOver(countGameOver);
               
                //show ad
                if (!ContinuePlayed)
                {
                    // From the third counted game over, an interstitial is shown if one is ready
                    // and the scene reloads shortly after. For example, a stored count of 2
                    // becomes 3 here.
                    if (countGameOver >= 3)
                    {
                        if (BrivarioAds.Instance.InterstitialIsReady())
                            BrivarioAds.Instance.ShowInterstitial();
                        LoopAudioSource.Pause();
                        Invoke(nameof(ReloadScene), 0.12f);
                    }
                    else if (countGameOver < 3)
                    {
                        // Under three, the continue screen is offered only when a rewarded video
                        // is ready; otherwise the scene reloads.
                        if (BrivarioAds.Instance.VideoIsReady())
                        {
                            ShowGameOverUi();
                        }
                        else
                        {
                            GameOver = true;
                            Invoke(nameof(ReloadScene), 0.7f);
                        }
                    }
                }
                else
                {
                    GameOver = true;
                    Invoke(nameof(ReloadScene), 0.7f);
                }
            }
        }

        /// <summary>
        /// Resumes play after the rewarded video. The player reappears with a temporary shield and
        /// a disabled collider, and Update re-enables the collider after _timeToDeactive. The
        /// game-over tally is decremented so the continue does not count toward the interstitial
        /// threshold.
        /// </summary>
        public void EditorAfterVideo()
        {
            _processStatusBar = true;
            LoopAudioSource.Play();
            GameStarted = true;
            GameOver = false;
            ContinuePlayed = true;
            ActivePlayer();
            _activePlayerCollider = true;
            int countGameOver = Utils.GetCountGameOver();
            countGameOver--;
            Utils.SetCountGameOver(countGameOver);
        }

        private void ActivePlayer()
        {
            _player.gameObject.SetActive(true);
            _protectionPlayer.SetActive(true);
            // With the collider off, no collisions register until ActivePlayerCollider runs.
            _player.GetComponent<Collider2D>().enabled = false;
        }

        private void ActivePlayerCollider()
        {
            _player.GetComponent<Collider2D>().enabled = true;
        }

        public void ReloadScene()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        private void ShowGameOverUi()
        {
            GameOverUi.SetActive(true);
            GameOverUi.GetComponent<GameOverUi>().StartCountDown();
        }

        public void ChangeStatusBarColor(int value)
        {
            // value is the colour index HandleMovement passes, and it must lie within
            // _statusBarImages.
            LevelCompleteDistanceImage.sprite = _statusBarImages[value];
        }

        public void PlayImpactSound()
        {
            _singleAudioSource.PlayOneShot(_impactClip);
        }

        public void PlayCollectSound()
        {
            _singleAudioSource.PlayOneShot(_collectClip);
        }

        private void PlayVictorySound()
        {
            _singleAudioSource.PlayOneShot(_winClip);
        }

        public void PlayProtectionSound()
        {
            _singleAudioSource.PlayOneShot(_protectionClip);
        }

        public void ShowInstruction()
        {
            // A time scale of zero halts physics and Invoke timers until SkipInstruction or
            // DoInstruction restores it.
            Time.timeScale = 0f;
            MainMenuUi.SetActive(false);
            _fingerGroup.SetActive(false);
            _instructionGroup.SetActive(true);
        }

        public void SkipInstruction()
        {
            Time.timeScale = 1f;
            _instructionGroup.SetActive(false);
            GamePause = false;
        }

        public void DoInstruction()
        {
            Time.timeScale = 1f;
            _instructionGroup.SetActive(false);
            GamePause = false;
        }

        public void SwitcherInstruction(Transform pos)
        {
            // Runs on stages 1 and 2 until the instructions are marked done, freezing the player
            // at the switcher for two seconds.
            if (_currentLevel <= 2 && Utils.GetFinishIns() == 0)
            {
                //level > 2 mean dont have switcher
                _fingerRootIns.SetActive(true);
                _fingerRootIns.transform.position = pos.position;
                GamePause = true;
                Invoke(nameof(AfterFingerInstruction), 2f);
            }
        }

        private void AfterFingerInstruction()
        {
            GamePause = false;
            _fingerRootIns.SetActive(false);
            // Marks the instructions done, so neither this prompt nor the stage-1 finger prompt
            // appears again.
            Utils.SetFinishIns(1);
        }
    }
}
