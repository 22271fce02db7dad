/*
 * Tests DynamicBacklight against a missing serial port and against a pseudo-terminal pair made by
 * socat. The second test paints the X root window a known colour, starts the backlight on one end
 * of the pair and reads one 4-byte frame from the other end. It then checks that Run is refused
 * once the port is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DynamicBacklighting.Tests
{
    public class DynamicBacklightTests
    {
        [Fact]
        public void OpenPortOnMissingPortThrowsIOException()
        {
            var backLight = new DynamicBacklight(com: "/nonexistent/ttyLED");

            Assert.Throws<IOException>(() => backLight.OpenPort());
        }

        [Fact]
        public async Task RunSendsScreenColourUntilClosePort()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // A serial cable whose ends are dir/pc, the program's side, and dir/led, the strip's.
            var cable = Process.Start("socat", $"pty,raw,echo=0,link={dir}/pc pty,raw,echo=0,link={dir}/led");
            try
            {
                // Polls every 100 ms, at most 50 times (about five seconds), until socat has made
                // both links, and then goes on whether or not they exist.
                for (var i = 0; i < 50 && !(File.Exists($"{dir}/pc") && File.Exists($"{dir}/led")); i++)
                {
                    Thread.Sleep(100);
                }
                // WaitForExit makes sure the colour is set before Run starts; c8, 64 and 32 are
                // 200, 100 and 50.
                Process.Start("xsetroot", "-solid #c86432").WaitForExit();
                var backLight = new DynamicBacklight(com: $"{dir}/pc");
                // Another instance's port must not take the place of this one's.
                new DynamicBacklight(com: "/nonexistent/ttyLED");
                using (var led = new FileStream($"{dir}/led", FileMode.Open, FileAccess.Read))
                {
                    backLight.OpenPort();
                    backLight.Run();

                    var frame = new byte[4];
                    var read = 0;
                    // The reads are looped because a read can return fewer bytes than were asked
                    // for.
                    var reading = Task.Run(async () =>
                    {
                        while (read < frame.Length)
                        {
                            read += await led.ReadAsync(frame, read, frame.Length - read);
                        }
                    });
                    // If the five-second delay finishes first, the message reports how many bytes
                    // had arrived.
                    Assert.True(reading == await Task.WhenAny(reading, Task.Delay(5000)), $"{read} of 4 bytes arrived");
                    Assert.Equal(new byte[] { 255, 200, 100, 50 }, frame);
                }
                backLight.ClosePort();
                Assert.Throws<InvalidOperationException>(() => backLight.Run());
            }
            finally
            {
                // Runs even when an assertion fails, so the socat process and the temporary links
                // are always removed.
                cable.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
