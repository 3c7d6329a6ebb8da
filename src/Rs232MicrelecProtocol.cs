/*
 * Drives a serial-attached device through the SerialPort m_Port that the designer part creates.
 * OpenPort sets up 8N1 with code page 1253 and must succeed first, because the send and read
 * methods return 0, false, null or nothing when the port is closed. Command_Request carries the
 * framed exchange. It sends a CAN/ENQ wake-up that the device answers with ACK. Then sendrequest
 * frames the command as STX, payload, two-digit checksum and ETX and waits for ACK. Last, the
 * reply frame is read, checked, and answered with ACK or NAK. The wait helpers busy-poll
 * BytesToRead on the calling thread, and each call overwrites the status bytes and the buff field.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;

namespace RALDADOR
{
    public partial class Rs232MicrelecProtocol : UserControl
    {

        /// <summary>
        /// Set from the first, second and third hex fields of the last reply frame that passed its
        /// checksum in Command_Request. They keep their old values when a request fails.
        /// </summary>
        private byte ErrorCode;
        private byte DevStat;
        private byte AppStat;

        public string[] ErrorDescription;


        /// <summary>
        /// Protocol control characters set in the constructor. When written as strings they pass
        /// through the port's code page 1253 encoding, which keeps each as one byte.
        /// </summary>
        private string STX;
        private string ETX;
        private string ENQ;
        private string ACK;
        private string NAK;
        private string CAN;
        /// <summary>
        /// Last BytesToRead value seen by HowManyBytesWaiting or waitc.
        /// </summary>
        private int buff = 0;
        /// <summary>
        /// CTS wait counters for the string and byte overloads of SendData. Each is reset to 0
        /// after the wait for a character, so no count carries over to the next character.
        /// </summary>
        private int MessFL;
        private int MessFL1;
        private string PrnMessage;


        public enum PrinterStation
        {
            RECEIPT = 1,
            JOURNAL = 2
        }

        public enum PrinterFontType
        {
            NORMAL = 1,
            DOUBLE_WIDTH,
            DOUBLE_HEIGHT,
            DOUBLE_WIDTH_HEIGHT
        }

        public enum DrawerTypes
        {
            CashIN = 1,
            CashOut
        }

        public enum AdjustmentTypes
        {
            DIDSCOUNT = 1,
            MARKUP,
            COUPON,
            TICKET
        }

        public enum SaleTypes
        {
            SALE = 1,
            VOID,
            REFUND
        }

        public enum PAD
        {
            Left,
            Right
        }

        /// <summary>
        /// The numeric value (0 or 1) is sent as the line byte after STX in Micrelec_LCD_Print.
        /// </summary>
        public enum LCDLines
        {
            First,
            Second
        }

        //======================== RS232=================================================

        public Rs232MicrelecProtocol()
        {

            // The LanguageChanged handler added below is removed again in the Disposed handler, so
            // the static event does not keep a disposed control reachable.
            Disposed += Rs232MicrelecProtocol_Disposed;
            Load += Rs232MicrelecProtocol_Load;

            ErrorDescription = new string[256];
            STX = "\u0002";
            ETX = "\u0003";
            ENQ = "\u0005";
            ACK = "\u0006";
            NAK = "\u0015";
            CAN = "\u0018";
            MessFL = 0;
            MessFL1 = 0;
            PrnMessage = "Device not responding.\r\nPlease check the device and reprint.";
            // InitializeComponent creates m_Port, so it must run before any port method is used.
            InitializeComponent();
            Visible = false;

            MlRuntime.MlRuntime.LanguageChanged += ml_UpdateControls;

        }

        protected virtual void ml_UpdateControls()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Rs232MicrelecProtocol));
        }

        private void Rs232MicrelecProtocol_Disposed(object sender, EventArgs e)
        {
            MlRuntime.MlRuntime.LanguageChanged -= ml_UpdateControls;
        }

        /// <summary>
        /// Returns the port names known to the system now. OpenPort refuses any name not in this
        /// list.
        /// </summary>
        public string[] EnumSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Returns false for an unknown name or for any exception during setup or Open. Otherwise
        /// it returns true.
        /// </summary>
        public bool OpenPort(string PortName, int BaudRate, System.IO.Ports.Handshake state = System.IO.Ports.Handshake.None)
        {
            string[] ArrayPorts = default(string[]);
            bool Found = false;

            try
            {
                ArrayPorts = EnumSerialPorts();
                foreach (string co in ArrayPorts)
                {
                    // A binary, case-sensitive comparison, so "com1" does not match "COM1".
                    if (Operators.CompareString(PortName, co, false) == 0)
                    {
                        Found = true;
                    }
                }

                if (!Found)
                {
                    return Found;
                }

                // A port that is already open keeps its earlier settings, even another name or
                // baud rate, and the call still returns true.
                if (!m_Port.IsOpen)
                {
                    m_Port.PortName = PortName;
                    m_Port.BaudRate = BaudRate;
                    m_Port.Parity = System.IO.Ports.Parity.None;
                    m_Port.DataBits = 8;
                    m_Port.StopBits = System.IO.Ports.StopBits.One;
                    m_Port.ReadBufferSize = 2048;
                    m_Port.WriteBufferSize = 512;
                    // Code page 1253 applies to every string Write and to ReadExisting. LCD text
                    // is converted to code page 737 bytes separately.
                    m_Port.Encoding = System.Text.Encoding.GetEncoding(1253);
                    m_Port.DtrEnable = true;
                    m_Port.Handshake = state;

                    m_Port.Open();
                }

                return true;
            }
            catch (System.Exception ex)
            {
                // The exception is recorded and cleared at once, so the caller sees only false.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                return false;
            }

        }

        /// <summary>
        /// A second call does nothing, because IsOpen is checked first.
        /// </summary>
        public void ClosePort()
        {
            if (m_Port.IsOpen)
            {
                m_Port.Close();
            }
        }

        /// <summary>
        /// Returns the state boxed as object, so callers must cast it to bool.
        /// </summary>
        public object IsPortOpened()
        {
            return m_Port.IsOpen;
        }

        /// <summary>
        /// Busy-waits up to timeout milliseconds for input and returns the byte count, or 0 on
        /// timeout or a closed port.
        /// </summary>
        public int HowManyBytesWaiting(int timeout)
        {
            int nSta = 0;

            if (!m_Port.IsOpen)
            {
                return 0;
            }
            if (m_Port.IsOpen)
            {
                nSta = System.Environment.TickCount;
                // Polls without sleeping, so the calling thread stays busy for up to timeout ms.
                // The int subtraction of TickCount values still gives the elapsed time when
                // TickCount wraps.
                do
                {
                    buff = m_Port.BytesToRead;
                    if (buff > 0)
                    {
                        return buff;
                    }
                } while (System.Environment.TickCount - nSta <= timeout);
            }

            return 0;
        }

        public string ReadNumberOfBytes()
        {
            string reply = "";
            // Returns only what is already buffered, decoded with code page 1253. It does not
            // wait, so call waitc or HowManyBytesWaiting first.
            reply = reply + m_Port.ReadExisting();
            return reply;
        }

        /// <summary>
        /// Uses the same polling as HowManyBytesWaiting but returns true as soon as one byte is
        /// waiting. A closed port falls through to false.
        /// </summary>
        public bool waitc(int timeout)
        {
            int nSta = 0;



            if (!m_Port.IsOpen)
            {
            }
            else
            {
                if (m_Port.IsOpen)
                {
                    nSta = System.Environment.TickCount;
                    do
                    {
                        buff = m_Port.BytesToRead;
                        if (buff > 0)
                        {
                            return true;
                        }
                    }
                    while (System.Environment.TickCount - nSta <= timeout);
                }
                return false;
            }



            return default(bool);
        }

        /// <summary>
        /// Waits a fixed 50 ms. The byte read is consumed even when it does not match b, so a
        /// mismatch loses that byte.
        /// </summary>
        public bool waitfor(char b)
        {
            char a = '\0';

            if (!m_Port.IsOpen)
            {
            }
            else
            {
                if (!waitc(50))
                {
                    return false;
                }
                a = Strings.Chr(m_Port.ReadByte());
                if (b == a)
                {
                    return true;
                }
                return false;
            }



            return default(bool);
        }

        /// <summary>
        /// Returns 0 on timeout or on a closed port, and a caller cannot tell that apart from a
        /// received 0 byte.
        /// </summary>
        public byte sbuff()
        {
            if (!m_Port.IsOpen)
            {
            }
            else
            {
                byte result = 0;
                if (waitc(50))
                {
                    result = checked((byte)m_Port.ReadByte());
                    return result;
                }
                else
                {
                    return 0;
                }
            }



            return default(byte);
        }

        /// <summary>
        /// Writes one character at a time. With RTS/CTS handshake it waits while CTS is low, 1 ms
        /// a turn. Once the counter reaches 2000, flowcontrolOk stays false, so the wait ends, the
        /// remaining characters are skipped and false is returned. An empty string returns true,
        /// and a closed port returns false.
        /// </summary>
        public bool SendData(string s)
        {
            int i = 0;
            bool flowcontrolOk = true;
            if (!m_Port.IsOpen)
            {
                return false;
            }
            if (s.Length == 0)
            {
                return true;
            }
            try
            {
                int cnt = s.Length;
                // Writing one character per call lets CTS be checked before each character.
                for (i = 1; i <= cnt; i++)
                {
                    if (m_Port.Handshake == System.IO.Ports.Handshake.RequestToSend)
                    {
                        while (flowcontrolOk && !m_Port.CtsHolding)
                        {
                            System.Threading.Thread.Sleep(1);
                            MessFL = MessFL + 1;
                            if (MessFL >= 5000)
                            {
                                MessFL = 2005;
                            }
                            if (MessFL == 2000)
                            {
                                flowcontrolOk = false;
                            }
                        }

                        // The reset gives each character its own 2000-turn budget rather than one
                        // total for the whole string.
                        if (MessFL != 0)
                        {
                            MessFL = 0;
                        }
                    }
                    if (flowcontrolOk)
                    {
                        m_Port.Write(s.ToCharArray(), i - 1, 1);
                    }
                }
                return flowcontrolOk;
            }
            catch (System.Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                // After any write exception the method pauses one second, then reports false.
                System.Threading.Thread.Sleep(1000);
                flowcontrolOk = false;
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                return flowcontrolOk;
            }

        }

        /// <summary>
        /// Follows the same CTS rules as the string overload, but keeps its own counter MessFL1 and
        /// writes raw bytes with no encoding.
        /// </summary>
        public bool SendData(byte[] s)
        {
            int i = 0;
            bool flowcontrolOk = true;
            if (!m_Port.IsOpen)
            {
                return false;
            }
            if (s.Length == 0)
            {
                return true;
            }
            try
            {
                int cnt = s.Length;
                for (i = 1; i <= cnt; i++)
                {
                    if (m_Port.Handshake == System.IO.Ports.Handshake.RequestToSend)
                    {
                        while (flowcontrolOk && !m_Port.CtsHolding)
                        {
                            System.Threading.Thread.Sleep(1);
                            MessFL1 = MessFL1 + 1;
                            if (MessFL1 >= 5000)
                            {
                                MessFL1 = 2005;
                            }
                            if (MessFL1 == 2000)
                            {
                                flowcontrolOk = false;
                            }
                        }

                        if (MessFL1 != 0)
                        {
                            MessFL1 = 0;
                        }
                    }

                    if (flowcontrolOk)
                    {
                        m_Port.Write(s, i - 1, 1);
                    }
                }

                return flowcontrolOk;
            }
            catch (System.Exception ex)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                System.Threading.Thread.Sleep(1000);
                flowcontrolOk = false;
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                return flowcontrolOk;
            }

        }

        /// <summary>
        /// Sends the bytes 16, 4, 1 and waits up to 2 s for one status byte. It returns the status
        /// bits from Byte2Bin, or null when no byte comes or the port is closed.
        /// </summary>
        public byte[] PrinterStatus()
        {
            byte st = 0;
            byte[] cmd = {
		16,
		4,
		1
	};
            SputC(cmd);
            if (!waitc(2000))
            {
                return null;
            }
            st = Convert.ToByte(m_Port.ReadByte());
            return Byte2Bin(st);
        }

        /// <summary>
        /// Writes raw bytes one at a time and never checks CTS, even when RTS/CTS handshake is set.
        /// </summary>
        public void SputC(byte[] s)
        {

            if (!m_Port.IsOpen)
            {
                return;
            }

            int i = 0;
            int cnt = s.Length;
            for (i = 1; i <= cnt; i++)
            {
                m_Port.Write(s, i - 1, 1);
            }

        }

        /// <summary>
        /// With RTS/CTS handshake this overload waits on CTS before every character, as SendData
        /// does; when CTS stays low for 2000 turns, the remaining characters are skipped.
        /// </summary>
        public void SputC(string s)
        {
            if (!m_Port.IsOpen)
            {
                return;
            }


            int i = 1;
            int cnt = s.Length;

            for (i = 1; i <= cnt; i++)
            {
                // spins starts at 0 again for each character, so the limit is 2000 turns of low
                // CTS per character.
                int spins = 0;
                while (m_Port.Handshake == System.IO.Ports.Handshake.RequestToSend && !m_Port.CtsHolding)
                {
                    System.Threading.Thread.Sleep(1);
                    spins = spins + 1;
                    if (spins == 2000)
                    {
                        return;
                    }
                }
                m_Port.Write(s.ToCharArray(), i - 1, 1);
            }



        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for values outside 0 to 255, and this happens
        /// before the closed-port check.
        /// </summary>
        public void SputC(int s)
        {
            byte[] a = default(byte[]);

            a = new[] {
				System.Convert.ToByte(s)
			};


            if (!m_Port.IsOpen)
            {
                return;
            }

            m_Port.Write(a, 0, 1);

        }

        /// <summary>
        /// The frame is STX, the line byte, the text as code page 737 bytes, spaces up to 16, then
        /// ETX. For example, "HELLO" gives 5 text bytes and 11 spaces. Text longer than 16 bytes is
        /// sent whole, not cut.
        /// </summary>
        public void Micrelec_LCD_Print(LCDLines line, string s)
        {
            byte[] b = default(byte[]);

            if (!m_Port.IsOpen)
            {
                return;
            }
            b = ConvertToOEM(ref s);
            // LCDLines.First gives Strings.Chr(0). This string goes through the port's 1253
            // encoding, while the text bytes below are written raw.
            m_Port.Write(STX + Strings.Chr(System.Convert.ToInt32(line)).ToString());

            m_Port.Write(b, 0, b.Length);
            if (b.Length < 16)
            {
                int i = 1;
                int cnt = 16 - b.Length;
                for (i = 1; i <= cnt; i++)
                {
                    m_Port.Write(" ");
                }
            }
            m_Port.Write(ETX);

        }

        /// <summary>
        /// Converts to code page 737. Characters the code page cannot hold come out as its
        /// replacement byte, so the byte count equals the character count.
        /// </summary>
        public byte[] ConvertToOEM(ref string sData)
        {
            byte[] getConvert = default(byte[]);

            Encoding codePage737 = Encoding.GetEncoding(737);
            Encoding unicode = Encoding.Unicode;

            // sData is only read, so the ref does not change the caller's string.
            getConvert = Encoding.Convert(unicode, codePage737, unicode.GetBytes(sData));

            return getConvert;

        }

        /// <summary>
        /// Sums the bytes, kept mod 256 at each step, then takes mod 100 and formats it as two
        /// ASCII digits. For bytes 65 and 66 the sum is 131, which gives "31". A sum of 5 gives
        /// "05".
        /// </summary>
        public byte sendrequest(byte[] s)
        {


            char currByte = '\0';
            object checkSum = 0;
            int i = 0;
            int retries = 0;
            string chSum = "";

            if (!m_Port.IsOpen)
            {
                return default(byte);
            }

            checkSum = 0;
            int cnt = s.Length - 1;
            for (i = 0; i <= cnt; i++)
            {
                checkSum = Operators.AddObject(checkSum, s[i]);
                checkSum = Operators.ModObject(checkSum, 256);
            }
            checkSum = Operators.ModObject(checkSum, 100);
            chSum = Strings.Format(RuntimeHelpers.GetObjectValue(checkSum), "00");
            // Makes up to three attempts, each waiting 3000 ms for one reply byte. Any byte other
            // than ACK is consumed and counts as a failed attempt. Returns 1 on ACK and 0
            // otherwise, and also 0 for a closed port.
            retries = 1;
            do
            {
                // The frame goes out in three SendData calls, so CTS flow control applies to every
                // character. A failed SendData is not checked, and the attempt still waits for
                // ACK.
                SendData(STX);
                SendData(s);
                SendData(chSum + ETX);
                if (waitc(3000))
                {
                    currByte = Convert.ToChar(m_Port.ReadByte());
                    if (Operators.CompareString(currByte.ToString(), ACK, false) == 0)
                    {
                        return 1;
                    }
                }
                retries = retries + 1;
            } while (retries <= 3);
            return 0;
        }

        /// <summary>
        /// Uses the same frame and retry rules as the byte overload. Here the checksum adds the
        /// Strings.Asc codes of the characters, and the whole frame goes out in one Write through
        /// code page 1253, with no CTS wait.
        /// </summary>
        public byte sendrequest(string s)
        {
            char currByte = '\0';
            object checkSum = 0;
            int i = 0;
            int cnt = 0;
            int retries = 0;
            string chSum = "";

            if (!m_Port.IsOpen)
            {
                return default(byte);
            }

            checkSum = 0;
            cnt = Strings.Len(s);
            for (i = 1; i <= cnt; i++)
            {
                checkSum = Operators.AddObject(checkSum, Strings.Asc(Strings.Mid(s, i, 1)));
                checkSum = Operators.ModObject(checkSum, 256);
            }
            checkSum = Operators.ModObject(checkSum, 100);
            chSum = Strings.Format(RuntimeHelpers.GetObjectValue(checkSum), "00");
            retries = 1;
            do
            {
                m_Port.Write(STX + s + chSum + ETX);
                if (waitc(3000))
                {
                    currByte = Convert.ToChar(m_Port.ReadByte());
                    if (Operators.CompareString(currByte.ToString(), ACK, false) == 0)
                    {
                        return 1;
                    }
                }
                retries = retries + 1;
            } while (retries <= 3);
            return 0;
        }

        /// <summary>
        /// Raw state of the CTS line, the same value SendData waits on.
        /// </summary>
        public bool CTS()
        {
            return m_Port.CtsHolding;
        }

        /// <summary>
        /// Reads the last two of the first length bytes as the ASCII checksum digits. It sums the
        /// bytes before them mod 256 at each step, then mod 100, and returns 1 on a match, else 0.
        /// length must be at least 2 and within packet. Conversion.Val reads only leading digits.
        /// </summary>
        public int VerifyCheckSUM(byte[] packet, int length)
        {
            int sum = 0;
            string testCSum;
            int i = 0;

            testCSum = "";
            testCSum = testCSum + Strings.Chr(packet[length - 2]);
            testCSum = testCSum + Strings.Chr(packet[length - 1]);
            for (i = 0; i <= length - 3; i++)
            {
                sum = sum + packet[i];
                sum = sum % 256;
            }
            sum = sum % 100;
            if (sum == Conversion.Val(testCSum))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the device error code from a valid reply. It returns 255 when the wake-up, the
        /// send or a wait for a reply byte fails, and 104 after three reply frames fail. A closed
        /// port returns 0, the same as a reply whose error code is 0.
        /// </summary>
        public byte Command_Request(string S, ref string reply)
        {
            char ch = '\0';
            string CH1 = "";
            short retries = 0;
            string str1 = "";
            short k = 0;
            string b = "";
            string replyCSum = "";
            bool resend = false;

            k = 0;

            if (!m_Port.IsOpen)
            {
                return 0;
            }
            // The whole exchange repeats only when the device reports error 14. retries is counted
            // before the test, so at most three exchanges run, and a third 14 is returned.
            do
            {
                retries++;
                resend = false;
                bool acknowledged = false;
                k = 1;
                do
                {
                    // CAN, then discarding both buffers, clears half-sent output and stale input
                    // before ENQ. Up to three ENQs are tried, each waiting 50 ms for ACK through
                    // waitfor.
                    m_Port.Write(this.CAN);
                    m_Port.DiscardOutBuffer();
                    m_Port.DiscardInBuffer();
                    m_Port.Write(this.ENQ);
                    if (waitfor(System.Convert.ToChar(this.ACK)))
                    {
                        acknowledged = true;
                        break;
                    }

                    k++;
                } while (k <= 3);
                if (!acknowledged)
                {
                    return byte.MaxValue;
                }

                // Command Request
                if (sendrequest(System.Text.Encoding.Default.GetBytes(S)) == 0)
                {
                    return byte.MaxValue;
                }

                // k counts reply frames that reached ETX or timed out mid-frame. Bytes before STX
                // are skipped without counting, so noise ends the wait only when no byte comes for
                // 2000 ms.
                k = 1;
                while (k <= 3)
                {
                    if (!waitc(2000))
                    {
                        return byte.MaxValue;
                    }
                    ch = Strings.Chr(m_Port.ReadByte());
                    if (Operators.CompareString(ch.ToString(), this.STX, false) != 0)
                    {
                        continue;
                    }

                    b = "";
                    bool dataError = false;
                    // Each byte between STX and ETX must arrive within 500 ms. Otherwise NAK is
                    // sent and the frame counts as failed.
                    do
                    {
                        if (!waitc(500))
                        {
                            m_Port.Write(NAK);
                            dataError = true;
                            break;
                        }
                        CH1 = Strings.Chr(m_Port.ReadByte()).ToString();
                        if (Operators.CompareString(CH1, ETX, false) != 0)
                        {
                            b = b + CH1;
                        }
                    } while (Operators.CompareString(CH1, this.ETX, false) != 0);

                    if (!dataError)
                    {
                        // A reply must hold at least eight characters. A shorter one gets NAK so
                        // the device can send it again.
                        if (Strings.Len(b) < 8)
                        {
                            // packet too small
                            m_Port.Write(NAK);
                        }
                        else
                        {
                            // Check the CSum
                            replyCSum = Strings.Right(b, 2);
                            // Uses the same checksum as sendrequest, sum mod 256 at each step and
                            // then mod 100, held in a string and converted back on every step.
                            str1 = Conversions.ToString(0);
                            int cnt = Strings.Len(b);

                            for (int i = 1; i <= cnt - 2; i++)
                            {
                                str1 = Conversions.ToString(Conversions.ToDouble(str1) + Strings.Asc(Strings.Mid(b, i, 1)));
                                str1 = Conversions.ToString(Conversions.ToDouble(str1) % 256);
                            }

                            str1 = Conversions.ToString(Conversions.ToDouble(str1) % 100);
                            if (Conversions.ToDouble(str1) != Conversion.Val(replyCSum))
                            {
                                m_Port.Write(NAK);
                            }
                            else
                            {
                                // Needed for the returned messages (copy it into reply variable)
                                b = Strings.Mid(b, 1, Strings.Len(b) - 3);
                                // After the last three characters are dropped, positions 1-2, 4-5
                                // and 7-8 are parsed as hex, so "0E" gives 14. ToInt32 throws on
                                // non-hex text, and nothing catches it here.
                                this.ErrorCode = checked((byte)System.Convert.ToInt32(Strings.Mid(b, 1, 2), 16));
                                this.DevStat = checked((byte)System.Convert.ToInt32(Strings.Mid(b, 4, 2), 16));
                                this.AppStat = checked((byte)System.Convert.ToInt32(Strings.Mid(b, 7, 2), 16));
                                // A body longer than eight characters is returned whole. An
                                // eight-character body is rebuilt as the three fields joined by
                                // "/".
                                if (Strings.Len(b) > 8)
                                {
                                    reply = b;
                                }
                                else
                                {
                                    reply = Strings.Mid(b, 1, 2) + "/" + Strings.Mid(b, 4, 2) + "/" + Strings.Mid(b, 7, 2);
                                }
                                m_Port.Write(ACK);

                                // The & evaluates both sides. Error 14 starts a new full exchange,
                                // and any other code, 0 included, is returned at once.
                                if (ErrorCode == 14 & retries < 3)
                                {
                                    resend = true;
                                    break;
                                }
                                else
                                {
                                    return ErrorCode;
                                }
                            }
                        }
                    }
                    k++;
                }
            } while (resend);

            return 104;
        }

        /// <summary>
        /// Returns the reply text when any was set. Otherwise it returns the numeric result as a
        /// decimal string, such as "255" or "104".
        /// </summary>
        public string Rs232Packet(string Packet)
        {
            string reply = "";
            string e = "";
            reply = "";
            e = Conversions.ToString(Command_Request(Packet, ref reply));
            if (reply.Length > 0)
            {
                return reply;
            }

            return e;
        }

        /// <summary>
        /// Returns the eight bits as ASCII '0'/'1' bytes, most significant first. For example, 5
        /// becomes "00000101".
        /// </summary>
        private byte[] Byte2Bin(byte bb)
        {
            short xba = 0;
            byte[] result = {9,9,9,9,
			9,9,9,9};

            xba = bb;
            if (xba > 255 | xba < 0)
            {
                return result;
            }

            // Each step subtracts that bit's weight, from 128 down to 1, when it fits and marks 1
            // in that place. For 5, only 4 and 1 fit, so places 5 and 7 hold 1.
            if (xba >= 128)
            {
                xba = checked((short)(xba - 128));
                result[0] = 1;
            }
            else
            {
                result[0] = 0;
            }

            if (xba >= 64)
            {
                xba = checked((short)(xba - 64));
                result[1] = 1;
            }
            else
            {
                result[1] = 0;
            }

            if (xba >= 32)
            {
                xba = checked((short)(xba - 32));
                result[2] = 1;
            }
            else
            {
                result[2] = 0;
            }

            if (xba >= 16)
            {
                xba = checked((short)(xba - 16));
                result[3] = 1;
            }
            else
            {
                result[3] = 0;
            }

            if (xba >= 8)
            {
                xba = checked((short)(xba - 8));
                result[4] = 1;
            }
            else
            {
                result[4] = 0;
            }

            if (xba >= 4)
            {
                xba = checked((short)(xba - 4));
                result[5] = 1;
            }
            else
            {
                result[5] = 0;
            }

            if (xba >= 2)
            {
                xba = checked((short)(xba - 2));
                result[6] = 1;
            }
            else
            {
                result[6] = 0;
            }

            if (xba >= 1)
            {
                xba = checked((short)(xba - 1));
                result[7] = 1;
            }
            else
            {
                result[7] = 0;
            }



            // Each place value 0 or 1 becomes its digit character, so the bytes are the characters
            // '0' and '1' in Encoding.Default.
            return System.Text.Encoding.Default.GetBytes("" + result[0] + "" + result[1] + "" + result[2] + "" + result[3] + "" + result[4] + "" + result[5] + "" + result[6] + "" + result[7]);

        }

        private void Rs232MicrelecProtocol_Load(object sender, EventArgs e)
        {

        }
    }
}
