/*
 * Enables visual styles, turns off compatible text rendering and sets system-aware high-DPI mode
 * before any window is created.
 */
namespace Kh3_decoder_kai2;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        // Initialize application configuration
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
