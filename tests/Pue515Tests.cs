using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Tests;

/// <summary>The bridge started with Pue515Tester/start.sh, its indicator's state in a file of its own.</summary>
public sealed class Bridge : IDisposable
{
    /// <summary>
    /// Temporary directory that holds scale.txt and serves as the bridge's working directory;
    /// Dispose deletes it recursively.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("pue515").FullName;
    readonly Process process;

    public Bridge()
    {
        // Writes an all-zero state before the process starts, so the file is in place at launch.
        Scale(0, 0, 0);
        var start = new ProcessStartInfo("bash", $"{Paths.Root}/Pue515Tester/start.sh") { WorkingDirectory = Dir, RedirectStandardOutput = true };
        start.Environment["PUE515_SCALE"] = Path.Combine(Dir, "scale.txt");
        process = Process.Start(start)!;
        // Reading the redirected output keeps the child from blocking on a full pipe.
        process.BeginOutputReadLine();
        // Up to 100 tries 100 ms apart, about 10 s. The constructor returns on the first
        // successful connect and, if none succeeds, simply ends without throwing.
        for (int i = 0; i < 100; i++)
        {
            try { new Client(new TcpClient("127.0.0.1", 60001)).Dispose(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    /// <summary>Sets the loads of platforms 1 and 2 (indices 0 and 1), the inputs' bitmask, and whether the indicator answers.</summary>
    public void Scale(double load0, double load1, int inputs, bool offline = false) =>
        File.WriteAllText(Path.Combine(Dir, "scale.txt"),
            FormattableString.Invariant($"load0={load0}\nload1={load1}\ninputs={inputs}\noffline={(offline ? 1 : 0)}\n"));

    /// <summary>
    /// The filter lets failures with i from 0 to 49 retry. The failure at i = 50 propagates, after
    /// about 5 s of waiting.
    /// </summary>
    public Client Connect()
    {
        // The bridge rebinds its listener after a disconnect; try until it accepts.
        for (int i = 0; ; i++)
        {
            try { return new Client(new TcpClient("127.0.0.1", 60001)); }
            catch (SocketException) when (i < 50) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, including what bash started, not only the shell.
        process.Kill(true);
        process.WaitForExit();
        Directory.Delete(Dir, true);
    }
}

public sealed class Client(TcpClient tcp) : IDisposable
{
    /// <summary>
    /// ReadString expects a 7-bit encoded length before the UTF-8 bytes, so every reply must be
    /// framed that way.
    /// </summary>
    readonly BinaryReader reader = new(tcp.GetStream(), Encoding.UTF8);

    public string Send(char command)
    {
        // The command is truncated to one byte, so only single-byte characters reach the bridge
        // intact.
        tcp.GetStream().WriteByte((byte)command);
        return Read();
    }

    public string Read(int timeoutMs = 5000)
    {
        // The timeout is set anew on each read. When it runs out, ReadString throws IOException,
        // which the input test expects.
        tcp.ReceiveTimeout = timeoutMs;
        return reader.ReadString();
    }

    public void Dispose()
    {
        tcp.Dispose();
        // The bridge notices the disconnect on its next poll and only then listens again; a client that comes
        // before that is reset when the old listener stops.
        Thread.Sleep(300);
    }
}

/// <summary>
/// One Bridge serves every test in the "bridge" collection and is disposed after the last of them.
/// </summary>
[CollectionDefinition("bridge")]
public class BridgeCollection : ICollectionFixture<Bridge> { }

[Collection("bridge")]
public class Pue515Tests(Bridge bridge)
{
    [Fact]
    public void WeighsSelectedPlatformAndPlatformTwo()
    {
        // Platform 1 is zeroed at 2.5 and platform two at 1.25. Raising platform 1 to 3.5 then
        // weighs 3.5 − 2.5 = 1.000, while platform two still reads 0.000. Offline, both replies
        // lose their number but keep OK.
        bridge.Scale(2.5, 1.25, 0);
        using var c = bridge.Connect();
        Assert.Equal("1OK", c.Send('1'));
        Assert.Equal("ZOK", c.Send('Z'));
        Assert.Equal("EOK", c.Send('E'));
        bridge.Scale(3.5, 1.25, 0);
        Assert.Equal("S1.000OK", c.Send('S'));
        Assert.Equal("W0.000OK", c.Send('N'));
        // An indicator that does not answer gives no weight, and the bridge goes on.
        bridge.Scale(3.5, 1.25, 0, offline: true);
        Assert.Equal("SOK", c.Send('S'));
        Assert.Equal("WOK", c.Send('N'));
        bridge.Scale(3.5, 1.25, 0);
        Assert.Equal("S1.000OK", c.Send('S'));
    }

    [Fact]
    public void TaringMakesTheNetWeightZero()
    {
        // Taring at 4 and 2 gives zero on both. Then 5 − 4 = 1.000 and 2.5 − 2 = 0.500.
        bridge.Scale(4, 2, 0);
        using var c = bridge.Connect();
        Assert.Equal("1OK", c.Send('1'));
        Assert.Equal("TOK", c.Send('T'));
        Assert.Equal("S0.000OK", c.Send('S'));
        Assert.Equal("AOK", c.Send('A'));
        Assert.Equal("W0.000OK", c.Send('N'));
        bridge.Scale(5, 2.5, 0);
        Assert.Equal("S1.000OK", c.Send('S'));
        Assert.Equal("W0.500OK", c.Send('N'));
    }

    [Fact]
    public void ZeroingTakesTheLoadAsZero()
    {
        // Zeroing at 7 on platform 1 and at 6 on platform two makes both read zero at those loads.
        bridge.Scale(7, 6, 0);
        using var c = bridge.Connect();
        Assert.Equal("1OK", c.Send('1'));
        Assert.Equal("ZOK", c.Send('Z'));
        Assert.Equal("S0.000OK", c.Send('S'));
        Assert.Equal("EOK", c.Send('E'));
        Assert.Equal("W0.000OK", c.Send('N'));
    }

    [Fact]
    public void PlatformSelectionOutlivesAReconnect()
    {
        // The last selection, '2', outlives the connection. The next client's 'S' weighs platform
        // two: 1.75 − 1 zeroed by 'E' = 0.750. The third client puts platform 1 back for later
        // tests.
        bridge.Scale(1, 1, 0);
        using (var c = bridge.Connect())
        {
            Assert.Equal("EOK", c.Send('E'));
            Assert.Equal("3OK", c.Send('3'));
            Assert.Equal("4OK", c.Send('4'));
            Assert.Equal("2OK", c.Send('2'));
        }
        bridge.Scale(1, 1.75, 0);
        using (var c = bridge.Connect())
            Assert.Equal("S0.750OK", c.Send('S'));
        using (var c = bridge.Connect())
            Assert.Equal("1OK", c.Send('1'));
    }

    [Fact]
    public void InputsWeighAndTareOncePerPress()
    {
        // Bit 1 of inputs makes the bridge push an 'S' reading unasked, 2.25 − 2 = 0.250, and bit
        // 2 pushes a tare reply. The 300 ms pauses give it time to see each press and release.
        // After release nothing more arrives, so a 500 ms read times out.
        bridge.Scale(2, 0, 0);
        using var c = bridge.Connect();
        Assert.Equal("1OK", c.Send('1'));
        Assert.Equal("ZOK", c.Send('Z'));
        bridge.Scale(2.25, 0, 1);
        Assert.Equal("S0.250OK", c.Read());
        Thread.Sleep(300);
        bridge.Scale(2.25, 0, 0);
        Thread.Sleep(300);
        bridge.Scale(2.25, 0, 2);
        Assert.Equal("TOK", c.Read());
        Thread.Sleep(300);
        bridge.Scale(2.25, 0, 0);
        Assert.Throws<IOException>(() => c.Read(500));
    }

    [Fact]
    public void APressAsTheClientBreaksOffLetsItGo()
    {
        // A raw TcpClient skips Client's 300 ms wait. Close(0) uses a zero linger, so the
        // connection is reset while input 1 is held. The bridge must still accept a new client and
        // answer it.
        bridge.Scale(1, 0, 0);
        var broken = new TcpClient("127.0.0.1", 60001);
        Thread.Sleep(300);
        bridge.Scale(1, 0, 1);
        broken.Client.Close(0); // a reset, not an orderly close
        Thread.Sleep(300);
        bridge.Scale(1, 0, 0);
        using var c = bridge.Connect();
        Assert.Equal("1OK", c.Send('1'));
    }
}
