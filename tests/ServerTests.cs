/*
 * Checks that the gap and edges servers started by the wrapper answer with an image the size of
 * the first image sent. The constructor moves the working folder to a servers folder beside the
 * test binaries, deletes any out.png left there, and puts the stubs folder first on PATH. Dispose
 * restores the working folder and PATH, since both are process-wide.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// StartGapServer and StartEdgesServer run stubs/cmd.exe, which starts the stand-in server; the working folder
// is a fixed one, where a server left from an earlier run writes too.
public class ServerTests : IDisposable
{
    readonly string _directory = Environment.CurrentDirectory;
    readonly string _path = Environment.GetEnvironmentVariable("PATH");
    readonly SmartControl sc = new SmartControl();

    public ServerTests()
    {
        string working = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers");
        Directory.CreateDirectory(working);
        File.Delete(Path.Combine(working, "out.png"));
        Environment.CurrentDirectory = working;
        // The path climbs four folders up from the binaries to reach stubs, so the cmd.exe there
        // is found before any other.
        Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")) + Path.PathSeparator + _path);
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _directory;
        Environment.SetEnvironmentVariable("PATH", _path);
    }

    static void WaitForPort(int port)
    {
        // Up to 100 tries, 100 ms apart, about 10 s in all. If the port never opens, the method
        // returns anyway and the request that follows fails instead.
        for (int tries = 0; tries < 100; tries++, Thread.Sleep(100))
            try
            {
                new TcpClient("localhost", port).Close();
                return;
            }
            catch (SocketException)
            {
            }
    }

    static Bitmap Image(int width, int height)
    {
        Bitmap image = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(image))
            g.Clear(Color.Gray);
        return image;
    }

    [Fact]
    public void GapServerAnswersWithTheAnalysedImage()
    {
        sc.StartGapServer();
        WaitForPort(12345);

        // The answer is sized like the 64 x 48 image, not the 32 x 32 one.
        Assert.Equal(new Size(64, 48), sc.SendImageToGapServer(Image(64, 48), Image(32, 32)).Size);
    }

    [Fact]
    public void EdgesServerAnswersWithTheAnalysedImage()
    {
        sc.StartEdgesServer();
        WaitForPort(12346);

        // The answer is sized like the 80 x 40 image, not the two smaller ones.
        Assert.Equal(new Size(80, 40), sc.SendImageToEdgesServer(Image(80, 40), Image(32, 32), Image(16, 16)).Size);
    }
}
