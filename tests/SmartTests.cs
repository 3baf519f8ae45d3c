/*
 * Checks how Smart decodes and encodes a 256-byte settings block. Put writes big-endian counters
 * into a block, and Fill decodes a block into a new Smart. The tests cover text, dates and
 * counters, date fallbacks, pressure statistics, energy and operating hours, minimum-pressure
 * buckets, sensor conversions, the MinPressureValue override, the ToByteArray round trip and XML
 * serialization.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using EKClasses;
using Xunit;

public class SmartTests
{
    /// <summary>
    /// Writes the high byte first, the order that EK.BigToLittle turns back into a uint; 0x01020304
    /// at offset 80 becomes bytes 1, 2, 3, 4 at offsets 80 to 83.
    /// </summary>
    private static void Put(byte[] block, int offset, uint value)
    {
        block[offset] = (byte)(value >> 24);
        block[offset + 1] = (byte)(value >> 16);
        block[offset + 2] = (byte)(value >> 8);
        block[offset + 3] = (byte)value;
    }

    private static Smart Fill(byte[] block)
    {
        Smart smart = new Smart();
        smart.FillFromBuffer(block);
        return smart;
    }

    [Fact]
    public void FillFromBufferReadsAliasDatesAndCounters()
    {
        byte[] block = new byte[256];
        // The alias has spaces on both sides, and the expected value shows that they are trimmed.
        Encoding.ASCII.GetBytes("  Press 7 ", 0, 10, block, 48);
        // Dates are six ASCII digits for day, month and year: 150320 decodes to 15 March 2020 and
        // 010215 to 1 February 2015.
        Encoding.ASCII.GetBytes("150320", 0, 6, block, 16);
        Encoding.ASCII.GetBytes("010215", 0, 6, block, 249);
        Put(block, 80, 0x01020304);
        Put(block, 84, 70000);
        Put(block, 96, 123456789);
        Smart smart = Fill(block);
        Assert.Equal("Press 7", smart.Alias);
        Assert.Equal(new DateTime(2020, 3, 15), smart.Maint_date);
        Assert.Equal(new DateTime(2015, 2, 1), smart.Prod_date);
        Assert.Equal(0x01020304u, smart.Pressmax);
        Assert.Equal(70000u, smart.PressDelta);
        Assert.Equal(123456789u, smart.PressTotal);
    }

    [Fact]
    public void FillFromBufferFallsBackOnDatesThatAreNotDigits()
    {
        byte[] block = new byte[256];
        Encoding.ASCII.GetBytes("ab0320", 0, 6, block, 16);
        // A maintenance date containing letters falls back to the current time, so it is checked
        // against a range taken around the call; the production bytes, left at 0, give 1 January
        // 2009.
        DateTime before = DateTime.Now;
        Smart smart = Fill(block);
        Assert.InRange(smart.Maint_date, before, DateTime.Now);
        Assert.Equal(new DateTime(2009, 1, 1), smart.Prod_date);
    }

    [Fact]
    public void FillFromBufferWorksOutThePressureStatistics()
    {
        byte[] block = new byte[256];
        block[155] = 25;
        block[157] = 224;
        // Without a sample count, the values in bytes 155 and 157 give no maximum delta.
        Assert.Equal(0, Fill(block).P_statistic_max_delta);

        block[154] = 2;
        // The sum goes in bytes 149 to 152 and the count in byte 154, so two samples summing to
        // 250 average 125 AD units.
        Put(block, 149, 2 * 125);
        Put(block, 160, 2 * 125 * 125 + 2 * 100);
        Smart smart = Fill(block);
        Assert.Equal(0, smart.P_statistic_min_delta);
        Assert.Equal(376.9f, smart.P_statistic_mean_delta);
        Assert.Equal(750, smart.P_statistic_max_delta);
        Assert.Equal(37.7f, smart.P_statistic_stdabw_delta);

        // Byte 239 extends the count only when byte 247 is 1.
        block[154] = 1;
        block[239] = 1;
        // With byte 247 at 1, byte 239 adds 65536 to the count, so 65537 samples summing to 65537
        // × 125 give the same mean as before; with byte 247 at 0 the mean differs.
        Put(block, 149, 65537 * 125);
        Assert.NotEqual(376.9f, Fill(block).P_statistic_mean_delta);
        block[247] = 1;
        Assert.Equal(376.9f, Fill(block).P_statistic_mean_delta);
    }

    [Fact]
    public void FillFromBufferDerivesEnergyAndHours()
    {
        byte[] block = new byte[256];
        block[1] = 100;
        block[34] = 10;
        Put(block, 104, 1000000);
        Put(block, 100, 360000);
        Smart smart = Fill(block);
        Assert.Equal(19.17f, smart.EnergieTotal, 0.01f);
        Assert.Equal(1.0f, smart.Betriebsstd_Total);
    }

    [Fact]
    public void FillFromBufferReadsMinPressureBucketsAndMotorAsValve()
    {
        byte[] block = new byte[256];
        block[176] = 1;
        block[177] = 2;
        block[186] = 224;
        block[219] = 3;
        block[215] = 2;
        Smart smart = Fill(block);
        // Bytes 176 and 177 form the count high byte first, 1 × 256 + 2 = 258, and byte 219 is
        // ignored while byte 247 is 0.
        Assert.Equal(258u, smart.MinPNotReachedCounterMotor[0]);
        Assert.Equal(750, smart.MinPNotReachedMotorPressure[0]);
        Assert.Equal(0, smart.MinPNotReachedMotorPressure[1]);
        Assert.Equal(0, smart.MotorAsValve);

        block[247] = 1;
        block[215] = 1;
        smart = Fill(block);
        // With byte 247 at 1, byte 219 becomes the third byte of the count: 3 × 65536 + 258.
        Assert.Equal(3u * 65536 + 258, smart.MinPNotReachedCounterMotor[0]);
        Assert.Equal(1, smart.MotorAsValve);
    }

    [Fact]
    public void ConversionsRoundTripEachSensor()
    {
        Smart smart = new Smart();
        Assert.Equal(10f, smart.ADValueToI10A(smart.I10AToADValue(10m)), 0.001f);
        Assert.Equal(50f, smart.ADValueToI50A(smart.I50AToADValue(50m)), 0.001f);
        // 12 V converts to 99, which converts back to about 11.96, so this sensor does not
        // round-trip exactly.
        Assert.Equal(99, smart.UToADValue(12m));
        Assert.Equal(11.96f, smart.ADValueToU(99), 0.01f);
        Assert.Equal(224, smart.P750BarToADValue(750m));
        Assert.Equal(750f, smart.ADValueToP750Bar((byte)224));
        Assert.Equal(898, smart.P750BarToADValue10Bit(750m));
        Assert.Equal(750f, smart.ADValueToP750Bar10Bit(898));
        Assert.Equal(39, smart.P20BarToADValue(20m));
        Assert.Equal(20f, smart.ADValueToP20Bar(39));
        // Without the offset only the scale applies.
        Assert.Equal(37.7f, smart.ADValueToP750Bar(10.0, false));
        Assert.Equal(92, smart.P20BarToADValue(10m, false));
    }

    [Fact]
    public void MinPressureValueIsDerivedUntilSet()
    {
        Smart smart = new Smart();
        smart.MinPressure = 224;
        Assert.Equal(750f, smart.MinPressureValue);
        smart.MinPressureValue = 5f;
        Assert.Equal(5f, smart.MinPressureValue);
        // NaN clears the override, and the value is derived from MinPressure again.
        smart.MinPressureValue = float.NaN;
        Assert.Equal(750f, smart.MinPressureValue);
    }

    [Fact]
    public void ToByteArrayIsReadBackByFillFromBuffer()
    {
        Smart smart = new Smart();
        smart.Alias = "EK22 Smart";
        smart.PressDelta = 4711;
        smart.PressTotal = 0x12345678;
        // The alias and both counters round-trip through offsets 48, 84 and 96.
        Smart copy = Fill(smart.ToByteArray());
        Assert.Equal("EK22 Smart", copy.Alias);
        Assert.Equal(4711u, copy.PressDelta);
        Assert.Equal(0x12345678u, copy.PressTotal);
    }

    [Fact]
    public void XmlSerializerSavesAndLoadsASmart()
    {
        byte[] block = new byte[256];
        block[1] = 100;
        block[34] = 10;
        block[177] = 9;
        Put(block, 100, 360000);
        Put(block, 104, 1000000);
        Smart smart = Fill(block);
        smart.Alias = "Xml";
        XmlSerializer serializer = new XmlSerializer(typeof(Smart));
        StringWriter writer = new StringWriter();
        serializer.Serialize(writer, smart);
        string xml = writer.ToString();
        Assert.Contains("<Betriebsstd_Total>1</Betriebsstd_Total>", xml);
        // EnergieTotal is left out of the XML while Betriebsstd_Total is written, and the counter
        // from byte 177 survives the load.
        Assert.DoesNotContain("EnergieTotal", xml);

        Smart loaded = (Smart)serializer.Deserialize(new StringReader(xml));
        Assert.Equal("Xml", loaded.Alias);
        Assert.Equal(1.0f, loaded.Betriebsstd_Total);
        Assert.Equal(9u, loaded.MinPNotReachedCounterMotor[0]);
    }
}
