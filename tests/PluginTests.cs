/*
 * Exercises the plug-in's EntryPoint against a fake host. The test class itself serves as the host
 * log and operation service, and a local HTTP listener records what the log collector and Sentry
 * receive. Each test gets a fresh instance, which points the host context at itself and empties
 * the shared Posts queue. The test then starts and disposes the plug-in and checks the recorded
 * log lines or the posted bodies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Serilog;
using Xunit;

// Serilog's Log and the host's PluginContext are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests : ILog, IOperationService
{
    /// <summary>
    /// Static because the listener outlives every test instance; each entry is the request path, a
    /// space, then the body as text.
    /// </summary>
    private static readonly ConcurrentQueue<string> Posts = new ConcurrentQueue<string>();
    /// <summary>
    /// Host log lines in call order, each prefixed with the level the host was called at.
    /// </summary>
    private readonly List<string> _log = new List<string>();
    /// <summary>
    /// Set by a test to make GetHostTerminal throw, so the plug-in's start fails.
    /// </summary>
    private bool _terminalFails;

    // One local listener stands for the collector and Sentry, reached through the two settings.
    static PluginTests()
    {
        // Binding port 0 lets the system pick a free port; the probe is stopped so that
        // HttpListener can then take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        Environment.SetEnvironmentVariable("ELK_URL", url + "elk");
        // Inserting key@ gives the DSN a public key, and 56 becomes the project id, so Sentry's
        // posts arrive under /api/56/envelope/, the path the Sentry test filters on.
        Environment.SetEnvironmentVariable("SENTRY_DSN", url.Replace("//", "//key@") + "56");
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var body = context.Request.InputStream;
                // Gzip-compressed bodies are decompressed so the tests can search them as plain
                // text.
                if (context.Request.Headers["Content-Encoding"] == "gzip")
                    body = new GZipStream(body, CompressionMode.Decompress);
                Posts.Enqueue(context.Request.Url.AbsolutePath + " " + new StreamReader(body).ReadToEnd());
                context.Response.Close();
            }
        });
    }

    public PluginTests()
    {
        PluginContext.Log = this;
        PluginContext.Operations = this;
        Posts.Clear();
    }

    void ILog.Info(string message) => _log.Add("Info: " + message);
    void ILog.Warn(string message) => _log.Add("Warn: " + message);
    void ILog.Error(string message) => _log.Add("Error: " + message);
    /// <summary>
    /// In the start-failure test the message and the exception text are both "no terminal", which
    /// is why the expected line repeats it.
    /// </summary>
    void ILog.Error(string message, Exception exception) => _log.Add("Error: " + message + " / " + exception.Message);

    Terminal IOperationService.GetHostTerminal() =>
        _terminalFails ? throw new InvalidOperationException("no terminal") : new Terminal { Id = Guid.Empty, Name = "Bar 1" };

    Restaurant IOperationService.GetHostRestaurant() => new Restaurant { Name = "Central", DepartmentCode = "D-01" };

    [Fact]
    public void StartsAndStops()
    {
        var plugin = new EntryPoint();
        Assert.Equal(new[] { "Info: SailPlay plugin started: iiko-sailplay 2.0.0.657386105 (dev)" }, _log);
        plugin.Dispose();
        Assert.Equal(new[] { "Info: SailPlay plugin stopped.", "Info: Plugin stopped." }, _log.Skip(1));
        // A second Dispose must not throw or log an error; the test checks only that the last line
        // is still the stop message.
        plugin.Dispose();
        Assert.Equal("Info: Plugin stopped.", _log.Last());
        Assert.DoesNotContain(_log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void StartFailureIsLoggedAndDisposeStaysClean()
    {
        _terminalFails = true;
        var plugin = new EntryPoint();
        Assert.Equal(new[] { "Error: no terminal / no terminal" }, _log);
        plugin.Dispose();
        Assert.Equal("Info: Plugin stopped.", _log.Last());
        Assert.Single(_log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void IikoSinkMapsLevels()
    {
        var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.IikoSink().CreateLogger();
        var error = new InvalidOperationException("boom");
        logger.Error(error, "E");
        logger.Error("E");
        logger.Information(error, "I");
        logger.Warning("W");
        logger.Verbose("V");
        logger.Debug("D");
        logger.Fatal(error, "F");
        // Expected mapping: Verbose and Debug arrive as Warn, Information drops its exception, and
        // Error and Fatal keep the exception message after a slash.
        Assert.Equal(new[] { "Error: E / boom", "Error: E", "Info: I", "Warn: W", "Warn: V", "Warn: D", "Error: F / boom" }, _log);
    }

    [Fact]
    public void CollectorReceivesEventsWithTheirProperties()
    {
        new EntryPoint().Dispose();
        var posted = Assert.Single(Posts, p => p.StartsWith("/elk"));
        Assert.Contains("SailPlay plugin started", posted);
        foreach (var property in new[] { "ProjectName\":\"iiko-sailplay", "SourceName\":\"plugin",
            "ReleaseVersion\":\"2.0.0.657386105", "ReleaseType\":\"dev" })
            Assert.Contains(property, posted);
    }

    [Fact]
    public void SentryReceivesWarningsWithTags()
    {
        var plugin = new EntryPoint();
        Log.Warning("Card {Card} declined", 42);
        plugin.Dispose();
        var sent = Posts.Where(p => p.StartsWith("/api/56/envelope/")).ToArray();
        var envelope = Assert.Single(sent, e => e.Contains("\"type\":\"event\""));
        // The Information-level startup message must appear in no envelope, while the Warning must
        // produce exactly one event.
        Assert.DoesNotContain(sent, e => e.Contains("SailPlay plugin started"));
        // TerminalId, TerminalName, RestaurantName and DepartmentCode come from this class's
        // GetHostTerminal and GetHostRestaurant, so finding them shows the host details reach the
        // event.
        foreach (var part in new[] { "Card 42 declined", "level\":\"warning", "environment\":\"dev",
            "release\":\"2.0.0.657386105", "ProjectName\":\"iiko-sailplay", "SourceName\":\"plugin",
            "ReleaseVersion\":\"2.0.0.657386105", "ReleaseType\":\"dev", $"TerminalId\":\"{Guid.Empty}",
            "TerminalName\":\"Bar 1", "RestaurantName\":\"Central", "DepartmentCode\":\"D-01" })
            Assert.Contains(part, envelope);
    }
}
