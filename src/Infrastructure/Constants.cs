/*
 * Theme style and color choices; their zero-valued defaults are Fluent and Dark.
 */
namespace Thorlabs.FW102C.Plugin.Infrastructure
{
    public enum ThemeType
    {
        Fluent,
        Material
    }
    public enum ThemeColor
    {
        Dark,
        Light
    }


}
