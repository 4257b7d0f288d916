namespace Kh3_decoder_kai2;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();
        // Blocks until Form1 closes; STAThread on Main is required for the file dialogs.
        Application.Run(new Form1());
    }
}
