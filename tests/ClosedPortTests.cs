/*
 * Checks the parts of the protocol control that work without a serial peer. These are the checksum
 * test, the conversion of Greek text to code page 737 bytes, and the refusal of a port name the
 * enumeration does not list. After that refusal, every send fails.
 */
using System.Text;
using RALDADOR;
using Xunit;

public class ClosedPortTests
{
    [Fact]
    public void VerifyCheckSUM_compares_the_last_two_digits_with_the_sum_mod_256_then_mod_100()
    {
        using (var control = new Rs232MicrelecProtocol())
        {
            // 65 + 66 = 131, mod 256 = 131, mod 100 = 31.
            Assert.Equal(1, control.VerifyCheckSUM(Encoding.ASCII.GetBytes("AB31"), 4));
            // Same two data bytes, but the digits are not 31, so VerifyCheckSUM reports the
            // mismatch with 0.
            Assert.Equal(0, control.VerifyCheckSUM(Encoding.ASCII.GetBytes("AB32"), 4));
        }
    }

    [Fact]
    public void ConvertToOEM_gives_code_page_737_bytes()
    {
        using (var control = new Rs232MicrelecProtocol())
        {
            string text = "ΑΒΓ αβ";
            // The space stays 0x20, uppercase Alpha to Gamma become 0x80 to 0x82, and lowercase
            // alpha and beta become 0x98 and 0x99.
            Assert.Equal(new byte[] { 0x80, 0x81, 0x82, 0x20, 0x98, 0x99 }, control.ConvertToOEM(ref text));
        }
    }

    [Fact]
    public void OpenPort_refuses_a_name_that_is_not_listed_and_a_closed_port_sends_nothing()
    {
        using (var control = new Rs232MicrelecProtocol())
        {
            // Asserting the name is absent first makes the failed open below a test of an unlisted
            // name.
            Assert.DoesNotContain("/dev/ttyNONE", control.EnumSerialPorts());
            Assert.False(control.OpenPort("/dev/ttyNONE", 9600));
            Assert.False((bool)control.IsPortOpened());
            Assert.False(control.SendData("A"));
            Assert.False(control.SendData(new byte[] { 65 }));
            // With no open port, Rs232Packet returns the text "0" instead of a reply.
            Assert.Equal("0", control.Rs232Packet("A"));
        }
    }
}
