/*
 * Declares the operations for talking to the USB hardware, plus the two enumerations they use;
 * PG1Communication implements it over an FTDI adapter. Callers list adapters, open one with Init,
 * then send commands, move blocks or read samples. Most calls report success as a bool;
 * WriteBuffer returns a numeric code and readValue returns a byte.
 */
using System;
using System.Collections;

namespace XPressUSBCommunication
{
    /// <summary>
    /// Allowed values for sample input channel:
    /// 1: I 2: I 3(50) P 4 (750) P
    /// </summary>
    public enum SampleChannels
    {
        I10 = 0,
        I50 = 1,
        P20 = 2,
        P750 = 3
    }

    /// <summary>
    /// In PG1Communication, SetExpectedDevice sends one code for EK15 and a different code for
    /// every other class.
    /// </summary>
    public enum DeviceClasses
    {
        EK15 = 0,
        EK22 = 1,
        EK22Smart = 2,
        Akkupumpe = 3,
        AkkupumpeV2 = 4,
        EK50ML = 5
    }

    /// <summary>
    /// Interface for accessing the USB hardware.
    /// </summary>
    public interface IUSBCommunication
    {
        // Methods
        uint WriteBuffer(ref byte[] data_buffer, byte deviceid);
        bool SetExpectedDevice(DeviceClasses dc);

        bool SetSampleChannel(short sc);
        bool ListAvailableDevices(out string errmsg, out ArrayList devList);

        /// <summary>
        /// In PG1Communication, currentIndex is a position in the list that ListAvailableDevices
        /// fills.
        /// </summary>
        bool Init(uint currentIndex, string currentDev, out string errmsg);
        bool PassThru(bool on);
        bool GetBuffer(ref byte[] data_buffer);

        bool GetSatus();
        bool ReadSamples(ref byte[] samplebuffer, ref int samplecount);

        bool StartWriting();

        bool StartWriting(int startblock, int endblock);
        bool StartWriting(int startblock, int endblock, int aktBlock, int BlocksGesamt);

        bool WriteCommand(ref byte[] sbuffer, uint count, bool wait_ok);

        /// <summary>
        /// In PG1Communication this returns 0 when no reply arrives.
        /// </summary>
        byte readValue();

        void ResumeCommunication();
        void SuspendCommunication();

        //Neue Methoden für RTC
        bool SetRTC(UInt32 dtUnixTimeStamp, Byte timezoneID);
        bool SetRTCWithoutCheck(UInt32 dtUnixTimeStamp, Byte timezoneID);
        bool GetRTC(ref UInt32 dtUnixTimeStamp, ref Byte timezoneID);
        bool SetRTCServiceTime();
        bool SetRTCProjectTime();
        bool SetRTCTotalTime();
    }
}
