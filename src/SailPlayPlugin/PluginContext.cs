using Plugin;
using Serilog;

namespace SailPlayPlugin
{
    public static class PluginContext
    {
        public static ILogger Log { get; private set; }

        /// <summary>
        /// Takes the plug-in's logger from the one EntryPoint has just built.
        /// </summary>
        public static void Initialize()
        {
            Log = Serilog.Log.ForContext("PluginName", Consts.PluginName);
        }
    }
}
