/*
 * Drives a real MainForm end to end. Each test points launcher.json at a local TestServer and
 * saves a temp client folder holding bin/client.exe and a version marker. It then shows the form
 * on one shared STA thread and pumps messages until the form's background loading has filled in
 * its controls. The checks read the Text of every control, nested ones included. The constructor
 * serves a manifest whose version equals the marker "v1", so the form should report the client as
 * up to date without downloading anything.
 */
using System.Collections.Concurrent;

namespace MinoFen.Tests;

public sealed class MainFormTests : IDisposable
{
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "launcher.json");
    private static readonly string SavedRootPath = Path.Combine(AppContext.BaseDirectory, "client-path.txt");
    private readonly TestServer server = new();
    private readonly string root = Path.Combine(Path.GetTempPath(), "velvivia-" + Guid.NewGuid().ToString("N"));

    public MainFormTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "bin"));
        File.WriteAllText(Path.Combine(root, "bin", "client.exe"), "");
        File.WriteAllText(Path.Combine(root, ".synergy-version"), "v1");
        server.Serve("/manifest.json", "{\"version\":\"v1\"}");
        // server.Url ends in "/", so "api" and "manifest.json" append directly; the doubled braces
        // produce literal JSON braces in the interpolated string.
        File.WriteAllText(ConfigPath, $"{{\"apiUrl\":\"{server.Url}api\",\"manifestUrl\":\"{server.Url}manifest.json\"}}");
        File.WriteAllText(SavedRootPath, root);
    }

    public void Dispose()
    {
        server.Dispose();
        File.Delete(ConfigPath);
        File.Delete(SavedRootPath);
        Directory.Delete(root, true);
    }

    [Fact]
    public void Window_ShowsTheSiteAndTheUpdateAndEnablesPlay()
    {
        // The event runs from a day ago to a day ahead, so its status must read ACTIVE.
        ServeSite(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));

        // The test waits for both an enabled PLAY button and the event title, so both results have
        // arrived before any assertion runs.
        RunForm(form => Play(form).Enabled && Texts(form).Contains("Rush"), form =>
        {
            var texts = Texts(form);
            Assert.Contains("● ONLINE", texts);
            Assert.Contains("Players Online: 7", texts);
            // Both news dates, one given as a number string and one as yyyy-MM-dd, are expected as
            // dd.MM.yyyy.
            Assert.Contains("08.12.2025", texts);
            Assert.Contains("20.11.2026", texts);
            Assert.Contains("ACTIVE", texts);
            Assert.Contains("Double loot", texts);
            Assert.Contains("Dragon", texts);
            Assert.Contains("Orshabaal", texts);
            Assert.Contains(texts, t => t.Contains("up to date"));
        });
    }

    /// <summary>
    /// Dates both in the future must give UPCOMING, and dates both in the past must give EXPIRED.
    /// </summary>
    [Theory]
    [InlineData(1, 2, "UPCOMING")]
    [InlineData(-2, -1, "EXPIRED")]
    public void Window_ShowsTheEventStatusItsDatesGive(int startDays, int endDays, string status)
    {
        ServeSite(DateTime.UtcNow.AddDays(startDays), DateTime.UtcNow.AddDays(endDays));

        RunForm(form => Texts(form).Contains("Rush"), form => Assert.Contains(status, Texts(form)));
    }

    [Fact]
    public void Window_SaysWhenTheNewsCantBeLoaded()
    {
        // No /api route is served here, so the server answers 404 and the form must show its news
        // error text instead.
        RunForm(form => Texts(form).Contains("Unable to load latest news."), form => Assert.Contains("Unable to load latest news.", Texts(form)));
    }

    [Fact]
    public void Play_WithoutTheClientExeSaysSoAndKeepsTheWindowOpen()
    {
        // Only the event title matters here, as a sign that loading finished.
        ServeSite(DateTime.UtcNow, DateTime.UtcNow);

        RunForm(form => Play(form).Enabled && Texts(form).Contains("Rush"), form =>
        {
            // The exe is removed after PLAY was enabled, so the form must look for it again at
            // click time.
            File.Delete(Path.Combine(root, "bin", "client.exe"));
            Play(form).PerformClick();
            // Lets any updates the click posted run before the texts are read.
            Application.DoEvents();

            Assert.Contains("Client is not installed yet.", Texts(form));
            Assert.True(form.Visible);
        });
    }

    private void ServeSite(DateTime start, DateTime end)
    {
        // Event dates use the round-trip "o" format; the second news item has a body but no
        // summary.
        server.Serve("/api", "{\"server\":{\"online\":true,\"players\":7}," +
            "\"news\":[{\"date\":\"1765195200\",\"title\":\"Winter\",\"summary\":\"Snow\"},{\"date\":\"2026-11-20\",\"title\":\"Patch\",\"body\":\"Fixes\"}]," +
            $"\"event\":{{\"enabled\":true,\"title\":\"Rush\",\"start\":\"{start:o}\",\"end\":\"{end:o}\",\"description\":\"Double loot\"}}," +
            "\"boosted\":{\"creature\":{\"enabled\":true,\"name\":\"Dragon\"},\"boss\":{\"enabled\":true,\"name\":\"Orshabaal\"}}}");
    }

    // Mono's WinForms serves one UI thread only, so every form of these tests runs on this one thread.
    private static readonly BlockingCollection<Action> UiThread = StartUiThread();

    /// <summary>
    /// A single background STA thread runs the queued actions one at a time for the rest of the
    /// process. Being a background thread, it does not keep the test run alive.
    /// </summary>
    private static BlockingCollection<Action> StartUiThread()
    {
        var queue = new BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            foreach (var work in queue.GetConsumingEnumerable()) work();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return queue;
    }

    // Shows a MainForm on the UI thread, pumps its messages until ready holds or 20 s pass, then checks it.
    private static void RunForm(Func<MainForm, bool> ready, Action<MainForm> check)
    {
        Exception? error = null;
        using var finished = new ManualResetEventSlim();
        // The test thread blocks on finished, and any exception is captured and rethrown here. The
        // finally block sets the event even on failure, so a broken form cannot hang the run.
        UiThread.Add(() =>
        {
            try
            {
                // Disposing the form before signalling means no window is left over when the next
                // test starts.
                using var form = new MainForm();
                form.Show();
                var until = DateTime.UtcNow.AddSeconds(20);
                // If ready never holds within 20 s, check still runs and fails on the form's
                // actual state.
                while (!ready(form) && DateTime.UtcNow < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                check(form);
            }
            catch (Exception e) { error = e; }
            finally { finished.Set(); }
        });
        finished.Wait();
        if (error is not null) throw error;
    }

    private static List<string> Texts(Control parent) => All(parent).Select(c => c.Text).ToList();

    /// <summary>
    /// Yields each control followed by all of its descendants, depth first.
    /// </summary>
    private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Single throws unless exactly one button reads PLAY.
    /// </summary>
    private static Button Play(MainForm form) => All(form).OfType<Button>().Single(b => b.Text == "PLAY");
}
