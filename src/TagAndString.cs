/*
 * Gathers fixed tag and name strings in one place so scripts compare against shared constants
 * instead of repeating literals. As const fields, their values are copied into calling code when
 * it compiles.
 */
namespace Game.Scripts
{
    public static class TagAndString
    {
        #region TAG
        /// <summary>
        /// The identifier and its string differ, so matching uses the value "NextLevelTrig", not
        /// the constant's name.
        /// </summary>
        public const string CreateNextLevelTrig = "NextLevelTrig";
        public const string DestroyLastLevelTrig = "DestroyLastLevelTrig";
        public const string FinishTag = "Finish";
        #endregion

        #region STRING
        public const string PlayerTag = "Player";
        public const string RedTag = "Red";
        public const string GreenTag = "Green";
        public const string YellowTag = "Yellow";
        public const string BlueTag = "Blue";

        /// <summary>
        /// The values here end in "Switcher", while the constant names end in "SwitchTag".
        /// </summary>
        public const string RedSwitchTag = "RedSwitcher";
        public const string GreenSwitchTag = "GreenSwitcher";
        public const string YellowSwitchTag = "YellowSwitcher";
        public const string BlueSwitchTag = "BlueSwitcher";

        public const string DetectTriggerTag = "DetectTrigger";
        public const string TriggerFinishInstruction = "TriggerFinishIns";
        #endregion
    }
}
