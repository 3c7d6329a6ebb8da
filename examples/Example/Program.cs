// Drives a fiscal printer through the control.
// Usage: Example.exe PORT COMMAND DISPLAYTEXT
using System;
using RALDADOR;

internal static class Program
{
    private static int Main(string[] args)
    {
        using (var printer = new Rs232MicrelecProtocol())
        {
            // Lists the port names so the user can choose one for the first argument.
            Console.WriteLine("Ports: " + string.Join(" ", printer.EnumSerialPorts()));
            if (!printer.OpenPort(args[0], 9600))
            {
                Console.WriteLine("Cannot open " + args[0]);
                return 1;
            }
            // Rs232Packet returns the reply text without its frame and checksum, or "255" when the
            // printer never acknowledges.
            Console.WriteLine("Reply: " + printer.Rs232Packet(args[1]));
            printer.Micrelec_LCD_Print(Rs232MicrelecProtocol.LCDLines.First, args[2]);
            // PrinterStatus returns null when nothing answers, hence the check below.
            byte[] status = printer.PrinterStatus();
            Console.WriteLine("Status: " + (status == null ? "no answer" : System.Text.Encoding.ASCII.GetString(status)));
            // The using block still disposes the control if an earlier step throws.
            printer.ClosePort();
        }
        return 0;
    }
}
