using UnityEngine;

namespace Game.Scripts
{
    /// <summary>
    /// Saved progress, kept in PlayerPrefs. Levels default to 1, since index 0 of the stage list
    /// is not used; the intro flag and the loss count default to 0.
    /// </summary>
    public static class Utils
    {
        public static int GetLastLevelPlayed()
        {
            return PlayerPrefs.GetInt("LastLevelPlayed", 1);
        }

        public static void SetLastLevelPlayed(int level)
        {
            PlayerPrefs.SetInt("LastLevelPlayed", level);
        }

        public static int GetCurrentLevel()
        {
            return PlayerPrefs.GetInt("CurrentLevel", 1);
        }

        public static void SetCurrentLevel(int level)
        {
            PlayerPrefs.SetInt("CurrentLevel", level);
        }

        /// <summary>
        /// 1 once the intro instructions are finished.
        /// </summary>
        public static int GetFinishIns()
        {
            return PlayerPrefs.GetInt("FinishIns", 0);
        }

        public static void SetFinishIns(int value)
        {
            PlayerPrefs.SetInt("FinishIns", value);
        }

        public static int GetCountGameOver()
        {
            return PlayerPrefs.GetInt("CountGameOver", 0);
        }

        public static void SetCountGameOver(int count)
        {
            PlayerPrefs.SetInt("CountGameOver", count);
        }
    }
}
