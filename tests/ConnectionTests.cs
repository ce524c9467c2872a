using System;
using System.Linq;
using Smart_Control.NET_wrapper;
using Xunit;

public class ConnectionTests : StandInTest
{
    [Fact]
    public void ConnectsByDefaultAndByNameAndNotWhereNothingListens()
    {
        Assert.True(sc.IsConnected());

        SmartControl named = new SmartControl("127.0.0.1");
        Assert.True(named.Connect());
        Assert.True(named.IsConnected());
        named.Disconnect();

        named.SetServerName("127.0.0.2");
        Assert.False(named.Connect());
        Assert.False(named.IsConnected());
    }

    [Fact]
    public void DisconnectAndResetKeepTheInstance()
    {
        sc.Ping();

        Assert.Equal("", sc.Disconnect().type);
        Assert.False(sc.IsConnected());
        Assert.True(sc.Connect());

        sc.Reset();
        Assert.True(sc.IsConnected());
        // The instance was kept across both endings, so its log still starts with the ping. The
        // second SC_DISCONNECT is the one Reset sends before reconnecting.
        Assert.StartsWith("SC_PING" + Environment.NewLine + "SC_DISCONNECT" + Environment.NewLine + "SC_DISCONNECT", Output());
    }

    [Fact]
    public void RemovingTheInstanceGivesAFreshOne()
    {
        sc.Ping();
        Assert.Equal("", sc.DisconnectAndRemoveInstance().type);
        Assert.False(sc.IsConnected());
        Assert.True(sc.Connect());
        // The instance that served the ping was replaced, so the fresh one's log has no SC_PING.
        Assert.DoesNotContain("SC_PING", Output());
    }

    [Fact]
    public void CloseAndKillEndTheInstance()
    {
        sc.Ping();
        sc.Close();
        sc.Ping(); // the connection is lost while waiting for the answer
        Assert.False(sc.IsConnected());
        Assert.True(sc.Connect());
        Assert.DoesNotContain("SC_PING", Output());

        sc.Ping();
        sc.Kill();
        Assert.True(sc.Connect());
        Assert.DoesNotContain("SC_PING", Output());
    }

    [Fact]
    public void PingAnswersWithoutError()
    {
        var ping = sc.Ping();

        Assert.Equal("", ping.Item1.type);
        Assert.True(ping.Item2 >= 0);
    }

    [Fact]
    public void OutputHasALinePerRequestServed()
    {
        sc.Ping();
        sc.GetNumberOfCameras();

        Assert.Equal("SC_PING" + Environment.NewLine + "SC_GET_NUMBER_CAMERAS" + Environment.NewLine, Output());
    }

    [Fact]
    public void AFailureIsLoggedAndItsErrorCanBeAskedFor()
    {
        Error failure = sc.ChangeCamera(9);
        Assert.Equal("ERROR", failure.type);
        Assert.Equal("No camera 9", failure.text);

        Assert.Contains(" ERROR No camera 9", sc.GetLog().Item2);
        // The error's code is not known here, so codes 1 to 20 are tried, and exactly one must
        // carry the text. Single also fails if two do.
        Error asked = Enumerable.Range(1, 20).Select(code => sc.GetError(code)).Single(e => e.text == "No camera 9");
        Assert.Equal(failure.datetime, asked.datetime);
        // A code with no error behind it gives an empty type, not an error.
        Assert.Equal("", sc.GetError(99).type);

        Assert.Equal("", sc.CleanLog().type);
        Assert.Equal("", sc.GetLog().Item2.Trim());
    }

    [Fact]
    public void CallsBeforeConnectFailAndForceUnlockFreesALeftLock()
    {
        SmartControl unconnected = new SmartControl();

        Assert.Equal("No connection with Smart Control", unconnected.Ping().Item1.text);
        Assert.Equal("No connection with Smart Control", unconnected.GetOutput().Item1.text);

        // The throwing call leaves _locked set. After ForceUnlock, the wrapper must still answer
        // IsConnected, with false since it never connected.
        Assert.ThrowsAny<ArgumentException>(() => unconnected.SetServerName(null));
        Assert.True(unconnected._locked);
        unconnected.ForceUnlock();
        Assert.False(unconnected.IsConnected());
    }
}
