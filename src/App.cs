using System.Windows;

namespace DynamicBacklighting
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var appState = new AppState();
            // Run shows the window, starts the backlight loop in the background and returns.
            appState.Run();
        }
    }
}
