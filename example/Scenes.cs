/*
 * Builds the two scenes on demand. Register puts BuildMenu and BuildGame into
 * SceneManager.Builders under build indices 0 and 1, and the loader calls one of them whenever
 * that scene loads. Each builder clears Panels, then creates objects with Make, Panel and
 * MakeButton, wiring public fields directly and private ones through Set by reflection. BuildGame
 * also makes 100 stage prefabs with Stage, which AsPrefab keeps out of the scene and which are
 * stored in GameManager's _levels. Panels is shared state that Program.Describe reads to list
 * which of these objects are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Scripts
{
    /// <summary>
    /// The host's scenes: build index 0 is the menu, 1 the game, laid out and wired as the editor
    /// would. Art is left blank.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Order matters: index i places the obstacle of that colour at height 6 + 2i in Stage,
        /// Colours[index % 4] picks each stage's switcher, and the same order gives the skins and
        /// status-bar sprites.
        /// </summary>
        private static readonly string[] Colours = {"Red", "Blue", "Green", "Yellow"};

        /// <summary>
        /// The objects whose shown state the host prints.
        /// </summary>
        public static readonly List<GameObject> Panels = new List<GameObject>();

        public static void Register()
        {
            // PlayerLoop.Load calls Builders[index]() with Loading set, after destroying every
            // root of the previous scene.
            SceneManager.Builders[0] = BuildMenu;
            SceneManager.Builders[1] = BuildGame;
        }

        /// <summary>
        /// The parent is set before localPosition because assigning a parent keeps the world
        /// position and so leaves a local offset; setting localPosition afterwards measures y from
        /// the parent, so an object made at y 0 sits exactly on its parent.
        /// </summary>
        private static GameObject Make(string name, GameObject parent = null, float y = 0f, string tag = "Untagged")
        {
            var obj = new GameObject(name) {tag = tag};
            obj.transform.parent = parent?.transform;
            obj.transform.localPosition = new Vector3(0f, y);
            return obj;
        }

        /// <summary>
        /// An object made this way appears in the shown list that Describe prints whenever it is
        /// active in the hierarchy.
        /// </summary>
        private static GameObject Panel(string name, GameObject parent = null)
        {
            GameObject panel = Make(name, parent);
            Panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// Without onClick the button gets no listener here, as with Continue and NoThanks in
        /// BuildGame.
        /// </summary>
        private static Button MakeButton(string name, GameObject parent, Action onClick = null)
        {
            var button = Make(name, parent).AddComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// Sets a serialized field, as Unity's loader does.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            // GetField looks only at the target's runtime type and non-public fields, so a public
            // field, or a private one declared on a base class, is not found; GetField then
            // returns null and SetValue throws NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static void BuildMenu()
        {
            // Cleared so that the shown list holds only this scene's objects, not the previous
            // scene's destroyed ones.
            Panels.Clear();
            var menu = Make("MainMenu").AddComponent<MainMenu>();
            menu.MenuUI = Panel("MenuUI");
            menu.LevelSelection = Panel("LevelSelection");
            // LevelParent sits under LevelSelection, so its buttons are active in the hierarchy
            // only while that panel is shown.
            menu.LevelParent = Make("LevelParent", menu.LevelSelection).transform;
            // Title is LevelParent's first child, so Level1 to Level10 are children 1 to 10; it
            // has no Button and Describe does not count it.
            Make("Title", menu.LevelParent.gameObject);
            for (int i = 1; i <= 10; i++)
            {
                // All ten share the one listener menu.LoadLevel and start locked, not interactable
                // and with their Number child hidden; Describe counts a level as enabled only when
                // both have been turned on.
                Button level = MakeButton("Level" + i, menu.LevelParent.gameObject, menu.LoadLevel);
                level.interactable = false;
                Make("Number", level.gameObject).SetActive(false);
            }

            MakeButton("Play", menu.MenuUI, menu.PlayButton);
            MakeButton("Levels", menu.MenuUI, () => menu.LevelSelection.SetActive(true));
            MakeButton("Home", menu.LevelSelection, menu.Home);
        }

        private static void BuildGame()
        {
            Panels.Clear();
            // The builder runs with PlayerLoop.Loading set, so AddComponent wakes nothing; every
            // field wired below, public or through Set, is in place before the loader activates
            // the scene roots and Awake runs.
            var gm = Make("GameManager").AddComponent<GameManager>();
            GameObject player = Make("Player", null, 0f, "Player");
            var movement = player.AddComponent<HandleMovement>();
            movement.Names = Colours;
            // One child per colour, RedSkin to YellowSkin, in the same order as Names.
            Set(movement, "_playerColors", Colours.Select(colour => Make(colour + "Skin", player)).ToArray());
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<Collider2D>();
            // As a Panel, the shield shows in the report; it starts switched off, and its trigger
            // collider is what Touch hands to the shield on a solid hit.
            GameObject shield = Panel("Shield", player);
            shield.AddComponent<ProtectionPlayer>();
            shield.AddComponent<Collider2D>().isTrigger = true;
            shield.SetActive(false);

            GameObject camera = Make("Main Camera", null, 0f, "MainCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<FollowCamera>().Target = player.transform;
            Make("SwipeManager").AddComponent<SwipeManager>();

            // 101 slots let stage numbers index directly: slot 0 is null and slots 1 to 100 hold
            // Stage(1) to Stage(100).
            Set(gm, "_levels", Enumerable.Range(0, 101).Select(i => i == 0 ? null : Stage(i)).ToArray());
            gm.LoopAudioSource = Make("Music").AddComponent<AudioSource>();
            Set(gm, "_singleAudioSource", Make("Sounds").AddComponent<AudioSource>());
            foreach (var clip in new[] {"start", "collect", "win", "impact", "over", "protection"})
                Set(gm, "_" + clip + "Clip", new AudioClip {name = clip});
            GameObject statusBar = Panel("StatusBar");
            Set(gm, "_statusBar", statusBar);
            gm.LevelCompleteDistanceImage = Make("Fill", statusBar).AddComponent<Image>();
            gm.CurrentLevelNo = Make("CurrentLevelNo", statusBar).AddComponent<Text>();
            gm.NextLevelNo = Make("NextLevelNo", statusBar).AddComponent<Text>();
            // Sprites named after the colours, in Colours order; Describe prints the bar's current
            // sprite by this name.
            Set(gm, "_statusBarImages", Colours.Select(colour => new Sprite {name = colour}).ToArray());

            gm.GameOverUi = Panel("GameOverUi");
            var gameOverUi = gm.GameOverUi.AddComponent<GameOverUi>();
            Set(gameOverUi, "_fillAmountCounter", Make("Counter", gm.GameOverUi).AddComponent<Image>());
            Set(gameOverUi, "_levelText", Make("LevelText", gm.GameOverUi).AddComponent<Text>());
            Set(gameOverUi, "_countdownText", Make("CountdownText", gm.GameOverUi).AddComponent<Text>());
            Set(gameOverUi, "_continueBtn", MakeButton("Continue", gm.GameOverUi));
            Button noThanks = MakeButton("NoThanks", gm.GameOverUi);
            // Listed on its own so the report shows when this button, not just its panel, is
            // active.
            Panels.Add(noThanks.gameObject);
            Set(gameOverUi, "_noThanksBtn", noThanks);
            Set(gameOverUi, "_countDownTime1", 7f);
            Set(gameOverUi, "_countDownTime2", 7f);
            Set(gameOverUi, "_delayNoThanks", 3f);

            gm.MainMenuUi = Panel("MainMenuUi");
            Panel("Hint").AddComponent<HideInstruction>();
            GameObject instructions = Panel("Instructions");
            Set(gm, "_instructionGroup", instructions);
            MakeButton("Skip", instructions, gm.SkipInstruction);
            MakeButton("Do", instructions, gm.DoInstruction);
            GameObject finger = Panel("Finger");
            Set(gm, "_fingerGroup", finger);
            // The Finger panel is itself the button, so clicking "Finger" calls ShowInstruction.
            finger.AddComponent<Button>().onClick.AddListener(gm.ShowInstruction);
            Set(gm, "_fingerRootIns", Panel("FingerRootIns"));

            gm._player = player.transform;
            gm.PlayerPos = player.transform;
            Set(gm, "_protectionPlayer", shield);
            Set(gm, "_overFx", Make("OverFx").AddComponent<ParticleSystem>());
            Set(gm, "_winLevelFx", Make("WinFx").AddComponent<ParticleSystem>());
        }

        /// <summary>
        /// A blank stage prefab, 16 units tall: its switcher, four obstacles, one of each colour,
        /// and the triggers the player meets on the way up.
        /// </summary>
        private static GameObject Stage(int index)
        {
            GameObject stage = Make("Stage" + index);
            stage.AddComponent<Level>();
            Trigger("DestroyLastLevelTrig", stage, 0f);
            GameObject info = Make("LineInfo", stage, 1f);
            info.AddComponent<TextMesh>();
            info.AddComponent<LineInfo>();
            // The switcher, named and tagged by colour, sits at height 4 with a DetectTrigger
            // child 1 unit below it, at 3; index % 4 cycles the colour, so Stage1 gets Blue and
            // Stage4 gets Red.
            Trigger("DetectTrigger", Trigger(Colours[index % 4] + "Switcher", stage, 4f), -1f);
            for (int i = 0; i < Colours.Length; i++)
            {
                // Obstacles sit at heights 6, 8, 10 and 12, named and tagged with their colour,
                // each with a solid Collider2D.
                GameObject obstacle = Make(Colours[i], stage, 6f + 2f * i, Colours[i]);
                obstacle.AddComponent<Collider2D>();
                obstacle.AddComponent<ObstacleOnOff>();
                // Red and Green get a constant z rotation speed of 90; Blue and Yellow get a swing
                // about z with limit 30 and frequency 2.
                if (i % 2 == 0)
                {
                    obstacle.AddComponent<RotateScript>().RotationSpeed = new Vector3(0f, 0f, 90f);
                }
                else
                {
                    var rotation = obstacle.AddComponent<TrignometricRotation>();
                    rotation.RotationLimit = new Vector3(0f, 0f, 30f);
                    rotation.RotationFrequency = new Vector3(0f, 0f, 2f);
                }
            }

            Make("Sparkle", stage, 7f).AddComponent<ParticleSystem>();
            Trigger("NextLevelTrig", stage, 14f);
            // Only the first stage carries TriggerFinishIns, just below its Finish.
            if (index == 1) Trigger("TriggerFinishIns", stage, 15f);
            Trigger("Finish", stage, 16f);
            // AsPrefab takes the whole stage out of the scene, so nothing on it wakes or updates
            // until a copy is instantiated.
            return stage.AsPrefab();
        }

        private static GameObject Trigger(string tag, GameObject parent, float y)
        {
            // Name and tag are both the given string, so Nearest finds a trigger by either.
            GameObject trigger = Make(tag, parent, y, tag);
            trigger.AddComponent<Collider2D>().isTrigger = true;
            return trigger;
        }
    }

    /// <summary>
    /// Keeps the camera 3 units above its target in y, as the scene's follow camera would.
    /// </summary>
    public class FollowCamera : MonoBehaviour
    {
        public Transform Target;

        private void Update()
        {
            // x stays 0 and z stays -10 whatever the target does; Target must be set before the
            // first Update, as BuildGame does.
            transform.position = new Vector3(0f, Target.position.y + 3f, -10f);
        }
    }
}
