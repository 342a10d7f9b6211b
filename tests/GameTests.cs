/*
 * Tests that drive the example game end to end, booting it through Program and feeding it typed
 * commands: click, press with screen coordinates, release, wait with seconds, touch, show, hide
 * and key. Assertions then read the live scene, the game manager, saved values, sounds and the
 * stub engine's state. Helpers wrap common set-ups, such as starting at a saved stage or losing at
 * stage 5 with ads ready. The engine and game state are static, so the constructor resets them and
 * Program.Boot reopens the menu before each test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Scripts
{
    /// <summary>
    /// Each test boots the example's menu with nothing saved and plays through typed commands.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Clearing saved values resets the last stage played, the loss count and the instructions
        /// flag to their defaults. Releasing the pointer matters because Input.Press sets the press
        /// flag to the opposite of held, so a press left held by a previous test would not count as
        /// a new press.
        /// </summary>
        public GameTests()
        {
            PlayerPrefs.DeleteAll();
            BrivarioAds.Instance = new BrivarioAds();
            Input.Release();
            Program.Boot();
        }

        /// <summary>
        /// These are read again on every use, so after a scene reload they return the new manager's
        /// objects, which the NotSame checks rely on.
        /// </summary>
        private static GameManager Gm => GameManager.Gm;
        private static Transform Player => Gm._player;
        private static Level[] Stages => Object.FindObjectsOfType<Level>();

        /// <summary>
        /// The first audio source that is not the looping music holds the names of one-shot clips
        /// in the order they were played.
        /// </summary>
        private static List<string> Sounds =>
            Object.FindObjectsOfType<AudioSource>().First(a => a != Gm.LoopAudioSource).Played;

        private static void Do(params string[] commands)
        {
            foreach (var command in commands) Program.Run(command);
        }

        /// <summary>
        /// Only active objects are found, as the player sees them.
        /// </summary>
        private static GameObject Find(string name) =>
            Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

        /// <summary>
        /// Returns the first component of type T found from the stage's own object downward.
        /// </summary>
        private static T In<T>(Level stage) where T : Component => stage.gameObject.GetComponentsInChildren<T>().First();

        /// <summary>
        /// The point 270, 480 is the centre of the stub camera's 540 by 960 screen, and this press
        /// spawns the saved stage.
        /// </summary>
        private static void StartAt(int level)
        {
            Utils.SetLastLevelPlayed(level);
            Do("click Play", "press 270 480", "release");
        }

        /// <summary>
        /// Ads are requested first, so a continue can be offered. Waiting 1.1 seconds goes past the
        /// one second after which the offer screen is expected, as in
        /// GameOver_DecidesByStageLossesAndAds.
        /// </summary>
        private static void Lose()
        {
            BrivarioAds.Instance.RequestAllAds();
            StartAt(5);
            Do("touch Blue", "wait 1.1");
        }

        [Fact]
        public void Menu_ShowsEveryLevelAndPlays()
        {
            Assert.NotNull(Find("MenuUI"));
            Assert.Null(Find("LevelSelection"));
            Do("click Levels");
            Transform levels = Find("LevelParent").transform;
            // The loop starts at index 1, so the first child is not checked. Every later level
            // button must be clickable and have its first child shown.
            for (int i = 1; i < levels.childCount; i++)
            {
                Assert.True(levels.GetChild(i).GetComponent<Button>().interactable);
                Assert.True(levels.GetChild(i).GetChild(0).gameObject.activeSelf);
            }

            Do("click Home");
            Assert.Null(Find("LevelSelection"));
            Do("click Play");
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void Menu_LevelButtonStartsThatStage()
        {
            Do("click Levels", "click Level3", "press 270 480");
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("Stage3", Stages.Single().name);
        }

        [Fact]
        public void StartRun_FirstPressSpawnsTheSavedStage()
        {
            Do("click Play", "wait 0.1");
            Assert.Empty(Stages);
            Do("press 270 480");
            Assert.Equal("Stage1", Stages.Single().name);
            Assert.Equal(new Vector3(0f, 2f), Stages.Single().transform.position);
            Assert.Null(Find("MainMenuUi"));
            Assert.Equal(new[] {"start"}, Sounds);
            Assert.True(Gm.LoopAudioSource.isPlaying && Gm.LoopAudioSource.loop);
            Assert.Equal(0f, Gm.LevelCompleteDistanceImage.fillAmount);
            Assert.Equal(("1", "2"), (Gm.CurrentLevelNo.text, Gm.NextLevelNo.text));
            Assert.Equal(0.04002f, Gm.MovementSpeed, 6);
            // A second press after release must not spawn another stage. With instructions
            // unfinished, the finger hint appears and the game pauses.
            Do("release", "press 270 480", "wait 0.5");
            Assert.Single(Stages);
            Assert.NotNull(Find("Finger"));
            Assert.True(Gm.GamePause);
        }

        [Fact]
        public void Steer_FollowsThePointerAndRisesWhenReleased()
        {
            Utils.SetLastLevelPlayed(4);
            Do("click Play", "wait 0.5");
            Assert.Equal(new Vector3(0f, -3f), Player.position);
            Do("press 270 480", "wait 0.02", "press 370 480");
            // With the stub camera's size 5 at 540 by 960 pixels, the view is 10 units high and 10
            // * 540 / 960 = 5.625 wide. A 100 pixel drag is therefore 100 / 540 * 5.625 = 100 / 96
            // units.
            Assert.Equal(100f / 96f, Player.position.x, 3);
            Do("press 2000 480");
            // A press far beyond the right edge is expected to stop the player at 0.97 of the view
            // width. From the left edge at -2.8125, that is 0.97 * 5.625 - 2.8125, about 2.64.
            Assert.Equal(0.97f * 5.625f - 2.8125f, Player.position.x, 3);
            Do("release");
            float y = Player.position.y;
            Do("wait 1");
            // Released for one second, the player must climb 50 steps of MovementSpeed. Pausing
            // and then game over must leave y where it was.
            Assert.Equal(y + 50 * Gm.MovementSpeed, Player.position.y, 2);
            Gm.GamePause = true;
            Do("wait 0.5");
            Gm.GamePause = false;
            Gm.GameOver = true;
            Do("wait 0.5");
            Assert.Equal(y + 50 * Gm.MovementSpeed, Player.position.y, 2);
        }

        [Fact]
        public void Colours_SwitcherRecoloursThePlayer()
        {
            StartAt(1);
            Do("touch BlueSwitcher");
            Assert.Equal("Blue", Player.name);
            Assert.NotNull(Find("BlueSkin"));
            Assert.Null(Find("RedSkin"));
            Assert.Equal("Blue", Gm.LevelCompleteDistanceImage.sprite.name);
            Assert.Null(Find("BlueSwitcher"));
            Assert.Contains("collect", Sounds);
        }

        [Fact]
        public void Obstacles_OwnColourPassesAndAnotherEndsTheRun()
        {
            StartAt(4);
            Do("wait 0.2");
            GameObject red = GameObject.FindGameObjectWithTag("Red"), blue = GameObject.FindGameObjectWithTag("Blue");
            // Both obstacles must already be turning. After game over, the angles checked below
            // must stay frozen.
            Assert.NotEqual(0f, red.transform.localEulerAngles.z);
            Assert.NotEqual(0f, blue.transform.localEulerAngles.z);
            Do("touch Red");
            // Touching the player's own colour detaches that piece and marks it with Abandon, and
            // the run goes on.
            Assert.Null(red.transform.parent);
            Assert.NotNull(red.GetComponent<Abandon>());
            Assert.Contains("impact", Sounds);
            Assert.False(Gm.GameOver);
            Do("touch Blue");
            Assert.True(Gm.GameOver);
            Assert.Null(Find("Player"));
            Vector3 redAngles = red.transform.localEulerAngles, blueAngles = blue.transform.localEulerAngles;
            Do("wait 0.5");
            Assert.Equal(redAngles, red.transform.localEulerAngles);
            Assert.Equal(blueAngles, blue.transform.localEulerAngles);
        }

        [Fact]
        public void Obstacles_PhysicsTurnOnNearThePlayerAndOffOffScreen()
        {
            StartAt(4);
            GameObject red = GameObject.FindGameObjectWithTag("Red");
            // No body exists at first. One is added about three seconds in with mass 2 and no drag
            // or gravity, and hiding the piece off screen later turns it kinematic with its
            // collider off.
            Assert.Null(red.GetComponent<Rigidbody2D>());
            Do("wait 3");
            var body = red.GetComponent<Rigidbody2D>();
            Assert.Equal((2f, 0f, 0f, 0f), (body.mass, body.drag, body.angularDrag, body.gravityScale));
            Assert.True(red.GetComponent<Collider2D>().enabled);
            Do("wait 7", "hide Red");
            Assert.True(body.isKinematic);
            Assert.False(red.GetComponent<Collider2D>().enabled);
        }

        [Fact]
        public void Chain_NextStageSpawnsOnceAndTheOldOneGoes()
        {
            StartAt(4);
            // The repeated trigger must spawn only one stage. It sits 24 units above the old
            // stage's root and is labelled with the new current stage, 5.
            Do("touch NextLevelTrig", "touch NextLevelTrig", "touch Red");
            Level[] stages = Stages;
            Assert.Equal(2, stages.Length);
            Assert.Equal(In<Transform>(stages[0]).position.y + 24f, stages[1].transform.position.y);
            Assert.Equal(5, Utils.GetCurrentLevel());
            Assert.Equal("STAGE 5", In<TextMesh>(stages[1]).text);
            GameObject red = GameObject.FindGameObjectWithTag("Red");
            float speed = Gm.MovementSpeed;
            // Crossing the destroy trigger removes the old stage with its obstacles, speeds the
            // run up by 5 * 0.00002 and moves EndPos to the last transform of the new stage.
            Do("touch DestroyLastLevelTrig", "wait 0.5");
            Assert.Equal(stages[1], Stages.Single());
            Assert.True(red == null);
            Assert.Equal(speed + 5 * 0.00002f, Gm.MovementSpeed, 6);
            Assert.Equal(stages[1].gameObject.GetComponentsInChildren<Transform>().Last(), Gm.EndPos);
            var sparkle = In<ParticleSystem>(stages[1]);
            Assert.NotNull(sparkle.GetComponent<FxController>());
            Do("show Sparkle");
            Assert.True(sparkle.isPlaying);
            Do("hide Sparkle");
            Assert.False(sparkle.isPlaying);
        }

        [Fact]
        public void Chain_FromStage100_MakesOneStagePerTrigger()
        {
            StartAt(100);
            // Each cycle places the next stage 8 units above the previous finish. After two cycles
            // from stage 100, the current stage reads 2, and the prefab's number taken from its
            // name must lie between 2 and 99.
            for (int i = 0; i < 2; i++)
            {
                float finish = Gm.EndPos.position.y;
                Do("touch NextLevelTrig", "touch Finish", "touch DestroyLastLevelTrig", "wait 0.5");
                Assert.Equal(finish + 8f, Stages.Single().transform.position.y);
            }

            Assert.Equal(2, Utils.GetCurrentLevel());
            // Substring(5) strips the "Stage" prefix, leaving the prefab's number.
            Assert.InRange(int.Parse(Stages.Single().name.Substring(5)), 2, 99);
        }

        /// <summary>
        /// Stage 50 must draw a prefab numbered 4 to 99, and stage 120 must always draw prefab 100.
        /// </summary>
        [Theory]
        [InlineData(50, 4, 99)]
        [InlineData(120, 100, 100)]
        public void StartRun_PicksThePrefabByStage(int level, int min, int max)
        {
            StartAt(level);
            Assert.InRange(int.Parse(Stages.Single().name.Substring(5)), min, max);
        }

        [Fact]
        public void Bar_FillsWithTheDistanceAndSnapsFull()
        {
            StartAt(4);
            // The player starts at y -3, so the full distance is EndPos y + 3. The bar fills by 1
            // minus the remaining distance over that full distance.
            float start = Gm.EndPos.position.y + 3f;
            Do("wait 1");
            float expected = 1f - Vector3.Distance(Player.position, Gm.EndPos.position) / start;
            Assert.Equal(expected, Gm.LevelCompleteDistanceImage.fillAmount, 3);
            Gm.GamePause = true;
            // Within 0.8 units of the end the bar must snap to full, and it stays full even when
            // the player is moved back.
            Player.position = Gm.EndPos.position - new Vector3(0f, 0.8f);
            Do("wait 0.04");
            Assert.Equal(1f, Gm.LevelCompleteDistanceImage.fillAmount);
            Player.position = new Vector3(0f, 0f);
            Do("wait 0.04");
            Assert.Equal(1f, Gm.LevelCompleteDistanceImage.fillAmount);
        }

        [Fact]
        public void Finish_SavesTheStageTheNextRunStartsAt()
        {
            // The second Finish touch, right after the first, must not play the win sound again. A
            // win is saved as stage 2 as the last stage played.
            Do("click Play", "press 270 480", "touch NextLevelTrig", "touch Finish", "touch Finish");
            var winFx = Find("WinFx");
            Assert.True(winFx.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(Player.position.y, winFx.transform.position.y, 0.1f);
            Assert.Equal(new[] {"start", "win"}, Sounds);
            Assert.Equal(2, Utils.GetLastLevelPlayed());
            Do("wait 0.5");
            Assert.Null(Find("StatusBar"));
            // Five seconds later another Finish touch plays a second win. Losing then and pressing
            // again must spawn Stage2, the saved stage.
            Do("wait 5", "touch Finish");
            Assert.Equal(2, Sounds.Count(s => s == "win"));
            Do("release", "touch Blue", "wait 2", "press 270 480");
            Assert.Equal("Stage2", Stages.Single().name);
        }

        [Fact]
        public void GameOver_HidesThePlayerAndReloads()
        {
            StartAt(2);
            GameManager before = Gm;
            Do("touch Blue");
            Assert.False(Player.gameObject.activeSelf);
            Assert.Contains("over", Sounds);
            Assert.True(Find("OverFx").GetComponent<ParticleSystem>().isPlaying);
            Do("wait 1.5");
            Assert.NotSame(before, Gm);
            Assert.Empty(Stages);
            // Losing at stage 2 reloads after 1.5 seconds without raising the loss count.
            Assert.Equal(0, Utils.GetCountGameOver());
        }

        [Theory]
        [InlineData(5, 2, true, false, false, 3)]
        [InlineData(5, 0, true, true, true, 1)]
        [InlineData(5, 0, false, false, false, 1)]
        public void GameOver_DecidesByStageLossesAndAds(int level, int losses, bool ads, bool interstitialLeft, bool offered, int counted)
        {
            Utils.SetCountGameOver(losses);
            if (ads) BrivarioAds.Instance.RequestAllAds();
            StartAt(level);
            GameManager before = Gm;
            Do("touch Blue", "wait 1");
            Assert.Equal(counted, Utils.GetCountGameOver());
            Assert.Equal(interstitialLeft, BrivarioAds.Instance.InterstitialIsReady());
            Assert.Equal(offered, Find("GameOverUi") != null);
            Do("wait 1");
            // When offered, the scene must still be the same one a second later. Otherwise it has
            // reloaded.
            Assert.Equal(offered, before == Gm);
        }

        [Fact]
        public void Continue_OffersAndResumesOnce()
        {
            Lose();
            Assert.Equal("LEVEL 5", Find("LevelText").GetComponent<Text>().text);
            Assert.Null(Find("NoThanks"));
            Do("wait 1");
            // One second into the offer, the countdown reads 6 and its ring is between 0.8 and 0.9
            // full.
            Assert.Equal("6", Find("CountdownText").GetComponent<Text>().text);
            Assert.InRange(Find("Counter").GetComponent<Image>().fillAmount, 0.8f, 0.9f);
            Do("click Continue");
            Assert.Null(Find("GameOverUi"));
            Assert.NotNull(Find("Shield"));
            // Continuing hides the offer, shows the shield, turns the player's collider off for
            // about 1.6 seconds and resets the loss count.
            Assert.False(Player.GetComponent<Collider2D>().enabled);
            Assert.Equal(0, Utils.GetCountGameOver());
            Do("wait 1.6");
            Assert.True(Player.GetComponent<Collider2D>().enabled);
            // A second loss in the same run must not offer a continue again and is counted as 1.
            Do("wait 0.5", "touch Green", "wait 1");
            Assert.Null(Find("GameOverUi"));
            Assert.Equal(1, Utils.GetCountGameOver());
        }

        [Fact]
        public void Continue_NoThanksShowsAfterItsDelayAndReloads()
        {
            Lose();
            GameManager before = Gm;
            // No-thanks must still be hidden at 2.8 seconds and shown by 3.1 seconds. Clicking it
            // reloads.
            Do("wait 2.8");
            Assert.Null(Find("NoThanks"));
            Do("wait 0.3", "click NoThanks");
            Assert.NotSame(before, Gm);
        }

        [Fact]
        public void Continue_CountdownReloadsAtZero()
        {
            Lose();
            GameManager before = Gm;
            // About 7.1 seconds after the offer, the countdown must have passed 1 and reloaded the
            // scene.
            Do("wait 6.5");
            Assert.Equal("1", Find("CountdownText").GetComponent<Text>().text);
            Do("wait 0.6");
            Assert.NotSame(before, Gm);
        }

        [Fact]
        public void Shield_DestroysWhatItTouchesThenHides()
        {
            Lose();
            // While shielded, touching another colour destroys that obstacle and plays protection
            // instead of ending the run.
            Do("click Continue", "touch Green");
            Assert.Null(Find("Green"));
            Assert.Contains("protection", Sounds);
            Assert.True(Player.gameObject.activeSelf);
            GameObject shield = Find("Shield");
            Do("wait 1.8");
            Assert.Null(Find("Shield"));
            // Once the shield's timer has hidden it, re-showing it by hand must leave it up. The
            // timer hides it only once.
            shield.SetActive(true);
            Do("wait 1");
            Assert.NotNull(Find("Shield"));
        }

        [Fact]
        public void Instructions_FingerPausesUntilSkippedAndTheSwitcherFingerEndsTheIntro()
        {
            Do("click Play");
            Assert.NotNull(Find("Hint"));
            // Clicking the finger pauses time fully through timeScale 0 and opens the
            // instructions. Skip restores time.
            Do("press 270 480", "release", "wait 0.5", "click Finger");
            Assert.Equal(0f, Time.timeScale);
            Assert.NotNull(Find("Instructions"));
            Do("click Skip");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Gm.GamePause);
            Do("touch DetectTrigger");
            // The detect trigger moves the intro finger onto the blue switcher and pauses. Two
            // seconds later play resumes and the intro is saved as finished.
            Assert.Equal(Find("BlueSwitcher").transform.position, Find("FingerRootIns").transform.position);
            Assert.True(Gm.GamePause);
            Do("wait 2");
            Assert.Equal((false, 1), (Gm.GamePause, Utils.GetFinishIns()));
            Do("touch TriggerFinishIns", "wait 1.5");
            Assert.Null(Find("Hint"));
            // After the intro ends, the hint goes and a rewarded video is expected to be ready.
            // Escape then asks the application to quit.
            Assert.True(BrivarioAds.Instance.VideoIsReady());
            Do("key escape");
            Assert.True(Application.QuitRequested);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(3, 0)]
        public void Instructions_IntroFingerOnlyAtFirstStagesBeforeItIsFinished(int level, int finished)
        {
            // Row one is a finished intro at stage 1, and row two is an unfinished intro at stage
            // 3. Neither may show the intro finger or pause.
            Utils.SetFinishIns(finished);
            StartAt(level);
            Do("wait 0.6", "touch DetectTrigger");
            Assert.Null(Find("Finger"));
            Assert.Null(Find("FingerRootIns"));
            Assert.False(Gm.GamePause);
        }
    }
}
