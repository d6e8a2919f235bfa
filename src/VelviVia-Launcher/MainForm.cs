/*
 * Runs a fixed-size, borderless launcher window for the VelviVia client. The constructor loads
 * config and image assets, builds every control, and waits until the form is shown to start work.
 * InitializeAsync starts the site refresh (server status, news, event, boosted entries) and,
 * alongside it, finds or creates the client folder and runs the updater. The busy flag and
 * playButton.Enabled are shared between the update path and LaunchClient, so the client can start
 * only after an update has finished and found an executable. All drawing is custom, and any label
 * outside a button can be used to drag the window.
 */
namespace MinoFen;

public sealed class MainForm : Form
{
    /// <summary>
    /// With no system title bar, these two calls let BeginDrag hand a mouse press to Windows as if
    /// it landed on a caption, which starts a native window move.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    private const int WM_NCLBUTTONDOWN = 0xA1;
    private const int HTCAPTION = 0x2;

    private static readonly Color Gold = Color.FromArgb(245, 195, 55);
    private static readonly Color GoldSoft = Color.FromArgb(255, 224, 130);
    private static readonly Color Purple = Color.FromArgb(86, 35, 150);

    private readonly Image background;
    private readonly Image smallLogo;
    private readonly Image titleLogo;
    private readonly Image discord;
    private readonly Image website;
    private readonly LauncherConfig cfg;

    /// <summary>
    /// These are assigned in BuildInterface, which the constructor calls, so the null-forgiving
    /// initializers never stay null once construction ends.
    /// </summary>
    private Label statusLabel = null!;
    private Label playersLabel = null!;
    private Label updateLabel = null!;
    private Label versionLabel = null!;
    private Panel newsPanel = null!;
    private Panel boostedBossPanel = null!;
    private Panel boostedCreaturePanel = null!;
    private Button playButton = null!;
    /// <summary>
    /// Stays null until InitializeAsync resolves a folder, and LaunchClient does nothing while it
    /// is null or empty.
    /// </summary>
    private string? clientRoot;
    private CancellationTokenSource? updateCts;
    /// <summary>
    /// Set for the whole of RunUpdateAsync, so a second update returns at once and LaunchClient
    /// refuses to start the client during an update.
    /// </summary>
    private bool busy;

    public MainForm()
    {
        // Config must load before BuildInterface, which reads the website, Discord and version
        // values from it.
        cfg = ConfigService.Load();
        Text = "VelviVia Launcher";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.None;
        ClientSize = new Size(1100, 680);
        // Setting the minimum and maximum to the client size keeps the window from being resized,
        // so the hard-coded pixel layout always fits.
        MinimumSize = MaximumSize = new Size(1100, 680);
        DoubleBuffered = true;
        BackColor = Color.Black;

        // Image.FromFile throws if a file is missing from the Assets folder beside the executable,
        // so a missing asset stops the form from being created.
        background = LoadAsset("launcher-background.jpg");
        smallLogo = LoadAsset("velvivia-small.jpg");
        titleLogo = LoadAsset("velvivia-title.png");
        discord = LoadAsset("discord-button.png");
        website = LoadAsset("website-button.png");

        Paint += PaintLauncher;
        BuildInterface();

        // Network and update work is put off until the window is visible, so the user sees the
        // checking placeholders first; the async lambda makes this an async void handler.
        Shown += async (_, _) => await InitializeAsync();
    }

    private void PaintLauncher(object? sender, PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        e.Graphics.DrawImage(background, ClientRectangle);

        // An alpha of 28 out of 255 darkens the background only slightly, so the panels stand out
        // without hiding the artwork.
        using var overlay = new SolidBrush(Color.FromArgb(28, 0, 0, 0));
        e.Graphics.FillRectangle(overlay, ClientRectangle);

        using var goldPen = new Pen(Gold, 2);
        using var softPen = new Pen(Color.FromArgb(150, 255, 215, 80), 1);
        // With a 2-pixel pen, insets of 2 and size minus 5 keep the whole gold frame inside the
        // client area; the 1-pixel frame sits 8 pixels in.
        e.Graphics.DrawRectangle(goldPen, 2, 2, Width - 5, Height - 5);
        e.Graphics.DrawRectangle(softPen, 8, 8, Width - 17, Height - 17);

        using var linePen = new Pen(Color.FromArgb(145, Gold));
        // These rules sit just under the title and tagline area and between the update label (y
        // 500 to 525) and the play button, which starts at y 535.
        e.Graphics.DrawLine(linePen, 300, 96, 800, 96);
        e.Graphics.DrawLine(linePen, 390, 525, 710, 525);
    }

    private void BuildInterface()
    {
        var logo = new PictureBox
        {
            Image = smallLogo,
            SizeMode = PictureBoxSizeMode.Zoom,
            Location = new Point(18, 15),
            Size = new Size(120, 78),
            BackColor = Color.Transparent,
            Cursor = Cursors.Hand
        };
        Controls.Add(logo);
        // The logo, title, tagline, slogan, version label and the form itself all route left
        // presses to BeginDrag, so any of them can move the window.
        logo.MouseDown += BeginDrag;

        var title = new PictureBox
        {
            Image = titleLogo,
            SizeMode = PictureBoxSizeMode.Zoom,
            Location = new Point(295, 12),
            Size = new Size(510, 82),
            BackColor = Color.Transparent
        };
        Controls.Add(title);
        title.MouseDown += BeginDrag;

        var tagline = MakeLabel("TIBIA 15.25   •   24/7   •   VOCATION REBALANCE", 320, 86, 460, 25, 12, GoldSoft, FontStyle.Bold);
        Controls.Add(tagline);
        tagline.MouseDown += BeginDrag;

        var min = MakeTopButton("—", 1010, 15, 32, 30);
        min.Click += (_, _) => WindowState = FormWindowState.Minimized;
        Controls.Add(min);

        var close = MakeTopButton("×", 1050, 15, 32, 30);
        close.Click += (_, _) => Close();
        Controls.Add(close);

        var status = new Panel
        {
            Location = new Point(24, 108),
            Size = new Size(205, 76),
            BackColor = Color.FromArgb(135, 4, 2, 16)
        };
        status.Paint += (_, e) => DrawPanelBorder(e.Graphics, status.Width, status.Height);
        statusLabel = MakeLabel("● CHECKING...", 8, 8, 188, 28, 16, GoldSoft, FontStyle.Bold);
        playersLabel = MakeLabel("Players Online: --", 8, 40, 188, 23, 11, Color.White);
        status.Controls.Add(statusLabel);
        status.Controls.Add(playersLabel);
        Controls.Add(status);

        boostedBossPanel = CreateBoostedPanel("BOOSTED BOSS", new Point(24, 194));
        boostedCreaturePanel = CreateBoostedPanel("BOOSTED CREATURE", new Point(24, 348));
        Controls.Add(boostedBossPanel);
        Controls.Add(boostedCreaturePanel);

        newsPanel = new Panel
        {
            Location = new Point(260, 125),
            Size = new Size(575, 350),
            BackColor = Color.FromArgb(145, 2, 1, 12)
        };
        newsPanel.Paint += (_, e) => DrawNewsBorder(e.Graphics, newsPanel.Width, newsPanel.Height);
        Controls.Add(newsPanel);
        // Fills the boosted panels and the news area with placeholder content straight away, so
        // the window looks complete before the site data comes back.
        RenderBoosted(new SiteBoosted());
        RenderNewsAndEvent(new List<SiteNews>{new(){Date = "", Title = "Welcome to VelviVia!", Summary = "Checking latest news..."}}, new SiteEvent{Enabled = false});

        var websiteButton = MakeImageButton(website, new Point(865, 118), new Size(150, 150), cfg.Website);
        var discordButton = MakeImageButton(discord, new Point(865, 285), new Size(150, 150), cfg.Discord);
        Controls.Add(websiteButton);
        Controls.Add(discordButton);

        updateLabel = MakeLabel("Preparing VelviVia client...", 280, 500, 540, 25, 10, Color.White);
        updateLabel.TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(updateLabel);

        playButton = new Button
        {
            Text = "PLAY",
            Location = new Point(365, 535),
            Size = new Size(370, 72),
            FlatStyle = FlatStyle.Flat,
            BackColor = Purple,
            ForeColor = Color.White,
            Font = new Font("Georgia", 26, FontStyle.Bold),
            Cursor = Cursors.Hand,
            TabStop = false,
            Enabled = false
        };
        playButton.FlatAppearance.BorderColor = Gold;
        playButton.FlatAppearance.BorderSize = 3;
        playButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(116, 54, 190);
        playButton.Click += (_, _) => LaunchClient();
        Controls.Add(playButton);

        var slogan = MakeLabel("MORE THAN A SERVER  •  A COMMUNITY", 340, 632, 420, 25, 10, Color.FromArgb(220, 210, 220));
        Controls.Add(slogan);
        slogan.MouseDown += BeginDrag;

        versionLabel = MakeLabel("LAUNCHER v" + cfg.LauncherVersion, 900, 632, 165, 25, 10, Color.FromArgb(210, 205, 215));
        versionLabel.TextAlign = ContentAlignment.MiddleRight;
        Controls.Add(versionLabel);
        versionLabel.MouseDown += BeginDrag;

        MouseDown += BeginDrag;
    }

    /// <summary>
    /// The site refresh starts first and is awaited last, so news and status load while the client
    /// is located and updated.
    /// </summary>
    private async Task InitializeAsync()
    {
        var siteTask = RefreshSiteAsync();
        clientRoot = ClientLocator.FindClientRoot(cfg);

        // When no client folder is found, the launcher installs into the default per-user folder;
        // only this first-install path has its own catch, since RunUpdateAsync already reports its
        // own failures.
        if (clientRoot is null)
        {
            clientRoot = GetDefaultClientFolder();
            try
            {
                Directory.CreateDirectory(clientRoot);
                SetUpdate("Downloading VelviVia client for the first time...");
                await RunUpdateAsync(clientRoot);
            }
            catch (Exception ex)
            {
                SetUpdate("Client download failed: " + ex.Message);
                playButton.Enabled = false;
            }
        }
        else
        {
            await RunUpdateAsync(clientRoot);
        }

        // Any exception from the site refresh shows up at this await and is not caught in this
        // method.
        await siteTask;
    }

    private string GetDefaultClientFolder()
    {
        // Resolves to VelviVia\Client under the current user's local application data folder.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelviVia", "Client");
    }

    private async Task RunUpdateAsync(string root)
    {
        // Returns without doing anything if an update is already running; the play button is
        // disabled for the whole run.
        if (busy) return;
        busy = true;
        playButton.Enabled = false;
        // Any earlier token source is disposed before a new one is made for this run; the finally
        // block disposes it again and clears it.
        updateCts?.Dispose();
        updateCts = new CancellationTokenSource();

        try
        {
            Directory.CreateDirectory(root);
            var service = new UpdateService(cfg);
            // Progress is created on the UI thread, so its callback is posted back there. Example:
            // Current 37 and Total 120 give 3700 / 120 = 30.83, which the int cast truncates to
            // 30%. A Total of 0 shows only the status text and avoids division by zero.
            var progress = new Progress<UpdateProgress>(p =>
            {
                if (p.Total > 0)
                {
                    var pct = (int)(p.Current * 100.0 / p.Total);
                    SetUpdate($"{p.Status}: {pct}%  •  {p.Current}/{p.Total}  •  {p.File}");
                }
                else SetUpdate(p.Status);
            });
            var result = await service.UpdateAsync(root, progress, updateCts.Token);
            // No updated and no deleted files means nothing changed, which is reported as up to
            // date.
            if (result.UpdatedFiles == 0 && result.DeletedFiles == 0)
                SetUpdate("Your VelviVia client is up to date.");
            else
                SetUpdate($"Update complete • {result.UpdatedFiles} files updated.");

            // The root is saved and play is enabled only when an executable is found after the
            // update; a finished download without one leaves play disabled.
            if (ClientLocator.FindExecutable(root, cfg) is not null)
            {
                ClientLocator.SaveRoot(root);
                playButton.Enabled = true;
                SetUpdate(result.UpdatedFiles == 0 && result.DeletedFiles == 0 ? "Your client is up to date." : $"Update complete • {result.UpdatedFiles} files updated.");
            }
            else
            {
                playButton.Enabled = false;
                SetUpdate("Client download finished, but client.exe was not found.");
            }
        }
        catch (OperationCanceledException)
        {
            SetUpdate("Update cancelled.");
            playButton.Enabled = false;
        }
        catch (Exception ex)
        {
            SetUpdate("Update unavailable: " + ex.Message);
            playButton.Enabled = false;
        }
        finally
        {
            busy = false;
            updateCts?.Dispose();
            updateCts = null;
        }
    }

    private async Task RefreshSiteAsync()
    {
        // The request runs with no cancellation, so it can only end through the service itself
        // returning or throwing.
        var data = await new SiteApiService(cfg.ApiUrl).GetAsync(CancellationToken.None);
        // When no data comes back, the status shows ONLINE with an unknown player count and the
        // news shows a fallback message, while the boosted panels keep what they already show.
        if (data is null)
        {
            statusLabel.Text = "● ONLINE";
            statusLabel.ForeColor = Color.LimeGreen;
            playersLabel.Text = "Players Online: --";
            RenderNewsAndEvent(new List<SiteNews>{new(){Date = "", Title = "VelviVia", Summary = "Unable to load latest news."}}, new SiteEvent{Enabled = false});
            return;
        }

        statusLabel.Text = data.Online ? "● ONLINE" : "● OFFLINE";
        statusLabel.ForeColor = data.Online ? Color.LimeGreen : Color.IndianRed;
        playersLabel.Text = $"Players Online: {data.Players}";
        RenderNewsAndEvent(data.News, data.Event);
        RenderBoosted(data.Boosted);
    }

    /// <summary>
    /// Rebuilds the whole news panel each time: old child controls are disposed to release their
    /// handles and fonts, then cleared before the new ones are added.
    /// </summary>
    private void RenderNewsAndEvent(List<SiteNews> items, SiteEvent eventData)
    {
        foreach (Control control in newsPanel.Controls) control.Dispose();
        newsPanel.Controls.Clear();

        newsPanel.Controls.Add(MakeLabel("NEWS", 30, 12, 515, 38, 25, Gold, FontStyle.Bold));

        var y = 55;
        // At most three news items are shown, each 58 pixels tall from y 55 (rows at 55, 113 and
        // 171). The third summary ends at y 219, above the separator at 245, so a fourth row would
        // overlap the event section.
        foreach (var item in items.Take(3))
        {
            newsPanel.Controls.Add(MakeLabel(FormatNewsDate(item.Date), 28, y, 115, 24, 10, GoldSoft, FontStyle.Bold));
            newsPanel.Controls.Add(MakeLabel(item.Title, 145, y - 3, 390, 27, 14, Color.White, FontStyle.Bold));
            newsPanel.Controls.Add(MakeLabel(item.Summary, 145, y + 23, 390, 25, 10, Color.FromArgb(205, 190, 220)));
            y += 58;
        }

        // This 1-pixel panel repeats the line DrawNewsBorder draws at y 245, since child controls
        // cover the panel's own painting.
        newsPanel.Controls.Add(new Panel { Location = new Point(25, 245), Size = new Size(525, 1), BackColor = Color.FromArgb(120, Gold) });
        newsPanel.Controls.Add(MakeLabel("EVENT", 30, 252, 355, 25, 15, Gold, FontStyle.Bold));
        RenderEventContent(eventData);
    }

    private void RenderEventContent(SiteEvent eventData)
    {
        // A null or disabled event shows one NO ACTIVE EVENT label and no status, title or dates.
        if (eventData is null || !eventData.Enabled)
        {
            newsPanel.Controls.Add(MakeLabel("NO ACTIVE EVENT", 45, 280, 485, 42, 14, Color.FromArgb(180, 170, 190), FontStyle.Bold));
            return;
        }

        var now = DateTimeOffset.Now;
        var start = ParseEventDate(eventData.Start);
        var end = ParseEventDate(eventData.End);
        string statusText;
        Color statusColor;

        // Start is checked before end. A missing or unreadable date skips its check, so an enabled
        // event with neither date counts as ACTIVE.
        if (start.HasValue && now < start.Value)
        {
            statusText = "UPCOMING";
            statusColor = GoldSoft;
        }
        else if (end.HasValue && now > end.Value)
        {
            statusText = "EXPIRED";
            statusColor = Color.IndianRed;
        }
        else
        {
            statusText = "ACTIVE";
            statusColor = Color.LimeGreen;
        }

        newsPanel.Controls.Add(MakeLabel(statusText, 390, 251, 145, 25, 10, statusColor, FontStyle.Bold));
        newsPanel.Controls.Add(MakeLabel(eventData.Title, 35, 277, 505, 27, 15, Color.White, FontStyle.Bold));
        newsPanel.Controls.Add(MakeLabel(FormatEventDateRange(eventData.Start, eventData.End), 35, 304, 505, 21, 10, GoldSoft, FontStyle.Bold));
        newsPanel.Controls.Add(MakeLabel(eventData.Description, 35, 325, 505, 21, 10, Color.FromArgb(215, 205, 220)));
    }

    private static DateTimeOffset? ParseEventDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Blank or unparseable text becomes null rather than throwing, so callers treat a bad date
        // the same as a missing one.
        return DateTimeOffset.TryParse(value, out var parsed) ? parsed : null;
    }

    private static string FormatNewsDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "";

        // A purely numeric value is read as Unix seconds before any date parsing is tried. Values
        // outside DateTimeOffset's range make FromUnixTimeSeconds throw, and the raw text is shown
        // instead.
        if (long.TryParse(value, out var unixSeconds))
        {
            try
            {
                return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).ToLocalTime().ToString("dd.MM.yyyy");
            }
            catch
            {
                return value;
            }
        }

        if (DateTimeOffset.TryParse(value, out var parsedDate))
        {
            return parsedDate.ToLocalTime().ToString("dd.MM.yyyy");
        }

        // Text that is neither a number nor a date is shown as received, so unexpected formats
        // still appear.
        return value;
    }

    private static string FormatEventDateRange(string start, string end)
    {
        var startDate = ParseEventDate(start);
        var endDate = ParseEventDate(end);

        // Both dates give a local-time range, a start alone gives just the start, and an end alone
        // or no dates give an empty line.
        if (startDate.HasValue && endDate.HasValue)
        {
            var localStart = startDate.Value.ToLocalTime();
            var localEnd = endDate.Value.ToLocalTime();
            return $"{localStart:dd.MM.yyyy HH:mm} - {localEnd:dd.MM.yyyy HH:mm}";
        }

        if (startDate.HasValue)
        {
            return startDate.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
        }

        return "";
    }

    private Panel CreateBoostedPanel(string title, Point location)
    {
        var panel = new Panel
        {
            Location = location,
            Size = new Size(205, 145),
            BackColor = Color.FromArgb(145, 2, 1, 12)
        };
        panel.Paint += (_, e) => DrawPanelBorder(e.Graphics, panel.Width, panel.Height);
        // The title is kept in Tag, but RenderBoostedEntry receives its title as a separate
        // argument and writes it as a label.
        panel.Tag = title;
        return panel;
    }

    private void RenderBoosted(SiteBoosted boosted)
    {
        RenderBoostedEntry(boostedBossPanel, "BOOSTED BOSS", boosted.Boss);
        RenderBoostedEntry(boostedCreaturePanel, "BOOSTED CREATURE", boosted.Creature);
    }

    private void RenderBoostedEntry(Panel panel, string title, SiteBoostedEntry entry)
    {
        foreach (Control control in panel.Controls) control.Dispose();
        panel.Controls.Clear();

        panel.Controls.Add(MakeLabel(title, 8, 7, 189, 22, 11, Gold, FontStyle.Bold));
        // A null entry, a disabled one or one with a blank name shows NOT AVAILABLE under the
        // title and no image.
        if (entry is null || !entry.Enabled || string.IsNullOrWhiteSpace(entry.Name))
        {
            panel.Controls.Add(MakeLabel("NOT AVAILABLE", 8, 56, 189, 30, 10, Color.FromArgb(175, 165, 185), FontStyle.Bold));
            return;
        }

        // The name sits at y 112, below the 78-pixel image slot that starts at y 30.
        panel.Controls.Add(MakeLabel(entry.Name, 8, 112, 189, 25, 10, GoldSoft, FontStyle.Bold));

        if (!string.IsNullOrWhiteSpace(entry.Image))
        {
            var image = new PictureBox
            {
                Location = new Point(8, 30),
                Size = new Size(189, 78),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent
            };
            panel.Controls.Add(image);
            // The download is started and not awaited, so rendering never waits on the network;
            // its result is discarded, and LoadBoostedImageAsync catches its own errors.
            _ = LoadBoostedImageAsync(image, entry.Image);
        }
    }

    /// <summary>
    /// Each call uses its own client with an 8-second timeout. Any failure, including a bad URL or
    /// bad image data, is swallowed and leaves the picture box empty.
    /// </summary>
    private static async Task LoadBoostedImageAsync(PictureBox box, string url)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            using var stream = await client.GetStreamAsync(url);
            // Image.FromStream needs its stream to stay open for the image's lifetime, so the data
            // is buffered and then copied into a standalone Bitmap that can outlive both streams.
            using var temp = new MemoryStream();
            await stream.CopyToAsync(temp);
            temp.Position = 0;
            using var image = Image.FromStream(temp);
            var copy = new Bitmap(image);
            // A re-render disposes the old picture box while the download may still be running.
            // Disposal is checked here and again on the UI thread, and the copy is disposed
            // whenever it cannot be assigned.
            if (box.IsDisposed)
            {
                copy.Dispose();
                return;
            }

            box.Invoke(() =>
            {
                if (!box.IsDisposed)
                {
                    box.Image = copy;
                }
                else
                {
                    copy.Dispose();
                }
            });
        }
        catch
        {
            // Keep boosted panel usable even when API image is unavailable.
        }
    }

    private void LaunchClient()
    {
        // Does nothing during an update or before a client folder is known, and checks for the
        // executable again in case it was removed after the update.
        if (busy || string.IsNullOrEmpty(clientRoot)) return;
        var exe = ClientLocator.FindExecutable(clientRoot, cfg);
        if (exe is null)
        {
            SetUpdate("Client is not installed yet.");
            return;
        }

        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = exe,
                WorkingDirectory = Path.GetDirectoryName(exe)!,
                UseShellExecute = true
            };
            var proc = System.Diagnostics.Process.Start(psi);
            // The launcher closes only when Process.Start returns a process; a start failure shows
            // the exception message in an error box and leaves the launcher open.
            if (proc is not null) Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Nie można uruchomić klienta", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void SetUpdate(string text)
    {
        // Calls from other threads are posted back to the UI thread without blocking the caller.
        if (InvokeRequired)
        {
            BeginInvoke(() => SetUpdate(text));
            return;
        }
        // Messages longer than 95 characters are cut to 95 with an ellipsis added, so the label
        // shows at most 98 characters.
        updateLabel.Text = text.Length > 95 ? text[..95] + "..." : text;
    }

    private Image LoadAsset(string name)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Assets", name);
        return Image.FromFile(path);
    }

    private Label MakeLabel(string text, int x, int y, int w, int h, int size, Color color, FontStyle style = FontStyle.Regular)
    {
        // Each call creates a new Font, so labels built here and later disposed by the render
        // methods do not share font objects.
        return new Label
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(w, h),
            ForeColor = color,
            BackColor = Color.Transparent,
            Font = new Font("Segoe UI", size, style),
            TextAlign = ContentAlignment.MiddleLeft
        };
    }

    private Button MakeTopButton(string text, int x, int y, int w, int h)
    {
        var b = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(w, h),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 0, 0, 0),
            ForeColor = Gold,
            Font = new Font("Segoe UI", 15, FontStyle.Bold),
            Cursor = Cursors.Hand,
            TabStop = false
        };
        b.FlatAppearance.BorderColor = Gold;
        b.FlatAppearance.BorderSize = 1;
        return b;
    }

    private PictureBox MakeImageButton(Image image, Point location, Size size, string url)
    {
        var box = new PictureBox
        {
            Image = image,
            SizeMode = PictureBoxSizeMode.Zoom,
            Location = location,
            Size = size,
            BackColor = Color.Transparent,
            Cursor = Cursors.Hand
        };
        // Hovering grows the box by 4 pixels on every side, for example a 150×150 box at (865,
        // 118) becomes 158×158 at (861, 114). Leaving restores the captured original location and
        // size.
        box.MouseEnter += (_, _) =>
        {
            box.Location = new Point(location.X - 4, location.Y - 4);
            box.Size = new Size(size.Width + 8, size.Height + 8);
        };
        box.MouseLeave += (_, _) =>
        {
            box.Location = location;
            box.Size = size;
        };
        // Each box opens the URL it was given when built, taken from the config in BuildInterface.
        box.Click += (_, _) => LauncherHelpers.OpenUrl(url);
        return box;
    }

    private void DrawPanelBorder(Graphics g, int w, int h)
    {
        using var outer = new Pen(Color.FromArgb(205, Gold), 1);
        using var inner = new Pen(Color.FromArgb(100, 180, 100, 255), 1);
        // The size minus 1 keeps the 1-pixel outline inside the panel, since DrawRectangle draws
        // one pixel past the given width and height.
        g.DrawRectangle(outer, 0, 0, w - 1, h - 1);
        g.DrawRectangle(inner, 6, 6, w - 13, h - 13);
    }

    private void DrawNewsBorder(Graphics g, int w, int h)
    {
        using var outer = new Pen(Color.FromArgb(230, Gold), 1);
        using var inner = new Pen(Color.FromArgb(100, 190, 90, 255), 1);
        using var line = new Pen(Color.FromArgb(100, Gold), 1);
        g.DrawRectangle(outer, 0, 0, w - 1, h - 1);
        g.DrawRectangle(inner, 8, 8, w - 17, h - 17);
        // Draws the separator between the news and event sections at the same y 245 used by the
        // separator panel in RenderNewsAndEvent.
        g.DrawLine(line, 25, 245, w - 25, 245);
    }

    private void BeginDrag(object? sender, MouseEventArgs e)
    {
        // Only the left button drags. Capture is released first so the caption-hit message starts
        // a normal window move.
        if (e.Button != MouseButtons.Left) return;
        ReleaseCapture();
        SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, IntPtr.Zero);
    }
}
