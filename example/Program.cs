/*
 * Drives the game from standard input as a text console. Main boots the menu scene, then passes
 * each non-blank line to Run, which applies one command through Input, SendMessage,
 * BroadcastMessage or a button's onClick and then advances PlayerLoop by the frames that command
 * lasts. After each accepted command, Describe prints a snapshot of the active scene, the shown
 * panels and the saved progress read through Utils. A command that fails to parse comes back as a
 * FormatException and only prints the usage line. Nearest and Touch pick their targets relative to
 * the player, which Player reads through GameManager.Gm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Scripts
{
    /// <summary>
    /// Plays the host's part: loads the menu, then runs one typed command a line and prints what
    /// the player would see after each.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Seconds per simulated frame: 0.02 gives 50 frames a second, and wait turns seconds into
        /// frames with it.
        /// </summary>
        private const float FrameTime = 0.02f;

        public static void Main()
        {
            Boot();
            Console.WriteLine(Describe());
            string line;
            // QuitRequested is tested before each read, so a command that makes the game quit ends
            // the loop without waiting for more input; end of input, where ReadLine gives null,
            // ends it too.
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                try
                {
                    Run(line);
                }
                catch (FormatException)
                {
                    Console.WriteLine("? " + line + ": wait SECONDS, press X Y, release, touch NAME, click NAME, key escape, show NAME, hide NAME");
                    // The command switch throws before any frame runs, so a rejected line leaves
                    // the game as it was and prints no snapshot; exceptions of any other type are
                    // not caught and end the program.
                    continue;
                }

                Console.WriteLine("> " + line);
                Console.WriteLine(Describe());
            }

            if (Application.QuitRequested) Console.WriteLine("the game quit");
        }

        /// <summary>
        /// Registers the scenes and loads build index 0, as the engine does at launch.
        /// </summary>
        public static void Boot()
        {
            Scenes.Register();
            SceneManager.LoadScene(0);
            // PlayerLoop.Frame loads a scene left in PendingScene only at its very end, after its
            // Start and Update passes. The zero-length frame lets such a load happen without
            // moving the clock, and the second frame then runs the loaded behaviours' Start and
            // Update once before the first report.
            PlayerLoop.Frame(0f);
            PlayerLoop.Frame(FrameTime);
        }

        /// <summary>
        /// One command, then the frames it lasts: a wait runs its seconds, the rest one frame.
        /// </summary>
        public static void Run(string line)
        {
            // Two empty words are appended so words[1] and words[2] always exist: with "press 3",
            // words[2] is "", float.Parse throws FormatException, and Main prints the usage line
            // instead of failing on an index.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Concat(new[] {"", ""}).ToArray();
            int frames = 1;
            // Matching is case-sensitive, so "Wait" falls to default and is rejected.
            switch (words[0])
            {
                case "wait":
                    // Seconds become whole frames: "wait 1.5" gives 1.5 / 0.02 = 75 frames, and a
                    // wait of 0 or less runs no frame at all.
                    frames = (int) Math.Round(Number(words[1]) / FrameTime);
                    break;
                case "press":
                    Input.Press(Number(words[1]), Number(words[2]));
                    break;
                case "release":
                    Input.Release();
                    break;
                case "touch":
                    Touch(words[1]);
                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "key":
                    // Case is ignored, so "escape" and "Escape" name the same key; a name that
                    // does not parse throws FormatException like any other bad command.
                    Input.PressKey(Enum.TryParse(words[1], true, out KeyCode key) ? key : throw new FormatException());
                    break;
                case "show":
                    // With no player or no match nothing is sent, yet the one frame still runs;
                    // FxController answers these two messages by playing or stopping its particle
                    // system.
                    Nearest(words[1])?.SendMessage("OnBecameVisible");
                    break;
                case "hide":
                    Nearest(words[1])?.SendMessage("OnBecameInvisible");
                    break;
                default:
                    throw new FormatException();
            }

            for (int i = 0; i < frames; i++) PlayerLoop.Frame(FrameTime);
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>
        /// This is null while GameManager.Gm is null, so every target lookup quietly finds nothing
        /// when no GameManager is set.
        /// </summary>
        private static GameObject Player => GameManager.Gm == null ? null : GameManager.Gm._player.gameObject;

        /// <summary>
        /// The nearest active object of that name or tag, outside the player.
        /// </summary>
        private static GameObject Nearest(string name)
        {
            if (Player == null) return null;
            Vector3 from = Player.transform.position;
            // Only active objects are searched. Matching by tag lets "touch Red" find an obstacle,
            // and the player and its direct children, such as the shield and skins, are left out
            // so the player never touches itself. Of several matches, the one closest to the
            // player wins; OrderBy is stable, so equal distances keep scene order.
            return Object.FindObjectsOfType<Transform>()
                .Where(t => (t.name == name || t.CompareTag(name)) && t != Player.transform && t.parent != Player.transform)
                .OrderBy(t => Vector3.Distance(t.position, from))
                .FirstOrDefault()?.gameObject;
        }

        /// <summary>
        /// A trigger reaches the player and its active children; a solid object reaches the active
        /// shield, and the player while its collider is on.
        /// </summary>
        private static void Touch(string name)
        {
            GameObject other = Nearest(name);
            // Nearest returns null whenever Player is null, so Player is non-null past this check;
            // a switched-off player receives nothing.
            if (other == null || !Player.activeInHierarchy) return;
            var collider = other.GetComponent<Collider2D>();
            // A trigger goes to the whole active player hierarchy as OnTriggerEnter2D; anything
            // else counts as solid and falls through.
            if (collider != null && collider.isTrigger)
            {
                Player.BroadcastMessage("OnTriggerEnter2D", collider);
                return;
            }

            // GetComponentsInChildren skips inactive objects, so a switched-off shield gets
            // nothing; while it is on, the shield hears the contact before the player's collision
            // message.
            foreach (var shield in Player.GetComponentsInChildren<ProtectionPlayer>())
                shield.gameObject.SendMessage("OnTriggerEnter2D", collider);
            if (Player.GetComponent<Collider2D>().enabled) Player.SendMessage("OnCollisionEnter2D", new Collision2D(other));
        }

        private static void Click(string name)
        {
            // Only active, interactable buttons qualify, so a locked level button, or one on a
            // hidden panel, makes the click do nothing but run its frame.
            Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.interactable);
            if (button == null) return;
            // Selecting first matches a pointer press, which makes the button the current
            // selection before onClick runs; the ten level buttons share one listener, so the
            // selection is the only thing that differs between them.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            button.onClick.Invoke();
        }

        public static string Describe()
        {
            // Panels holds the objects Scenes registered for the current scene; the null check
            // drops any that were destroyed, since a destroyed object equals null.
            var lines = new List<string>
            {
                "scene " + SceneManager.GetActiveScene().buildIndex + ", shown: " +
                string.Join(" ", Scenes.Panels.Where(p => p != null && p.activeInHierarchy).Select(p => p.name))
            };
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                // FindObjectsOfType sees only active objects, so while LevelSelection is hidden
                // this reads "0 of 0". A button counts as enabled only when it is interactable and
                // its first child, the Number label, is shown; for example, "1 of 10" means only
                // Level1 is unlocked.
                var levels = Object.FindObjectsOfType<Button>().Where(b => b.transform.parent.name == "LevelParent").ToList();
                lines.Add("level buttons enabled: " + levels.Count(b => b.interactable && b.transform.GetChild(0).gameObject.activeSelf) + " of " + levels.Count);
            }
            else
            {
                GameManager gm = GameManager.Gm;
                // In the scenes Scenes builds, only Music and Sounds carry an AudioSource, so this
                // picks Sounds.
                AudioSource sfx = Object.FindObjectsOfType<AudioSource>().First(a => a != gm.LoopAudioSource);
                // Invariant culture keeps "." as the decimal mark on any machine; a missing sprite
                // prints as empty parentheses.
                lines.Add("stage " + gm.CurrentLevelNo.text + " next " + gm.NextLevelNo.text + ", bar " +
                          gm.LevelCompleteDistanceImage.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) +
                          " (" + gm.LevelCompleteDistanceImage.sprite?.name + "), speed " +
                          gm.MovementSpeed.ToString("0.00000", CultureInfo.InvariantCulture));
                lines.Add("stages: " + string.Join(", ", Object.FindObjectsOfType<Level>().Select(l => l.name + " at " + l.transform.position)));
                // Only the player's own activeSelf is checked, so "hidden" means the player object
                // itself was switched off.
                lines.Add("player: " + (gm._player.gameObject.activeSelf ? gm._player.name + " at " + gm._player.position : "hidden"));
                lines.Add("texts: " + string.Join(" | ", Object.FindObjectsOfType<Text>().Select(t => t.text)
                    .Concat(Object.FindObjectsOfType<TextMesh>().Select(t => t.text)).Where(t => t.Length > 0)));
                lines.Add("effects playing: " + string.Join(" ", Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying).Select(p => p.name)));
                lines.Add("sounds: " + string.Join(" ", sfx.Played.Append(gm.LoopAudioSource.isPlaying ? "(music playing)" : "(music stopped)")));
                // Cleared after printing, so each report lists only what was added to Played since
                // the previous one.
                sfx.Played.Clear();
            }

            // Printed for both scenes, read from PlayerPrefs through Utils.
            lines.Add("saved: last level " + Utils.GetLastLevelPlayed() + ", current level " + Utils.GetCurrentLevel() +
                      ", intro finished " + Utils.GetFinishIns() + ", losses " + Utils.GetCountGameOver());
            return string.Join(Environment.NewLine, lines);
        }
    }
}
