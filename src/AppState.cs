using System.Threading;
using System.Windows;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace DynamicBacklighting
{
    class AppState
    {
        private static DynamicBacklight _backLight;
        private static MainWindow mainWindow;

        private static bool IsLightOn { get; set; }

        public AppState()
        {
            _backLight = new DynamicBacklight();
            mainWindow = new MainWindow();
            IsLightOn = true;
        }
        
        internal void Run()
        {
            // A background thread keeps the window responsive and ends with it; an exception
            // from the loop, such as no COM1, still ends the program.
            mainWindow.Show();
            new Thread(RunBacklight) { IsBackground = true }.Start();
        }

        private static void RunBacklight()
        {
            IsLightOn = true;
            _backLight.OpenPort();
            while (IsLightOn)
            {
                _backLight.Run();
                // A 100 ms pause gives about ten updates per second, plus capture time.
                Thread.Sleep(100);
            }
            // Reached only after IsLightOn becomes false.
            _backLight.ClosePort();
        }
    }
}
