/*
 * Runs the control against a peer on a linked serial line. A new Line gives a Control whose port
 * is already open. A Device task plays the printer side while the control call runs on the test
 * thread, and its Result holds what the peer received, so asserts on it check the bytes the
 * control sent. Each Device is started before the control call so it is ready to answer. The tests
 * cover the framed request and reply with its ENQ, ACK and NAK retries, checksum framing, the LCD
 * and status commands, writes gated by CTS, and reads that time out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using RALDADOR;
using Xunit;

// All on one line name, so these run one after another.
public class LineTests
{
    [Fact]
    public void Rs232Packet_returns_the_reply_of_a_good_exchange()
    {
        using (var line = new Line())
        {
            // The peer answers with a framed reply and returns what the control sent back to it,
            // which the assert below expects to be one ACK.
            var device = line.Device(() => line.Exchange(Line.Framed("00/00/00/Z1/")));
            // The reply comes back without its frame bytes, its final slash and its checksum
            // digits.
            Assert.Equal("00/00/00/Z1", line.Control.Rs232Packet("Z1"));
            Assert.Equal("\u0006", device.Result);
        }
    }

    [Fact]
    public void Command_Request_error_paths()
    {
        using (var line = new Line())
        {
            // No ACK to any of the three ENQs.
            Assert.Equal("255", line.Control.Rs232Packet("Z1"));
            // Drains everything the control sent until Next finds nothing for 200 ms and returns
            // -1, counting only ENQ bytes.
            int enq = 0, b;
            while ((b = line.Next(200)) != -1)
            {
                enq += b == Line.ENQ ? 1 : 0;
            }
            Assert.Equal(3, enq);

            // A reply with bad checksum digits is NAKed, and the frame sent again is taken.
            var device = line.Device(() => line.Exchange("\u000200/00/00/A/99\u0003", Line.Framed("00/00/00/A/")));
            string reply = "";
            // Command_Request returns the error code as an int and fills reply through the ref
            // argument.
            Assert.Equal(0, line.Control.Command_Request("A", ref reply));
            Assert.Equal("00/00/00/A", reply);
            // A NAK for the frame with the wrong digits, then an ACK for the good copy.
            Assert.Equal("\u0015\u0006", device.Result);

            // Error code 14 repeats the whole exchange, ENQ included; the next code is returned.
            device = line.Device(() => line.Exchange(Line.Framed("0E/00/00/")) + line.Exchange(Line.Framed("01/02/03/")));
            reply = "";
            // The return value comes from the first field of the final reply, so "01" gives 1.
            Assert.Equal(1, line.Control.Command_Request("A", ref reply));
            // A reply that holds only the status block.
            Assert.Equal("01/02/03", reply);
            // The ACK to the first reply can be lost to the discard before the second ENQ.
            Assert.EndsWith("\u0006", device.Result);
        }
    }

    [Fact]
    public void sendrequest_frames_the_data_with_its_checksum_and_tries_three_times()
    {
        using (var line = new Line())
        {
            // 'A' + 'B' = 131, mod 100 = 31.
            System.Func<string> acknowledge = () => { string frame = line.Frame(); line.Send("\u0006"); return frame; };
            var device = line.Device(acknowledge);
            // The byte array and string overloads must send the same frame: STX, data, two
            // checksum digits, ETX.
            Assert.Equal(1, line.Control.sendrequest(new byte[] { 65, 66 }));
            Assert.Equal("\u0002AB31\u0003", device.Result);
            device = line.Device(acknowledge);
            Assert.Equal(1, line.Control.sendrequest("AB"));
            Assert.Equal("\u0002AB31\u0003", device.Result);

            device = line.Device(() =>
            {
                string frames = "";
                // Three NAKs use up every try; the control resends the identical frame each time
                // and then returns 0.
                for (int i = 0; i < 3; i++)
                {
                    frames += line.Frame();
                    line.Send("\u0015");
                }
                return frames;
            });
            Assert.Equal(0, line.Control.sendrequest("AB"));
            Assert.Equal("\u0002AB31\u0003\u0002AB31\u0003\u0002AB31\u0003", device.Result);
        }
    }

    [Fact]
    public void Micrelec_LCD_Print_sends_the_line_and_the_text_in_737_padded_to_16()
    {
        using (var line = new Line())
        {
            line.Control.Micrelec_LCD_Print(Rs232MicrelecProtocol.LCDLines.Second, "ΑΒΓ");
            // 19 bytes: STX, line code 1 for Second, three code page 737 bytes, 13 spaces filling
            // the text to 16, then ETX.
            Assert.Equal("\u0002\u0001\u0080\u0081\u0082             \u0003", line.Take(19));
        }
    }

    [Fact]
    public void PrinterStatus_sends_16_4_1_and_returns_the_status_bits()
    {
        using (var line = new Line())
        {
            // The peer answers with one byte whose value is the binary string, so "00000101" is 5.
            // PrinterStatus gives it back as eight ASCII digits, most significant bit first.
            foreach (string bits in new[] { "00000101", "00000000" })
            {
                var device = line.Device(() =>
                {
                    string request = line.Take(3);
                    line.Send(((char)System.Convert.ToByte(bits, 2)).ToString());
                    return request;
                });
                Assert.Equal(bits, System.Text.Encoding.ASCII.GetString(line.Control.PrinterStatus()));
                Assert.Equal("\u0010\u0004\u0001", device.Result);
            }
            // With no peer answering, PrinterStatus returns null.
            Assert.Null(line.Control.PrinterStatus());
        }
    }

    [Fact]
    public void Writes_arrive_as_sent_with_CTS_flow_control()
    {
        using (var line = new Line(Handshake.RequestToSend))
        {
            Assert.True(line.Control.CTS());
            Assert.True(line.Control.SendData("ab"));
            Assert.True(line.Control.SendData(new byte[] { 1, 2 }));
            line.Control.SputC(new byte[] { 3 });
            line.Control.SputC("c");
            line.Control.SputC(255);
            Assert.Equal("ab\u0001\u0002\u0003c\u00ff", line.Take(7));

            // CTS low for a moment: the write waits for it. CTS low for good: the writes give up
            // after about 2 s and send nothing; without handshake SputC does not wait on CTS.
            try
            {
                Environment.SetEnvironmentVariable("SERIAL_LINE_CTS", "0");
                Task<bool> sent = line.Device(() => line.Control.SendData("de"));
                // Keeps CTS low long enough that SendData is already waiting when it rises.
                Thread.Sleep(200);
                Environment.SetEnvironmentVariable("SERIAL_LINE_CTS", "1");
                // The waiting write completes, returns true and delivers its bytes intact.
                Assert.True(sent.Wait(5000) && sent.Result);
                Assert.Equal("de", line.Take(2));
                Environment.SetEnvironmentVariable("SERIAL_LINE_CTS", "0");
                Assert.False(line.Control.CTS());
                Task<bool>[] writes = { line.Device(() => line.Control.SendData("fg")), line.Device(() => line.Control.SendData(new byte[] { 4 })) };
                Task putC = line.Device(() => { line.Control.SputC("h"); return true; });
                // 6000 ms leaves room for the roughly 2 s give-up of the writes running side by
                // side.
                Assert.True(Task.WaitAll(new Task[] { writes[0], writes[1], putC }, 6000));
                Assert.False(writes[0].Result || writes[1].Result);
                Assert.Equal(-1, line.Next(200));
                line.Control.ClosePort();
                Assert.True(line.Control.OpenPort(Line.Port, 9600));
                // CTS is still held low after reopening through OpenPort, yet SputC delivers "i".
                Assert.True(line.Device(() => { line.Control.SputC("i"); return true; }).Wait(5000));
                Assert.Equal("i", line.Take(1));
            }
            finally
            {
                // Restores CTS high even when an assert fails, so later tests on the same line are
                // not left with it low.
                Environment.SetEnvironmentVariable("SERIAL_LINE_CTS", "1");
            }
        }
    }

    [Fact]
    public void Reads_return_what_the_peer_sent_and_false_or_0_when_nothing_comes()
    {
        using (var line = new Line())
        {
            line.Send("AB");
            // waitc sees the two bytes, HowManyBytesWaiting counts 2, and ReadNumberOfBytes
            // returns them as text.
            Assert.True(line.Control.waitc(1000));
            Assert.Equal(2, line.Control.HowManyBytesWaiting(1000));
            Assert.Equal("AB", line.Control.ReadNumberOfBytes());
            line.Send("\u0006X");
            Assert.True(line.Control.waitfor('\u0006'));
            // waitfor reads past the leftover X while looking for Y, since sbuff next gets the 'A'
            // rather than the 'X'.
            Assert.False(line.Control.waitfor('Y'));
            line.Send("\u0041");
            Assert.Equal(0x41, line.Control.sbuff());

            // With nothing sent, each read gives up after its timeout with false or 0.
            Assert.False(line.Control.waitc(100));
            Assert.Equal(0, line.Control.HowManyBytesWaiting(100));
            Assert.False(line.Control.waitfor('\u0006'));
            Assert.Equal(0, line.Control.sbuff());
        }
    }

    [Fact]
    public void The_linked_port_is_listed_opened_and_closed()
    {
        using (var line = new Line())
        {
            // Unlike the unlisted name in ClosedPortTests, the linked port appears in the
            // enumeration.
            Assert.Contains(Line.Port, line.Control.EnumSerialPorts());
            Assert.True((bool)line.Control.IsPortOpened());
            line.Control.ClosePort();
            Assert.False((bool)line.Control.IsPortOpened());
            // One control can be closed and opened again.
            Assert.True(line.Control.OpenPort(Line.Port, 9600));
            Assert.True((bool)line.Control.IsPortOpened());
        }
    }
}
