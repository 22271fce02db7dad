using System.Windows;

namespace DynamicBacklighting
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var processCancel = new AppState();
            // Run waits here until the backlight loop ends, keeping startup busy.
            processCancel.Run();
        }
    }
}
