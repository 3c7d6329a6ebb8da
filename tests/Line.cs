using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALDADOR;
using Xunit;

// A serial line for the tests: socat makes a pseudo-terminal pair and links one end as
// /dev/ttyUSB8, a name that Mono's SerialPort lists; the test plays the device on the other end.
// Mono opens the pty only with stubs/SerialLine/ptyioctl.so preloaded (see README).
sealed class Line : IDisposable
{
    public const string Port = "/dev/ttyUSB8";
    public const byte ETX = 3, ENQ = 5, NAK = 0x15;
    const string PeerPath = "/tmp/raldador-peer8";

    public readonly Rs232MicrelecProtocol Control = new Rs232MicrelecProtocol();
    readonly Process socat;
    readonly FileStream peerIn, peerOut;
    readonly BlockingCollection<int> received = new BlockingCollection<int>();

    public Line(System.IO.Ports.Handshake handshake = System.IO.Ports.Handshake.None)
    {
        socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + PeerPath);
        while (!File.Exists(Port) || !File.Exists(PeerPath))
        {
            Thread.Sleep(10);
        }
        // One stream each way: a write to a stream would drop what it has read ahead.
        peerIn = new FileStream(PeerPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        peerOut = new FileStream(PeerPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        new Thread(() =>
        {
            try
            {
                int b;
                while ((b = peerIn.ReadByte()) >= 0)
                {
                    received.Add(b);
                }
            }
            catch (IOException)
            {
            }
        }) { IsBackground = true }.Start();
        Assert.True(Control.OpenPort(Port, 9600, handshake));
    }

    // Plays the device on a thread of its own, so that it answers at once (the pool can be slow
    // to start one).
    public Task<T> Device<T>(Func<T> script)
    {
        return Task.Factory.StartNew(script, TaskCreationOptions.LongRunning);
    }

    // The next byte the control sent, or -1 when none comes within the time.
    public int Next(int timeout = 1000)
    {
        int b;
        return received.TryTake(out b, timeout) ? b : -1;
    }

    public string Take(int count)
    {
        var bytes = new byte[count];
        for (int i = 0; i < count; i++)
        {
            bytes[i] = (byte)Next();
        }
        return Encoding.GetEncoding(28591).GetString(bytes);
    }

    // Reads up to and with ETX.
    public string Frame()
    {
        var text = new StringBuilder();
        int b;
        do
        {
            b = Next();
            Assert.NotEqual(-1, b);
            text.Append((char)b);
        } while (b != ETX);
        return text.ToString();
    }

    public void Send(string text)
    {
        byte[] bytes = Encoding.GetEncoding(28591).GetBytes(text);
        peerOut.Write(bytes, 0, bytes.Length);
        peerOut.Flush();
    }

    // STX, data, the two checksum digits (each step mod 256, the sum mod 100), ETX.
    public static string Framed(string data)
    {
        int sum = 0;
        foreach (char c in data)
        {
            sum = (sum + c) % 256;
        }
        return "\u0002" + data + (sum % 100).ToString("00") + "\u0003";
    }

    // Plays the device for one exchange: skips to ENQ and answers ACK, takes the request frame
    // with ACK, then sends the reply frames in turn while the control answers NAK. Returns the
    // control's answers to them.
    public string Exchange(params string[] replies)
    {
        int b;
        while ((b = Next()) != ENQ)
        {
            Assert.NotEqual(-1, b);
        }
        Send("\u0006");
        Frame();
        Send("\u0006");
        var answers = new StringBuilder();
        foreach (string reply in replies)
        {
            Send(reply);
            answers.Append((char)Next(3000));
            if (answers[answers.Length - 1] != NAK)
            {
                break;
            }
        }
        return answers.ToString();
    }

    public void Dispose()
    {
        Control.Dispose();
        Process.Start("kill", socat.Id.ToString()).WaitForExit();
        socat.WaitForExit();
        peerIn.Dispose();
        peerOut.Dispose();
    }
}
