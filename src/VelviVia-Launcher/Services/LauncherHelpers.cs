/*
 * Opens a URL with the shell's default handler and silently ignores any failure.
 */
namespace MinoFen;

public static class LauncherHelpers
{
    public static void OpenUrl(string url)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch
        {
            // Ignore if browser launch fails.
        }
    }
}
