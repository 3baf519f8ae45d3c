/*
 * Tests PG1Communication against a device whose memory each test writes out before opening it.
 * Open writes that memory and calls Init on adapter 0. Checksum makes a block pass the per-half
 * sum check. The tests cover listing and opening, writing a block and reading it back into a
 * Smart, rejection of a bad checksum, and sample and value reads from the bytes after the 256-byte
 * block.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using EKClasses;
using XPressUSBCommunication;
using Xunit;

// Runs against stubs/ftd2xx, whose device reads its memory from device.bin in the working directory.
public class PG1CommunicationTests
{
    private static PG1Communication Open(byte[] memory)
    {
        File.WriteAllBytes("device.bin", memory);
        PG1Communication pg1 = new PG1Communication();
        string errmsg;
        // Init must come before any transfer, and the failure text is passed to Assert.True so it
        // shows when opening fails.
        Assert.True(pg1.Init(0, "", out errmsg), errmsg);
        return pg1;
    }

    // Sets the last byte of each 128-byte half so that the half sums to 0.
    private static void Checksum(byte[] block)
    {
        for (int half = 0; half < block.Length; half += 128)
        {
            byte sum = 0;
            for (int k = half; k < half + 127; k++)
                sum += block[k];
            // Example: if only byte 5 holds 7, the first 127 bytes sum to 7 and byte 127 becomes
            // 249, so the half sums to 256, which wraps to 0 in a byte.
            block[half + 127] = (byte)-sum;
        }
    }

    [Fact]
    public void ListsTheAdapterAndOpensOnlyItsIndex()
    {
        PG1Communication pg1 = new PG1Communication();
        string errmsg;
        ArrayList devList;
        Assert.True(pg1.ListAvailableDevices(out errmsg, out devList), errmsg);
        Assert.Equal(new object[] { "PG1 stand-in" }, devList.ToArray());
        // Only index 0 opens; index 1 fails with the port message followed by the driver status
        // name.
        Assert.False(pg1.Init(1, "", out errmsg));
        Assert.Equal("Failed To Open USB PortFT_DEVICE_NOT_FOUND", errmsg);
        Assert.True(pg1.Init(0, (string)devList[0], out errmsg));
        Assert.True(pg1.GetSatus());
    }

    [Fact]
    public void WrittenBlockIsReadBackIntoASmart()
    {
        PG1Communication pg1 = Open(new byte[256]);
        Smart smart = new Smart();
        smart.Alias = "Written";
        smart.PressTotal = 1234;
        byte[] block = smart.ToByteArray();
        // WriteBuffer is expected to set byte 118 to 4, so the checksum is computed with that
        // value and the byte is reset before writing.
        block[118] = 4;
        Checksum(block);
        block[118] = 0;
        Assert.True(pg1.SetExpectedDevice(DeviceClasses.EK22Smart));
        Assert.Equal(0u, pg1.WriteBuffer(ref block, PG1Communication.EK22SMART_ID));
        Assert.Equal(4, block[118]);

        byte[] read = new byte[256];
        Assert.True(pg1.GetBuffer(ref read));
        Assert.Equal(block, read);
        Smart device = new Smart();
        device.FillFromBuffer(read);
        Assert.Equal("Written", device.Alias);
        Assert.Equal(1234u, device.PressTotal);
    }

    [Fact]
    public void GetBufferChecksTheBlock()
    {
        byte[] block = new byte[256];
        block[5] = 7;
        Checksum(block);
        PG1Communication pg1 = Open(block);
        byte[] read = new byte[256];
        read[200] = 0xFF;
        // With byte 118 at 0 the read succeeds and byte 5 takes the device's 7, while byte 200
        // keeps the 0xFF placed there beforehand.
        Assert.True(pg1.GetBuffer(ref read));
        Assert.Equal(7, read[5]);
        Assert.Equal(0xFF, read[200]);

        block[118] = 4;
        block[200] = 1;
        Checksum(block);
        // Changing byte 200 after the checksum leaves the second half summing to 1, so GetBuffer
        // must reject the block.
        block[200] = 2;
        pg1 = Open(block);
        Assert.False(pg1.GetBuffer(ref read));
    }

    [Fact]
    public void SampleChannelSendsTheMeasurements()
    {
        byte[] memory = new byte[259];
        // Bytes from 256 on are what channel 1 sends after the 256-byte block.
        memory[256] = 5;
        memory[257] = 6;
        memory[258] = 7;
        PG1Communication pg1 = Open(memory);
        Assert.True(pg1.SetSampleChannel(1));
        byte[] samples = new byte[30000];
        int samplecount = 1;
        pg1.ReadSamples(ref samples, ref samplecount);
        Assert.Equal(4, samplecount);
        Assert.Equal(new byte[] { 0, 5, 6, 7 }, samples[..4]);

        // A 0 byte ends the transfer at once, without the 2 s wait.
        memory[258] = 0;
        pg1 = Open(memory);
        Assert.True(pg1.SetSampleChannel(1));
        samplecount = 0;
        Stopwatch watch = Stopwatch.StartNew();
        pg1.ReadSamples(ref samples, ref samplecount);
        Assert.True(watch.ElapsedMilliseconds < 1000);
        Assert.Equal(3, samplecount);

        // More than the buffer holds: the transfer stops at its end with a 0 byte.
        memory = new byte[256 + 30005];
        Array.Fill(memory, (byte)1, 256, 30005);
        pg1 = Open(memory);
        Assert.True(pg1.SetSampleChannel(1));
        samplecount = 0;
        pg1.ReadSamples(ref samples, ref samplecount);
        // Of the 30005 bytes sent, 29997 are counted and the byte after them is 0.
        Assert.Equal(29997, samplecount);
        Assert.Equal(0, samples[29997]);

        memory = new byte[258];
        memory[256] = 9;
        memory[257] = 42;
        pg1 = Open(memory);
        Assert.True(pg1.SetSampleChannel(4));
        // On channel 4, readValue gives byte 257, not the 9 in byte 256.
        Assert.Equal(42, pg1.readValue());
    }
}
