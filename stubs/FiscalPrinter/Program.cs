// Stand-in for the fiscal printer, not the device: it answers on the serial line only as the
// control's code expects. socat runs it on the line's other end, so the line is its standard
// input and output; what the device would show goes to standard error.
// Usage: FiscalPrinter.exe [STATUS]   (STATUS, 0 to 255, is the byte that answers 16 4 1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FiscalPrinter
{
    internal static class Program
    {
        private const int STX = 2, ETX = 3, ENQ = 5, ACK = 6, NAK = 0x15, CAN = 0x18;

        private static Stream input;
        private static Stream output;

        private static void Main(string[] args)
        {
            byte status = args.Length > 0 ? byte.Parse(args[0]) : (byte)0;
            input = Console.OpenStandardInput();
            output = Console.OpenStandardOutput();
            int c;
            while ((c = input.ReadByte()) >= 0)
            {
                if (c == ENQ)
                {
                    Send(new byte[] { ACK });
                }
                else if (c == 16)
                {
                    int second = input.ReadByte(), third = input.ReadByte();
                    if (second == 4 && third == 1)
                    {
                        Send(new byte[] { status });
                    }
                    else
                    {
                        Console.Error.WriteLine("16 " + second + " " + third);
                    }
                }
                else if (c == STX)
                {
                    Frame();
                }
                else if (c != CAN)
                {
                    Console.Error.WriteLine(c);
                }
            }
        }

        // After STX: a display frame (the line byte 0 or 1, text in code page 737) or a request
        // (data, two checksum digits).
        private static void Frame()
        {
            var data = new List<byte>();
            int c;
            while ((c = input.ReadByte()) >= 0 && c != ETX)
            {
                data.Add((byte)c);
            }
            if (data.Count > 0 && data[0] <= 1)
            {
                Console.Error.WriteLine("display line " + data[0] + ": \"" + Encoding.GetEncoding(737).GetString(data.ToArray(), 1, data.Count - 1) + "\"");
                return;
            }
            if (data.Count < 2 || CheckSum(data, data.Count - 2) != Encoding.ASCII.GetString(data.ToArray(), data.Count - 2, 2))
            {
                Send(new byte[] { NAK });
                return;
            }
            Send(new byte[] { ACK });
            var reply = new List<byte>(Encoding.ASCII.GetBytes("00/00/00/"));
            reply.AddRange(data.GetRange(0, data.Count - 2));
            reply.Add((byte)'/');
            reply.AddRange(Encoding.ASCII.GetBytes(CheckSum(reply, reply.Count)));
            reply.Insert(0, STX);
            reply.Add(ETX);
            // The host answers NAK to a frame it wants again, ACK to end the exchange.
            do
            {
                Send(reply.ToArray());
            } while (input.ReadByte() == NAK);
        }

        // The sum of the bytes, each step mod 256, then mod 100, as two decimal digits.
        private static string CheckSum(List<byte> bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum = (sum + bytes[i]) % 256;
            }
            return (sum % 100).ToString("00");
        }

        private static void Send(byte[] bytes)
        {
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }
    }
}
