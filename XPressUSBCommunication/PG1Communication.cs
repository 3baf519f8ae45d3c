/*
 * Drives a device over an FTDI USB-serial adapter through the native FTD2XX.DLL calls declared
 * here. ListAvailableDevices enumerates adapters, and Init must then open one and store its handle
 * in m_hPort, which every other call uses. Every write to the port goes through the private
 * WriteCommand, which drains stale input, sends the bytes and either waits for a reply whose first
 * byte is 0x2A or pauses 50 ms. GetBuffer, GetSatus, ReadSamples and readValue read into the
 * static rbuffer, which all instances share. The RTC and block-range methods either return false
 * or fall back to StartWriting.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace XPressUSBCommunication
{
    /// <summary>
    /// USB Connection and Communication class
    /// </summary>
    public partial class PG1Communication : IUSBCommunication
    {
        #region Constants

        /// <summary>
        /// Sizes the shared receive buffer rbuffer at 30000 bytes and sets ReadSamples' limit:
        /// appending stops once samplecount passes 30000 - 4 = 29996.
        /// </summary>
        private const short SAMPLE_BUFFERSIZE = 30000;

        /// <summary>
        /// Compared with WriteBuffer's device argument; only this ID switches to a 256-byte block
        /// and sets the byte-118 marker.
        /// </summary>
        public const Byte EK22SMART_ID = 7;
        #endregion Constants
        #region Method Definition
        /// <summary>
        /// Returns 0 on success, 1 if the opening two-byte command is not acknowledged, and 2 if
        /// the data block is not. data_buffer must hold at least 128 bytes, or 256 for
        /// EK22SMART_ID, and for that device byte 118 of the caller's array is overwritten with 4
        /// before sending.
        /// </summary>
        public uint WriteBuffer(ref byte[] data_buffer, byte device)
        {
            byte[] sbuffer = new byte[256];
            ushort i, n;
            bool wait_ok = true;

            // The opening command is a command byte ended by a carriage return (0x0D), sent with
            // wait_ok so WriteCommand requires the 0x2A reply.
            sbuffer[0] = 0x66;
            sbuffer[1] = 0x0D;
            string errmsg;
            if (!WriteCommand(ref sbuffer, 2, wait_ok, out errmsg))
                return 1;
            n = 128;
            if (device == EK22SMART_ID)
            {
                n = 256;
                data_buffer[118] = 0x04;
            }
            uint blockAnzahl = n;

            // blockAnzahl equals n, so blockAufTeile is 1 and the loop below sends the whole block
            // as one WriteCommand of 128 or 256 bytes.
            uint blockAufTeile = n / blockAnzahl;

            for (int k = 0; k < blockAufTeile; k++)
            {
                for (i = 0; i < blockAnzahl; i++)
                {
                    // Copies into the 256-byte sbuffer; for k = 0 this is bytes 0 to n-1 of
                    // data_buffer.
                    sbuffer[i] = data_buffer[i + k * blockAnzahl];
                }

                if (!WriteCommand(ref sbuffer, blockAnzahl, wait_ok, out errmsg))
                    return 2;

                // Short pause after each acknowledged block, before returning or sending the next.
                System.Threading.Thread.Sleep(5);
            }

            return 0;
        }

        /// <summary>
        /// Sends a four-byte command whose third byte is 0x32 (ASCII '2') for every class except
        /// EK15, which gets 0x31 (ASCII '1'). Returns whether the reply starts with 0x2A.
        /// </summary>
        public bool SetExpectedDevice(DeviceClasses dc)
        {
            byte[] sbuffer = new byte[256];

            sbuffer[0] = 0x65;
            sbuffer[1] = 0x20; 
            sbuffer[2] = 0x32;
            sbuffer[3] = 0x0D;
            
            if (dc == DeviceClasses.EK15)
                sbuffer[2] = 0x31;

            string errmsg;
            if (WriteCommand(ref sbuffer, 4, true, out errmsg))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Waits for the acknowledgement like other commands, but WriteCommand allows 10 s instead
        /// of 2 s because this command's first byte is 0x77.
        /// </summary>
        public bool StartWriting()
        {
            string errmsg;
            byte[] sbuffer = new byte[256];
            sbuffer[0] = 0x77;
            sbuffer[1] = 0x0D;

            if (!WriteCommand(ref sbuffer, 2, true, out errmsg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Two overloads of the same entry point: this pointer form gets the adapter count with
        /// FT_LIST_NUMBER_ONLY, and the uint form at the next declaration passes an index with
        /// FT_LIST_BY_INDEX.
        /// </summary>
        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_ListDevices(
            void* pvArg1,
            void* pvArg2,
            uint dwFlags
            );

        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_ListDevices(
            uint pvArg1,
            void* pvArg2,
            uint dwFlags
            );


        /// <summary>
        /// Device handles are kept as uint throughout. FT_Open opens by index, and FT_OpenEx opens
        /// by the string at pvArg1 as selected by dwFlags.
        /// </summary>
        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_Open(
            uint uiPort,
            ref uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_OpenEx(
            void* pvArg1,
            uint dwFlags,
            ref uint ftHandle
            );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_Close(
            uint ftHandle
        );

        /// <summary>
        /// lpBuffer must stay pinned during the call, hence the fixed blocks around every FT_Read
        /// and FT_Write; the byte count actually moved comes back through the ref argument.
        /// </summary>
        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_Read(
            uint ftHandle,
            void* lpBuffer, uint dwBytesToRead,
            ref uint lpdwBytesReturned
        );

        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_Write(
            uint ftHandle,
            void* lpBuffer,
            uint dwBytesToRead,
            ref uint lpdwBytesWritten
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetBaudRate(
            uint ftHandle,
            uint dwBaudRate
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetDataCharacteristics(
            uint ftHandle,
            byte uWordLength,
            byte uStopBits,
            byte uParity
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetFlowControl(
            uint ftHandle,
            char usFlowControl,
            byte uXon,
            byte uXoff
        );


        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetDtr(
            uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_ClrDtr(
            uint ftHandle
        );


        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetRts(
            uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_ClrRts(
            uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_GetModemStatus(
            uint ftHandle,
            ref uint lpdwModemStatus
        );


        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetChars(
            uint ftHandle,
            byte uEventCh,
            byte uEventChEn,
            byte uErrorCh,
            byte uErrorChEn
        );


        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_Purge(
            uint ftHandle,
            uint dwMask
        );


        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetTimeouts(
            uint ftHandle,
            uint dwReadTimeout,
            uint dwWriteTimeout
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_GetQueueStatus(
            uint ftHandle,
            ref uint lpdwAmountInRxQueue
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetBreakOn(
            uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetBreakOff(
            uint ftHandle
        );

        /// <summary>
        /// Reports the receive-queue and transmit-queue byte counts and the event status; the
        /// methods here act only on the receive count.
        /// </summary>
        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_GetStatus(
            uint ftHandle,
            ref uint lpdwAmountInRxQueue,
            ref uint lpdwAmountInTxQueue,
            ref uint lpdwEventStatus
        );

        [DllImport("FTD2XX.DLL")]
        private static extern unsafe FT_STATUS FT_SetEventNotification(
            uint ftHandle,
            uint dwEventMask,
            void* pvArg
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_ResetDevice(
            uint ftHandle
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetDivisor(
            uint ftHandle,
            char usDivisor
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_GetLatencyTimer(
            uint ftHandle,
            ref byte pucTimer
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetLatencyTimer(
            uint ftHandle,
            byte ucTimer
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_GetBitMode(
            uint ftHandle,
            ref byte pucMode
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetBitMode(
            uint ftHandle,
            byte ucMask,
            byte ucEnable
        );

        [DllImport("FTD2XX.DLL")]
        private static extern FT_STATUS FT_SetUSBParameters(
            uint ftHandle,
            uint dwInTransferSize,
            uint dwOutTransferSize
        );
        /// <summary>
        /// sc 1 to 4 becomes the ASCII digit '1' to '4' (0x31 to 0x34) between the command byte and
        /// the carriage return. Any other value, including 0 or a negative one, sends '1'. Returns
        /// whether the reply starts with 0x2A.
        /// </summary>
        public bool SetSampleChannel(short sc)
        {
            byte[] sbuffer = new byte[256];
            sbuffer[0] = 0x6D;
            sbuffer[2] = 0x0D;
            string errmsg;

            switch (sc)
            {
                case 1:
                    sbuffer[1] = 0x31;
                    break;
                case 2:
                    sbuffer[1] = 0x32;
                    break;
                case 3:
                    sbuffer[1] = 0x33;
                    break;
                case 4:
                    sbuffer[1] = 0x34;
                    break;
                default:
                    sbuffer[1] = 0x31;
                    break;
            }
            if (!WriteCommand(ref sbuffer, 3, true, out errmsg))
                return false;

            return true;
        }

        /// <summary>
        /// Must succeed before any other call, since every method uses the handle it stores in
        /// m_hPort. An already open port is closed first, so calling Init again replaces the
        /// handle.
        /// </summary>
        public unsafe bool Init(uint currentIndex, string currentDev, out string errmsg)
        {
            errmsg = "";

            uint openFlags;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;

            if (m_hPort != 0)
            {
                FT_Close(m_hPort);
                m_hPort = 0;
            }

            if (m_hPort == 0)
            {
                openFlags = dwListDescFlags & ~FT_LIST_BY_INDEX;  //clear Flag

                openFlags = dwListDescFlags & ~FT_LIST_ALL;

                // With FT_LIST_ALL masked out, a zero result (as with dwListDescFlags at its
                // initial 0) opens by currentIndex, which follows the order of
                // ListAvailableDevices. Otherwise currentDev is passed to FT_OpenEx with those
                // flags.
                if (openFlags == 0)
                {
                    ftStatus = FT_Open(currentIndex, ref m_hPort);
                }
                else
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    // The description is passed as ASCII bytes, pinned for the native call.
                    Byte[] desc_bytes = encoding.GetBytes(currentDev);

                    fixed (byte* pter_bytes = desc_bytes)
                        ftStatus = FT_OpenEx(pter_bytes, openFlags, ref m_hPort);
                }
            }
            if (ftStatus == FT_STATUS.FT_OK)
            {
                // Sets up the line: 19200 baud, both driver queues emptied (mask 1 | 2 = 3), 3000
                // ms read and write timeouts, and event and error characters disabled. The status
                // of these four calls does not change the result.
                FT_SetBaudRate(m_hPort, FT_BAUD_19200);
                FT_Purge(m_hPort, FT_PURGE_RX | FT_PURGE_TX);
                FT_SetTimeouts(m_hPort, 3000u, 3000u);
                FT_SetChars(m_hPort, 0, 0, 0, 0);
            }
            else
            {
                // errmsg carries the FT_STATUS member name, for example FT_DEVICE_NOT_FOUND,
                // appended to the text.
                errmsg = "Failed To Open USB Port" + Convert.ToString(ftStatus);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists each adapter's description in index order, so a position in devList is the index
        /// Init takes.
        /// </summary>
        public unsafe bool ListAvailableDevices(out string errmsg, out ArrayList devList)
        {
            errmsg = "";
            devList = new ArrayList();
            uint numDevs = 0;
            byte[] desc_bytes = new byte[64];

            // The first call asks only for the adapter count; the loop then queries each index
            // from 0 to numDevs - 1.
            FT_STATUS ftStatus = FT_ListDevices(&numDevs, null, FT_LIST_NUMBER_ONLY);
            if (ftStatus != FT_STATUS.FT_OK)
            {
                errmsg = "Failed To List Devices " + Convert.ToString(ftStatus);
                return false;
            }
            for (uint i = 0; i < numDevs; i++)
            {
                // FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION = 0x40000002 asks for the description
                // of adapter i.
                fixed (byte* pter_bytes = desc_bytes)
                    ftStatus = FT_ListDevices(i, pter_bytes, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    errmsg = "Failed To Get Device Description " + Convert.ToString(ftStatus);
                    return false;
                }
                // Decodes the description up to its first zero byte; the 64-byte desc_bytes is
                // reused for each index.
                devList.Add(Encoding.ASCII.GetString(desc_bytes, 0, Array.IndexOf(desc_bytes, (byte)0)));
            }
            return true;
        }

        /// <summary>
        /// Public form for callers that don't need the error text.
        /// </summary>
        public bool WriteCommand(ref byte[] sbuffer, uint count, bool wait_ok)
        {
            string errmsg;
            return WriteCommand(ref sbuffer, count, wait_ok, out errmsg);
        }

        /// <summary>
        /// Core send path. It returns false if the write fails or, when wait_ok is set, if no reply
        /// arrives in time, more than 256 bytes are queued, the read fails or the reply's first
        /// byte isn't 0x2A. Without wait_ok it only pauses 50 ms after writing, so any reply stays
        /// queued for the caller to read.
        /// </summary>
        private unsafe bool WriteCommand(ref byte[] sbuffer, uint bcount, bool wait_ok, out string errmsg)
        {
            errmsg = "";
            uint MsgWritten = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            long dt;
            uint inbuffer = 0, emptybuffer = 0;
            bool timeout = false;
            byte[] lbuffer = new byte[256];

            // Drains whatever is already queued, in chunks of at most 256 bytes, so a leftover
            // byte can't be taken for this command's reply. A failed or empty read ends the drain.
            ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
            while (inbuffer >= 1)
            {
                uint chunk = Math.Min(inbuffer, (uint)lbuffer.Length);
                MsgWritten = 0;
                fixed(byte* pter_buffer = lbuffer)
                    ftStatus = FT_Read(m_hPort, pter_buffer, chunk, ref MsgWritten);
                if (ftStatus != FT_STATUS.FT_OK || MsgWritten == 0)
                    break;
                // Counts down by the bytes actually read; for example, 300 queued bytes are read
                // as 256 and then 44.
                inbuffer = (MsgWritten < inbuffer) ? inbuffer - MsgWritten : 0;
            }

            inbuffer = 0;
            emptybuffer = 0;

            // Sends the first bcount bytes of sbuffer, so sbuffer must be at least that long.
            fixed (byte* pter_buffer = sbuffer)
                ftStatus = FT_Write(m_hPort, pter_buffer, bcount, ref MsgWritten);

            if (ftStatus != FT_STATUS.FT_OK)
            {
                errmsg = "Failed To Write " + Convert.ToString(ftStatus);
                return false;
            }

            if (wait_ok)
            {
                // Polls the receive queue without sleeping until at least one byte is queued; both
                // branches of the length test stop on the first byte.
                dt = DateTime.Now.Ticks;
                do
                {
                    ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
                    if (bcount == 256 || bcount == 32)
                    {
                        if (inbuffer >= 1) break;
                    }
                    else
                    {
                        if (inbuffer > 0) break;
                    }
                    // Ticks are 100 ns, so 100000000 ticks is 10 s for commands starting with 0x77
                    // (StartWriting), and 20000000 ticks is 2 s for all others.
                    if (sbuffer[0] == 0x77)
                        timeout = (DateTime.Now.Ticks - dt > 100000000);
                    else
                        timeout = (DateTime.Now.Ticks - dt > 20000000);
                }
                while (!timeout);

                if (timeout)
                    return false;

                // Reads everything queued at the last poll into lbuffer, which may be more than
                // one byte. More than 256 queued is a failure because lbuffer holds 256.
                if (inbuffer > 0 && inbuffer <= 256)
                {
                    fixed(byte* pter_buffer = lbuffer)
                        ftStatus = FT_Read(m_hPort, pter_buffer, inbuffer, ref MsgWritten);
                }
                else
                {
                    return false;
                }
                if (ftStatus != FT_STATUS.FT_OK || MsgWritten == 0)
                    return false;
                // Only the first reply byte is checked.
                if (lbuffer[0] != 0x2A)
                    return false;
            }
            else
            {
                // A fixed 50 ms gap takes the place of waiting for a reply.
                System.Threading.Thread.Sleep(50);
            }

            return true;
        }

        /// <summary>
        /// Sends one byte, 1 for on and 0 for off, without waiting for a reply; returns false only
        /// if the write itself fails.
        /// </summary>
        public bool PassThru(bool on)
        {
            byte[] sbuffer = new byte[256];
            if (!on)
                sbuffer[0] = 0;
            else
                sbuffer[0] = 1;

            string errmsg;
            if (WriteCommand(ref sbuffer, 1, false, out errmsg))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reads one device block into data_buffer, which must hold 128 bytes, or 256 when the
        /// device sends 256 with byte 0x76 above 3. It makes up to three requests: a wrong byte
        /// count leads to the next request, but a bad checksum returns false at once.
        /// </summary>
        public unsafe bool GetBuffer(ref byte[] data_buffer)
        {
            byte[] sbuffer = new byte[256];

            uint inbuffer = 0, emptybuffer = 0, eventStatus = 0;
            bool timeout = false;
            bool wait_ok = false;
            long dt;

            for (int block_retry = 0; block_retry < 3; block_retry++)
            {
                sbuffer[0] = 0x72;
                sbuffer[1] = 0x0D;
                string errmsg;
                // Sent without wait_ok because the block itself is the reply; WriteCommand only
                // pauses 50 ms and leaves the block queued.
                if (!WriteCommand(ref sbuffer, 2, wait_ok, out errmsg))
                    return false;

                // dt is taken before the 500 ms sleep, so polling ends about 5 s (50000000 ticks)
                // after the request, or sooner once 128 bytes are queued.
                dt = DateTime.Now.Ticks;
                System.Threading.Thread.Sleep(500);
                do
                {
                    FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref eventStatus);
                    if (inbuffer >= 128)
                        break;

                    timeout = (DateTime.Now.Ticks - dt > 50000000);
                }
                while (!timeout);


                // Caps the read at rbuffer's 30000 bytes; everything queued at the last poll is
                // read in one call.
                if (inbuffer > rbuffer.Length)
                    inbuffer = (uint)rbuffer.Length;

                if (inbuffer > 0)
                {
                    fixed (byte* pter_buffer = rbuffer)
                        if (FT_Read(m_hPort, pter_buffer, inbuffer, ref eventStatus) != FT_STATUS.FT_OK)
                            return false;
                }

                // Accepts exactly 128 bytes, or exactly 256 with byte 0x76 (118) above 3, the
                // offset WriteBuffer sets to 4 for EK22SMART_ID. Any other count goes to the next
                // attempt.
                if (inbuffer == 128 || (inbuffer == 256 && rbuffer[0x76] > 3))
                {
                    // data_buffer[] = rbuffer[], 128 at the time
                    byte cmpSum = 0;
                    for (int k = 0; k < 128; k++)
                    {
                        data_buffer[k] = rbuffer[k];
                        // Checksum: the bytes of each 128-byte half must add up to 0 modulo 256.
                        // For example, bytes summing to 0x300 give (byte)0x300 = 0 and pass, while
                        // 0x2FF gives 0xFF and fails.
                        cmpSum = (byte)(cmpSum + rbuffer[k]);
                    }
                    if (cmpSum != 0)
                        return false;
                    // Byte 0x76 at 3 or below means a 128-byte block, which has already been
                    // verified above.
                    if (rbuffer[0x76] <= 3)
                    {
                        if (cmpSum == 0)
                            return true;
                    }
                    else
                    {
                        cmpSum = 0;
                        // The second half, bytes 128 to 255, gets its own checksum.
                        for (int k = 128; k < 256; k++)
                        {
                            data_buffer[k] = rbuffer[k];
                            cmpSum = (byte)(cmpSum + rbuffer[k]);
                        }
                        if (cmpSum == 0)
                            return true;
                        else
                            return false;
                    }
                }
            }
            // Reached after three requests without an accepted byte count.
            return false;

        }

        /// <summary>
        /// Sends a single byte, ignores whether that write succeeded, and returns true only if the
        /// last byte then queued is read and is 0x2A. WriteCommand's 50 ms pause is the only wait
        /// for the reply.
        /// </summary>
        public unsafe bool GetSatus()
        {
            uint inbuffer = 0, emptybuffer = 0, MsgWritten = 0;

            string errmsg;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            byte[] sbuffer = new byte[256];
            sbuffer[0] = 0x73;
            WriteCommand(ref sbuffer, 1, false, out errmsg);

            ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
            if (inbuffer > 0)
            {
                if (inbuffer > rbuffer.Length)
                    inbuffer = (uint)rbuffer.Length;
                fixed (byte* pter_buffer = rbuffer)
                    ftStatus = FT_Read(m_hPort, pter_buffer, inbuffer, ref MsgWritten);
                if (ftStatus != FT_STATUS.FT_OK)
                {
                    errmsg = "Failed To read " + Convert.ToString(ftStatus);
                    return false;
                }
                if (rbuffer[inbuffer - 1] == 0x2A)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at once when nothing is queued. Otherwise appends received bytes to
        /// samplebuffer at samplecount, advancing samplecount, until a chunk holding a 0 byte, a
        /// failed read, samplecount reaching SAMPLE_BUFFERSIZE - 3 (a 0 is then put there) or 2 s
        /// without a byte, then returns false. samplebuffer must hold SAMPLE_BUFFERSIZE - 2 bytes.
        /// </summary>
        public unsafe bool ReadSamples(ref byte[] samplebuffer, ref int samplecount)
        {
            uint inbuffer = 0, emptybuffer = 0, MsgWritten = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            
            // Only a nonzero queue at entry starts the read loop; otherwise samplebuffer and
            // samplecount are left unchanged.
            ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
            if (inbuffer > 0)
            {
                long dt;
                bool timeout = false;
                int i;

                dt = DateTime.Now.Ticks;
                do
                {
                    ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
                    if (inbuffer > 0)
                    {
                        // Each arrival restarts the 2 s window, so a steady stream keeps the loop
                        // running until a zero byte or the size limit.
                        dt = DateTime.Now.Ticks;
                        if (inbuffer > rbuffer.Length)
                            inbuffer = (uint)rbuffer.Length;
                        fixed (byte* pter_buffer = rbuffer)
                            ftStatus = FT_Read(m_hPort, pter_buffer, inbuffer, ref MsgWritten);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            // A failed read copies nothing and ends the loop.
                            inbuffer = 0;
                            timeout = true;
                        }

                        for (i = 0; i < inbuffer; i++)
                        {
                            samplebuffer[samplecount] = rbuffer[i];

                            // A zero byte ends the loop, but the rest of the current chunk is
                            // still appended after it.
                            if (rbuffer[i] == 0)
                                timeout = true;
                            samplecount++;
                            // For example, once samplecount becomes 29997, a 0 is written at index
                            // 29997 and the rest of the chunk is dropped.
                            if (samplecount > SAMPLE_BUFFERSIZE - 4)
                            {
                                timeout = true;
                                samplebuffer[samplecount] = 0;
                                break;
                            }
                        }
                    }
                    timeout = timeout || (DateTime.Now.Ticks - dt > 20000000);
                }
                while (!timeout);
                // The result only says that data was queued at entry; how much arrived is shown by
                // samplecount.
                return false;
            }
            return true;
        }

        public byte readValue()
        {
            string errmsg;
            return readValue(out errmsg);
        }

        /// <summary>
        /// Polls up to 20 times at 10 ms intervals (about 200 ms) for two queued bytes and returns
        /// the second. It returns 0 when fewer or more than 2 bytes are queued, when the read fails
        /// or when anything throws.
        /// </summary>
        private unsafe byte readValue(out string errmsg)
        {
            errmsg = "";
            byte x = 0;
            uint inbuffer = 0, emptybuffer = 0, MsgWritten = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            uint retry = 0;
            try
            {
                while (inbuffer < 2)
                {
                    Thread.Sleep(10);
                    ftStatus = FT_GetStatus(m_hPort, ref inbuffer, ref emptybuffer, ref MsgWritten);
                    retry++;
                    if (retry == 20) break;
                }
                if (inbuffer == 2)
                {
                    fixed (byte* pter_buffer = rbuffer)
                        ftStatus = FT_Read(m_hPort, pter_buffer, inbuffer, ref MsgWritten);
                    if (ftStatus != FT_STATUS.FT_OK)
                    {
                        errmsg = "Failed To read " + Convert.ToString(ftStatus);
                    }
                    else
                    {
                        // The first byte of the pair is not used.
                        x = rbuffer[1];
                    }
                }
            }
            catch { }

            return x;
        }

        #endregion Method Definitions
        #region Unsupported Methods
        /// <summary>
        /// The block range is ignored; the same start command as StartWriting() is sent.
        /// </summary>
        public bool StartWriting(int startblock, int endblock)
        {
            return StartWriting();
        }

        /// <summary>
        /// All four arguments are ignored, as in the two-argument overload.
        /// </summary>
        public bool StartWriting(int startblock, int endblock, int aktBlock, int BlocksGesamt)
        {
            return StartWriting();
        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public void ResumeCommunication()
        {
            //nothing up there 
        }

        public void SuspendCommunication()
        {
            //nothing up there
        }

        /// <summary>
        /// Clears both outputs and reports failure.
        /// </summary>
        public bool GetRTC(ref uint dtUnixTimeStamp, ref byte timezoneID)
        {
            dtUnixTimeStamp = 0;
            timezoneID = 0;
            return false;
        }

        /// <summary>
        /// Not supported; always reports failure.
        /// </summary>
        public bool SetRTC(uint dtUnixTimeStamp, byte timezoneID)
        {
            return false;
        }

        /// <summary>
        /// Not supported; always reports failure.
        /// </summary>
        public bool SetRTCWithoutCheck(uint dtUnixTimeStamp, byte timezoneID)
        {
            return false;
        }

        /// <summary>
        /// Not supported; always reports failure.
        /// </summary>
        public bool SetRTCServiceTime()
        {
            return false;
        }

        /// <summary>
        /// Not supported; always reports failure.
        /// </summary>
        public bool SetRTCProjectTime()
        {
            return false;
        }

        /// <summary>
        /// Not supported; always reports failure.
        /// </summary>
        public bool SetRTCTotalTime()
        {
            return false;
        }

        #endregion Unsupported Methods
        #region FTDI Firmware Declarations
        /// <summary>
        /// Numbered from 0 in order. Convert.ToString gives the member name used in error messages,
        /// and FT_OTHER_ERROR is the starting value before any call succeeds.
        /// </summary>
        private enum FT_STATUS : int
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        };


        public const uint FT_BAUD_300 = 300;
        public const uint FT_BAUD_600 = 600;
        public const uint FT_BAUD_1200 = 1200;
        public const uint FT_BAUD_2400 = 2400;
        public const uint FT_BAUD_4800 = 4800;
        public const uint FT_BAUD_9600 = 9600;
        public const uint FT_BAUD_14400 = 14400;
        public const uint FT_BAUD_19200 = 19200;
        public const uint FT_BAUD_38400 = 38400;
        public const uint FT_BAUD_57600 = 57600;
        public const uint FT_BAUD_115200 = 115200;
        public const uint FT_BAUD_230400 = 230400;
        public const uint FT_BAUD_460800 = 460800;
        public const uint FT_BAUD_921600 = 921600;

        /// <summary>
        /// List flags use the high bits and open-by flags use the low bits, so they combine with
        /// OR, for example 0x40000000 | 2.
        /// </summary>
        public const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        public const uint FT_LIST_BY_INDEX = 0x40000000;
        public const uint FT_LIST_ALL = 0x20000000;

        public const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        public const uint FT_OPEN_BY_DESCRIPTION = 2;

        public const byte FT_BITS_8 = 8;
        public const byte FT_BITS_7 = 7;
        public const byte FT_BITS_6 = 6;
        public const byte FT_BITS_5 = 5;
        public const byte FT_STOP_BITS_1 = 0;
        public const byte FT_STOP_BITS_1_5 = 1;
        public const byte FT_STOP_BITS_2 = 2;
        public const byte FT_PARITY_NONE = 0;
        public const byte FT_PARITY_ODD = 1;
        public const byte FT_PARITY_EVEN = 2;
        public const byte FT_PARITY_MARK = 3;
        public const byte FT_PARITY_SPACE = 4;
        public const ushort FT_FLOW_NONE = 0x0000;
        public const ushort FT_FLOW_RTS_CTS = 0x0100;
        public const ushort FT_FLOW_DTR_DSR = 0x0200;
        public const ushort FT_FLOW_XON_XOFF = 0x0400;


        /// <summary>
        /// Init ORs these together (value 3) to empty both queues.
        /// </summary>
        public const byte FT_PURGE_RX = 1;
        public const byte FT_PURGE_TX = 2;
        public const uint FT_EVENT_RXCHAR = 1;
        public const uint FT_EVENT_MODEM_STATUS = 2;

        /// <summary>
        /// Static, so every PG1Communication instance reads into the same 30000-byte array; each
        /// read is capped at its length.
        /// </summary>
        static private byte[] rbuffer = new byte[SAMPLE_BUFFERSIZE];
        /// <summary>
        /// Open flags for Init; any bits left after clearing FT_LIST_ALL make Init open by
        /// description instead of by index.
        /// </summary>
        protected uint dwListDescFlags = 0;
        /// <summary>
        /// Device handle set by Init; 0 means no port is open.
        /// </summary>
        protected uint m_hPort = 0;

        #endregion FTDI Firmware Declarations
    }
}
