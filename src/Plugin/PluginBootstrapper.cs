/*
 * An empty Prism Unity bootstrapper that PluginExtension runs in plugin mode.
 */
using Prism.Unity;

namespace Thorlabs.FW102C.Plugin.Plugin
{
    class PluginBootstrapper : UnityBootstrapper
    {
    }
}
