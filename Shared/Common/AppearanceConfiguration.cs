namespace Thorlabs.FW102C.Shared.Common
{
    /// <summary>
    /// How the ribbon buttons look; the host sets it, stand-alone keeps the defaults.
    /// </summary>
    public static class AppearanceConfiguration
    {
        public static bool IsButtonTextDisplay { get; private set; } = true;
        public static int RibbonButtonSize { get; private set; } = 64;
        public static int RibbonIconSize { get; private set; } = 32;
        public static bool IsShowHideMenu { get; private set; } = true;

        /// <summary>
        /// Large buttons with text, or small buttons without.
        /// </summary>
        public static void SetRibbonAppearance(bool isButtonTextDisplay)
        {
            IsButtonTextDisplay = isButtonTextDisplay;
            RibbonButtonSize = isButtonTextDisplay ? 64 : 32;
            RibbonIconSize = isButtonTextDisplay ? 32 : 16;
        }

        public static void SetShowHideMenu(bool isShowHideMenu)
        {
            IsShowHideMenu = isShowHideMenu;
        }
    }
}
