using System;
using System.Collections.Generic;

namespace SailPlayPlugin
{
    public static class Plugin
    {
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType,
            string releaseVersion)
        {
            PluginContext.Log.Information("SailPlay plugin started: {ProjectName:l} {ReleaseVersion:l} ({ReleaseType:l})",
                projectName, releaseVersion, releaseType);
        }

        /// <summary>
        /// Has nothing to log through when the start failed before the plug-in's logger was taken.
        /// </summary>
        public static void Stop()
        {
            PluginContext.Log?.Information("SailPlay plugin stopped.");
        }
    }
}
