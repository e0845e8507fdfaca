/*
 * Holds the plugin's fixed identifiers and release metadata, plus two logging endpoints that
 * environment variables can override.
 */
namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        /// <summary>
        /// Read once, when the class is first used, with the built-in value as fallback; later
        /// changes to the variable are not seen.
        /// </summary>
        public static readonly string SentryDsn = System.Environment.GetEnvironmentVariable("SENTRY_DSN") ?? "https://<sentry-public-key>@sentry.example/56";
        public static readonly string ElkUrl = System.Environment.GetEnvironmentVariable("ELK_URL") ?? "https://logs.elk.example";
        public const string ReleaseVersion = "2.0.0.657386105";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        public const string PluginName = "SailPlayPlugin";
    }
}
