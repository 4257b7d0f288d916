// Stand-in: .NET Framework 4.8's Windows Forms, which Mono runs here, has no HighDpiMode and no
// Application.SetHighDpiMode. Mono has no process DPI mode to set, so this sets nothing and
// answers false, as the real member does when the mode was not set.
namespace System.Windows.Forms;

public enum HighDpiMode
{
    SystemAware,
}

public static class ApplicationHighDpiExtensions
{
    extension(Application)
    {
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }
}
