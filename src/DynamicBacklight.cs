// ReSharper disable once CheckNamespace
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace DynamicBacklighting
{
    /// <summary>
    /// Holds one serial port and a sampling step; callers open the port, call Run once per frame
    /// and close the port, since Run writes to the port without opening it.
    /// </summary>
    public class DynamicBacklight
    {
        /// <summary>
        /// The port and SkipSize given to this instance's constructor.
        /// </summary>
        private SerialPort Port { get; set; }
        private int SkipSize { get; set; }

        public DynamicBacklight(
            int skipSize = 2, 
            string com = "COM1", int bps = 9600, Parity parity = Parity.None, byte dataBits = 8, StopBits stopBits = StopBits.One)
        {
            SkipSize = skipSize;
            Port = new SerialPort(com, bps, parity, dataBits, stopBits);
        }

        public void OpenPort()
        {
            // Port.Open throws when the port can't be opened, so the loop only repeats while Open
            // returns and IsOpen still reads false.
            while (!Port.IsOpen)
            {
                Port.Open();
            }
        }

        public void Run()
        {
            // Each frame gets a new full-screen bitmap, disposed as soon as its average has been
            // sent.
            using (var screen = CaptureScreen())
            {
                SentToPort(Rgb(screen));
            }
        }

        public void ClosePort()
        {
            while (Port.IsOpen)
            {
                Port.Close();
            }
        }
        
        //https://stackoverflow.com/questions/1438612/using-c-sharp-2-0-system-drawing-to-make-a-screenshot-without-form/1438648#1438648
        private static Bitmap CaptureScreen()
        {
            var printSize = new Bitmap(
                System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width,
                System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb
                );
            using (Graphics graphics = Graphics.FromImage(printSize))
            {
                graphics.CopyFromScreen(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X,
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y,
                    0, 
                    0, 
                    System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
            }
            return printSize;
        }

        private void SentToPort((float, float, float) rgbTuple)
        {
            // Offsets 0, 1 and 2 of a Format32bppArgb pixel hold blue, green and red, so reversing
            // the tuple sends a 255 byte followed by red, green and blue; the casts drop the
            // fraction, so 127.9 becomes 127.
            var rgbWrd = new byte[] { 255, (byte)rgbTuple.Item3, (byte)rgbTuple.Item2, (byte)rgbTuple.Item1 };

            Port.Write(rgbWrd, 0, rgbWrd.Length);
        }
        
        // https://stackoverflow.com/questions/28824326/c-sharp-rgb-color-average-of-bitmap?rq=1
        private (float, float, float) Rgb(Bitmap screen)
        {
            float red = 0, green = 0, blue = 0;
            var width = screen.Width;
            var height = screen.Height;

            var bits = screen.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, screen.PixelFormat);
            var pixelFormatSize = Image.GetPixelFormatSize(screen.PixelFormat);

            // This is the byte count of the whole locked buffer, row padding included, not the
            // length of one row.
            var stride = bits.Stride * bits.Height;
            var imageBytes = new byte[stride];
            Marshal.Copy(bits.Scan0, imageBytes, 0, stride);
            // Unlocked right after the copy; sampling reads only the managed array.
            screen.UnlockBits(bits);
            
            // With a 1920×1080 screen and SkipSize 2 this gives 540 rows of 960 samples; SkipSize
            // 0 throws on division, and one larger than a screen dimension leaves no samples.
            int skpSize = screen.Height / SkipSize, skpItem = screen.Width / SkipSize;

            // Takes every SkipSize-th item of every SkipSize-th row, 4 bytes for 32 bpp, summing
            // offsets 0 to 2 and skipping the fourth.
            for (var row = 0; row < skpSize; row++)
            {
                for (var item = 0; item < skpItem; item++)
                {
                    // With row 3, item 5, SkipSize 2 and a 7680-byte stride, the index is 3*2*7680
                    // + 5*2*4 = 46120.
                    var i = row * SkipSize * bits.Stride + item * SkipSize * (pixelFormatSize / 8);
                    red += imageBytes[i];
                    green += imageBytes[i+1];
                    blue += imageBytes[i+2];
                }
            }

            var totalPixels = skpSize * skpItem;
            red /= totalPixels;
            green /= totalPixels;
            blue /= totalPixels;

            return (red, green, blue);
        }
    }
}
