/*
 * Entry point that the host constructs and later disposes. The constructor sets up Serilog,
 * initializes the view session, then passes a shared subscription stack to Run. Dispose reverses
 * this: it stops the plugin, disposes subscriptions, shuts down the view session and flushes
 * Serilog, logging each failure so the later steps still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Serilog;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        public EntryPoint()
        {
            _subscriptions = new Stack<IDisposable>();
            // A startup failure is only written to the host log, and the constructor still returns
            // normally.
            try
            {
                InitializeComponents();
                ViewSession.Initialize();
                // Whatever Run places on this stack is disposed later by Dispose.
                SailPlayPlugin.Plugin.Run(_subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        public void Dispose()
        {
            try
            {
                // Invalid COM object errors here and in the loop below are ignored without
                // logging; other errors are logged.
                SailPlayPlugin.Plugin.Stop();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Each entry is popped before it is disposed, so one that throws is not retried and
            // the loop still ends.
            while (_subscriptions.Any())
            {
                try
                {
                    _subscriptions.Pop().Dispose();
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException)
                {
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);
                }
            }

            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushes buffered events to the sinks; the final message goes straight to the host
            // log rather than through Serilog.
            Log.CloseAndFlush();

            PluginContext.Log.Info("Plugin stopped.");
        }

        private void InitializeComponents()
        {
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
            // Replaces the global Serilog logger, so every event carries these four properties.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Http(Consts.ElkUrl, null)
                .WriteTo.Sentry(options =>
                {
                    options.Dsn = Consts.SentryDsn;
                    options.SendDefaultPii = true;
                    options.StackTraceMode = StackTraceMode.Enhanced;
                    options.Environment = Consts.ReleaseType;
                    options.Release = Consts.ReleaseVersion;
                    // Only Warning and above reach Sentry; lower levels go only to the HTTP and
                    // host sinks.
                    options.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Warning;
                    options.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    options.DefaultTags.Add("ProjectName", Consts.ProjectName);
                    options.DefaultTags.Add("SourceName", Consts.SourceName);
                    options.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                    options.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                    AddIikoTags(options);
                })
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions options)
        {
            // This runs while Sentry is being configured, so the host context must already be
            // available. DefaultTags.Add throws on a duplicate key, so these names must differ
            // from the tags added before.
            var terminal = PluginContext.Operations.GetHostTerminal();
            options.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            options.DefaultTags.Add("TerminalName", terminal.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            options.DefaultTags.Add("RestaurantName", restaurant.Name);
            options.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        /// <summary>
        /// A stack, so subscriptions are disposed last in, first out.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions;
    }
}
