using System;
using System.Text;
using System.Globalization;
using System.Xml.Serialization;


namespace EKClasses
{
    /// <summary>
    /// Speicher alle Einstellungen eines Smart Ger√§tes
    /// </summary>
    public class Smart : EK
    {
        [XmlIgnore]
        private float prog1PMax;
        [XmlIgnore]
        private float prog2PMax;
        [XmlIgnore]
        private float prog3PMax;

        public override DeviceType DevType
        {
            get { return DeviceType.SMART; }
        }

        private byte iref;

        [XmlIgnore]
        public float Prog1PMax
        {
            get
            {
                return prog1PMax;
            }

            set
            {
                prog1PMax = value;
            }
        }

        [XmlIgnore]
        public float Prog2PMax
        {
            get
            {
                return prog2PMax;
            }

            set
            {
                prog2PMax = value;
            }
        }

        [XmlIgnore]
        public float Prog3PMax
        {
            get
            {
                return prog3PMax;
            }

            set
            {
                prog3PMax = value;
            }
        }


        public string DateNowEN
        {
            // Reads the current time on every call, so the value is never stored. Month names
            // follow the culture.
            get { return DateTime.Now.ToString("dd. MMMM yyyy", new CultureInfo("en-US")); }
        }

        public string DateNowES
        {
            get { return DateTime.Now.ToString("dd. MMMM yyyy", new CultureInfo("es-ES")); }
        }

        public string DateNowFR
        {
            get { return DateTime.Now.ToString("dd. MMMM yyyy", new CultureInfo("fr-FR")); }
        }

        public string DateNowDE
        {
            get { return DateTime.Now.ToString("dd. MMMM yyyy", new CultureInfo("de-DE")); }
        }

        private string hint;
        /**
* String for the hint
* @return
*/
        public string Hinweis
        {
            get { return hint; }
            set { hint = value; }
        }
        /**
        * Getter for the Iref
        * @return
        */
        public byte Iref { get { return iref; } set { iref = value; } }
        private byte iref2;
        /**
         * Getter for the Iref2
         * @return
         */
        public byte Iref2 { get { return iref2; } set { iref2 = value; } }
        private byte uref;
        /**
         * Getter for the Uref
         * @return
         */
        public byte Uref { get { return uref; } set { uref = value; } }
        private byte pref;
        /**
         * Getter for the Pref
         * @return
         */
        public byte Pref { get { return pref; } set { pref = value; } }
        private byte pref2;
        /**
         * Getter for the Pref2
         * @return
         */
        public byte Pref2 { get { return pref2; } set { pref2 = value; } }
        private byte fuse;
        /**
         * Getter for the fuse
         * @return
         */
        public byte FuseAD { get { return fuse; } set { fuse = value; } }
        private byte fusecount;
        /**
         * Getter for the fuse count
         * @return
         */
        public byte Fusecount { get { return fusecount; } set { fusecount = value; } }
        private byte iborder;
        /**
         * Gettet for the iborder
         * @return
         */
        public byte IborderAD { get { return iborder; } set { iborder = value; } }
        private byte iborder2;
        /**
         * Getter for the Iborder2
         * @return
         */
        public byte Iborder2AD { get { return iborder2; } set { iborder2 = value; } }
        private short sampledelay;
        /**
         * Getter for the sampling rate in milliseconds
         * @return
         */
        public short Sampledelay { get { return sampledelay; } set { sampledelay = value; } }
        private short presample;
        /**
         * Getter for the Proeprty presample
         * @return
         */
        public short Presample { get { return presample; } set { presample = value; } }

        private byte zerogap;
        /**
         * Getter for the Zerogap property
         * @return
         */
        public byte Zerogap
        {
            get { return zerogap; }
            set { zerogap = value; }
        }

        private short lowgap;
        /**
         * Getter for the lowgap
         * @return
         */
        public short Lowgap { get { return lowgap; } set { lowgap = value; } }
        private byte bonus;

        public byte Bonus { get { return bonus; } set { bonus = value; } }

        private byte presslimit;
        /**
         * Getter for the Presslimit
         * @return
         */
        public byte Presslimit
        {
            get { return presslimit; }
            set { presslimit = value; }
        }

        private byte idleshut;
        /**
         * Getter for the idleshut property
         * @return
         */
        public byte Idleshut { get { return idleshut; } set { idleshut = value; } }
        private byte idleoffset;
        /**
         * Getter for the idleoffset property
         * @return
         */
        public byte Idleoffset { get { return idleoffset; } set { idleoffset = value; } }
        private byte calibmax;
        /**
         * Getter for the calibmax property
         * @return
         */
        public byte Calibmax { get { return calibmax; } set { calibmax = value; } }

        private byte calibmin;
        /**
         * Getter for the calibmin property
         * @return
         */
        public byte Calibmin { get { return calibmin; } set { calibmin = value; } }
        private byte tempmin;
        /**
         * Getter for the tempmin property
         * @return
         */
        public byte Tempmin { get { return tempmin; } set { tempmin = value; } }
        private byte tempmax;
        /**
         * Getter for the tempmax property
         * @return
         */
        public byte Tempmax { get { return tempmax; } set { tempmax = value; } }
        private byte tempmax2;
        /**
         * Getter for the tempmax2 property
         * @return
         */
        public byte Tempmax2 { get { return tempmax2; } set { tempmax2 = value; } }
        private uint pressmax;
        /**
         * Getter for the Pressmax property
         * @return
         */
        public uint Pressmax1 { get { return pressmax; } set { pressmax = value; } }

        /// <summary>
        /// Shares its field with Pressmax1, so setting either one changes both. FillFromBuffer
        /// writes through this one.
        /// </summary>
        public uint Pressmax { get { return Pressmax1; } set { Pressmax1 = value; } }

        private short lowerLimit;
        /**
         * GEtter for the lowerLimit
         * @return
         */
        public short LowerLimit { get { return lowerLimit; } set { lowerLimit = value; } }
        private short upperLimit;
        /**
         * Getter fot the upperlimit
         * @return
         */
        public short UpperLimit { get { return upperLimit; } set { upperLimit = value; } }
        private byte enableLEDSwitch;
        /**
         * Getter f√ºr enableledswitch property
         * @return
         */
        public byte EnableLEDSwitch
        {
            get { return enableLEDSwitch; }
            set { enableLEDSwitch = value; }
        }
        private byte ventil_timeout;
        /**
         * Getter fo the ventil timeout
         * @return
         */
        public byte Ventil_timeout
        {
            get { return ventil_timeout; }
            set { ventil_timeout = value; }
        }
        private byte minPressure;
        /**
         * Getter fot the minpressure property
         * @return
         */
        public byte MinPressure
        {
            get { return minPressure; }
            set { minPressure = value; }
        }
        private byte akkuEmpty;
        /**
         * Getter for the akkuempty property
         * @return
         */
        public byte AkkuEmpty
        {
            get { return akkuEmpty; }
            set { akkuEmpty = value; }
        }
        private byte akkuStopp;
        /**
         * Getter for the akkustopp property
         * @return
         */
        public byte AkkuStopp
        {
            get { return akkuStopp; }
            set { akkuStopp = value; }
        }
        private byte akkuSampleStopp;
        /**
         * Getter fot the akkusamplestopp property
         * @return
         */
        public byte AkkuSampleStopp
        {
            get { return akkuSampleStopp; }
            set { akkuSampleStopp = value; }
        }
        private byte akkuSampleStoppCount;
        /**
         * Getter for the akkusamplestoppcount property
         * @return
         */
        public byte AkkuSampleStoppCount
        {
            get { return akkuSampleStoppCount; }
            set { akkuSampleStoppCount = value; }
        }
        private byte spotLed;
        /**
         * Getter for the spotled property
         * @return
         */
        public byte SpotLed { get { return spotLed; } set { spotLed = value; } }
        private byte spotLedExtended;
        /**
         * Getter for the spotledextended property
         * @return
         */
        public byte SpotLedExtended
        {
            get { return spotLedExtended; }
            set { spotLedExtended = value; }
        }
        private byte shutoffPressure;
        /**
         * Getter for the shutoffpressure property
         * @return
         */
        public byte ShutoffPressure
        {
            get { return shutoffPressure; }
            set { shutoffPressure = value; }
        }
        private byte offsetLo;
        /**
         * Getter for the Offsetlow property
         * @return
         */
        public byte OffsetLo
        {
            get { return offsetLo; }
            set { offsetLo = value; }
        }
        private byte autoShutoff;
        /**
         * Getter f√ºr the autoshutoff property
         * @return
         */
        public byte AutoShutoff
        {
            get { return autoShutoff; }
            set { autoShutoff = value; }
        }



        private byte shutoffMotorDelay;
        /**
         * Getter fot the shutoffmotordelay property
         * @return
         */
        public byte ShutoffMotorDelay
        {
            get { return shutoffMotorDelay; }
            set { shutoffMotorDelay = value; }
        }

        private byte device;
        /**
         * Getter for the device property
         * @return
         */
        public byte Device { get { return device; } set { device = value; } }
        /**
         * Gtter for the aud gradient sum value
         * @return
         */

        private byte gradientSum;
        public byte GradientSum
        {
            get { return gradientSum; }
            set { gradientSum = value; }
        }

        private byte gradientCount;
        /**
         * Getter for the gradientcount property
         * @return
         */
        public byte GradientCount
        {
            get { return gradientCount; }
            set { gradientCount = value; }
        }
        private byte gradientRepeat;
        /**
         * Getter for the gradientRepeat property
         * @return
         */
        public byte GradientRepeat
        {
            get { return gradientRepeat; }
            set { gradientRepeat = value; }
        }

        private byte rd1time;
        /**
         * Getter for the rd1time property
         * @return
         */
        public byte Rd1time { get { return rd1time; } set { rd1time = value; } }
        private byte rd1pressure;
        /**
         * Getter for the rd1pressure property
         * @return
         */
        public byte Rd1pressure { get { return rd1pressure; } set { rd1pressure = value; } }

        private byte delayReaction;
        /**
         * Getter for the delay reaction property
         * @return
         */
        public byte DelayReaction { get { return delayReaction; } set { delayReaction = value; } }

        private byte rls;
        /**
         * Getter for the rls property
         * @return
         */
        public byte RLS { get { return rls; } set { rls = value; } }

        private byte spotLEDToggleEnable;
        /**
         * Getter f√ºr the spotLEDToggleEnable
         * @return
         */
        public byte SpotLEDToggleEnable
        {
            get { return spotLEDToggleEnable; }
            set { spotLEDToggleEnable = value; }
        }

        private byte smartDeviceType;
        /**
         * Getter for the smartdevice type property
         * @return
         */
        public byte SmartDeviceType
        {
            get { return smartDeviceType; }
            set { smartDeviceType = value; }
        }

        private byte ventil;
        /**
         * Getter for the ventil property
         * @return
         */
        public byte Ventil { get { return ventil; } set { ventil = value; } }

        private byte maxRunbackTime;
        /**
         * Getter for the maxRunbacktime property
         * @return
         */
        public byte MaxRunbackTime
        {
            get { return maxRunbackTime; }
            set { maxRunbackTime = value; }
        }
        private byte algo2maxPressure;
        /**
         * Getter for the algo2maxpressure property
         * @return
         */
        public byte Algo2maxPressure
        {
            get { return algo2maxPressure; }
            set { algo2maxPressure = value; }
        }
        private byte shutoffBRestart;
        /**
         * Getter for the shutoffBrestart property
         * @return
         */
        public byte ShutoffBRestart
        {
            get { return shutoffBRestart; }
            set { shutoffBRestart = value; }
        }
        public byte Shutoff4CurrentCons;
        private byte maxFalsePressing;
        /**
         * Getter for the maxFalsePressing property
         * @return
         */
        public byte MaxFalsePressing
        {
            get { return maxFalsePressing; }
            set { maxFalsePressing = value; }
        }
        private byte pressMeanValCount;
        /**
         * Getter for the pressMeanValCount property
         * @return
         */
        public byte PressMeanValCount
        {
            get { return pressMeanValCount; }
            set { pressMeanValCount = value; }
        }
        private DateTime maint_date;
        /**
         * Getter for the maintanance date property
         * @return
         */
        public DateTime Maint_date
        {
            get { return maint_date; }
            set { maint_date = value; }
        }
        private DateTime prod_date;
        /**
         * Getter for the production date
         * @return
         */
        public DateTime Prod_date { get { return prod_date; } set { prod_date = value; } }



        /// <summary>
        /// Read-only, so XmlSerializer leaves it out. It exposes the production date as ticks.
        /// </summary>
        public long Prod_date_ticks
        {
            get { return prod_date.Ticks; }
        }

        private byte motorAsValve;
        /**
         * Getter for the property motorAsValve
         * @return
         */
        public byte MotorAsValve
        {
            get { return motorAsValve; }
            set { motorAsValve = value; }
        }

        private byte valveAlwaysOn;
        /**
         * Getter for the valveAlwaysON properter
         * @return
         */
        public byte ValveAlwaysOn
        {
            get { return valveAlwaysOn; }
            set { valveAlwaysOn = value; }
        }

        private ushort berstDruck;
        /**
         * Getter for the property berstDruck
         * @return
         */
        public ushort BerstDruck
        {
            get { return berstDruck; }
            set { berstDruck = value; }
        }

        public ushort RTCServiceIntervalInDays;
        public byte RTCBonusInDays;
        public byte RTCDayCounterStartAfterCrimps;

        public ushort RD4Abschaltdruck1;
        public ushort RD4Abschaltdruck2;
        public ushort RD4MotorAbschaltdruck;
        public byte RD4Haltezeit1;
        public byte RD4Haltezeit2;

        /**
         * Prozedere to convert the a/d value to ampere for A1
         * @param advalue
         * @return
         */
        public float ADValueToI10A(byte advalue)
        {
            // 0.0495049505 is 10 / 202, the reverse of I10AToADValue. Step 202 reads as 10 A and
            // the top step 255 as about 12.62 A.
            return (float)(0.04950495049504951 * advalue);
        }

        /**
         * Prozedere used to convert a/d value to ampere for A2
         * @param advalue
         * @return
         */
        public float ADValueToI50A(byte advalue)
        {
            // 0.2659574468 is 50 / 188, the reverse of I50AToADValue. Step 188 reads as 50 A and
            // 255 as about 67.8 A.
            return (float)(0.26595744680851063 * advalue);
        }

        /**
         * Prozedure to convert the ampere to ad value for A1
         * @param i10A
         * @return
         */
        public byte I10AToADValue(decimal i10A)
        {
            // Only currents from 0 to about 12.6 A land in the byte range. Math.Round rounds
            // halves to even.
            return (byte)Math.Round(((double)i10A) * 202 / 10);
        }

        /**
         * Prozedere to convert the ampere to ad value for A2
         * @param i50A
         * @return
         */
        public byte I50AToADValue(decimal i50A)
        {
            // Only currents from 0 to about 67.8 A land in the byte range.
            return (byte)Math.Round(((double)i50A) * 188 / 50);
        }

        /**
         * Prozedere to convert the input voltage to ad value
         * @param u
         * @return
         */
        public byte UToADValue(decimal u)
        {
            // 0.10714 × 77.2727 ≈ 8.279, the same factor ADValueToU divides by. For example, 12 V
            // gives round(99.35) = 99, and 99 reads back as about 11.96 V.
            return (byte)Math.Round(((double)u) * 0.10714 * 77.2727);
        }

        /**
         * Prozedere to convert the a/d value to the input voltage
         * @param advalue
         * @return
         */
        public float ADValueToU(byte advalue)
        {
            return advalue / 8.278996f;
        }

        /**
         * Prozedere to convert the a/d value to a pressure value in bar for the 750 bar sensor
         * @param advalue
         * @return
         */
        public float ADValueToP750Bar(byte advalue)
        {
            // 3.7688442211 is 750 / 199, with the zero point at step 25. Step 25 reads as 0 bar,
            // 224 as 750 bar and 255 as about 866.8 bar, and steps below 25 give negative
            // pressures. Results are rounded to one decimal.
            return (float)Math.Round(3.7688442211055277 * (advalue - 25), 1);
        }

        /**
         * Prozedere to convert the a/d value to a pressure value in bar for the 750 bar sensor
         * @param advalue
         * @return
         */
        public float ADValueToP750Bar10Bit(short advalue)
        {
            // In the 10-bit variant, 0.9398496241 is 750 / 798 with the zero point at step 100.
            // Step 100 reads as 0 bar and 898 as 750 bar.
            return (float)Math.Round(0.9398496240601504 * (advalue - 100), 1);
        }

        /**
         * Prozedere to convert the a/d value to a pressure value in bar for the 750 bar sensor
         * @param advalue
         * @return
         */
        public float ADValueToP750Bar(double advalue)
        {
            // Uses the same scale as the byte overload, for fractional readings such as the mean
            // of many samples.
            return (float)Math.Round(3.7688442211055277 * (((float)advalue) - 25), 1);
        }

        /**
         * Proedere to convert the a/d value to a pressure value in bar for the 750 bar sensor
         * @param advalue
         * @param offset
         * @return
         */
        public float ADValueToP750Bar(double advalue, bool offset)
        {
            // Without the offset the reading is treated as a difference in steps and only scaled:
            // 10 steps give 37.7 bar.
            if (!offset)
                return (float)Math.Round(3.7688442211055277 * ((float)advalue), 1);
            else
                return ADValueToP750Bar(advalue);
        }

        /**
         * Prozedere to convert the a/d value to pressure value in bar for the 20 bar sensor
         * @param advalue
         * @return
         */
        public float ADValueToP20Bar(byte advalue)
        {
            // The 20 bar reading falls as pressure rises. −0.1081081 is −20 / 185, with zero at
            // step 224, so 224 reads as 0 bar and 39 as 20 bar. Steps above 224 give negative
            // pressures.
            return (float)Math.Round(-0.10810810810810811 * (advalue - 224), 1);
        }

        /**
         * Prozedere to convert the a/d value to pressure value in bar for the 20 bar sensor
         * @param advalue
         * @param offset
         * @return
         */
        public float ADValueToP20Bar(byte advalue, bool offset)
        {
            if (!offset)
            {
                // Without the offset, the same 185 steps per 20 bar are applied as a plain rising
                // scale in decimal: 92 steps give 9.9 bar.
                return (float)Math.Round(advalue / 9.25m, 1);
            }
            else
                return ADValueToP20Bar(advalue);
        }

        /**
         * Prozedere to convert pressure value in bar of the 750 bar sensor to a ad value
         * @param p750
         * @return
         */
        public byte P750BarToADValue(decimal p750)
        {
            // This is the reverse of ADValueToP750Bar, so 750 bar gives 224. Pressures above about
            // 866.8 bar or below about −94.2 bar fall outside the byte range.
            return (byte)Math.Round(((double)p750) * 199 / 750 + 25);
        }

        /**
         * Prozedere to convert pressure value in bar of the 750 bar sensor to a ad value
         * @param p750
         * @return
         */
        public short P750BarToADValue10Bit(decimal p750)
        {
            // This is the reverse of ADValueToP750Bar10Bit, so 750 bar gives 898.
            return (short)Math.Round(((double)p750) * 798 / 750 + 100);
        }

        /**
         * Prozedere to convert pressure value in bar of the 20 bar sensor to a ad value
         * @param p20
         * @return
         */
        public byte P20BarToADValue(decimal p20)
        {
            // This is the reverse of ADValueToP20Bar, so 0 bar gives 224 and 20 bar gives 39.
            return (byte)Math.Round(((double)p20) * -185 / 20 + 224);
        }

        /**
         * Prozedere to convert pressure value in bar of the 20 bar sensor to a ad value
         * @param p20
         * @param offset
         * @return
         */
        public byte P20BarToADValue(decimal p20, bool offset)
        {
            // Decimal rounding to 0 places rounds halves to even. So 10 bar gives 92.5, is stored
            // as 92, and reads back as 9.9 bar.
            if (!offset)
                return (byte)Math.Round(p20 * 925 / 100, 0);
            else
                return this.P20BarToADValue(p20);

        }

        /**
         * formats the productiondate to a string for the english locale  
         * @return
         */
        public string ProdDateEN
        {
            get
            {
                // All eight date properties use the pattern "dd. MMMM yyyy", with the month name
                // spelled in the culture's language. A new CultureInfo is built on every read.
                return prod_date.ToString("dd. MMMM yyyy", new CultureInfo("en-US"));
            }
        }
        /**
         * formats the maintanancedate to a string for the english local
         * @return
         */
        public string MaintDateEN
        {
            get
            {

                return maint_date.ToString("dd. MMMM yyyy", new CultureInfo("en-US"));
            }
        }
        /**
         * formats the produciotndate to a string for the french local
         * @return
         */
        public string ProdDateFR
        {
            get
            {
                return prod_date.ToString("dd. MMMM yyyy", new CultureInfo("fr-FR"));

            }
        }
        /**
         * formats the maintanancedate to a string for the french local
         * @return
         */
        public string MaintDateFR
        {
            get
            {
                return maint_date.ToString("dd. MMMM yyyy", new CultureInfo("fr-FR"));
            }
        }
        /**
         * formats the productiondate to a string for the spanish local
         * @return
         */
        public string ProdDateES
        {
            get
            {
                return prod_date.ToString("dd. MMMM yyyy", new CultureInfo("es-ES"));
            }
        }
        /**
         * formats the maintanancedata to a string for the spanish local
         * @return
         */
        public string MaintDateES
        {
            get
            {
                return maint_date.ToString("dd. MMMM yyyy", new CultureInfo("es-ES"));
            }
        }
        /**
        * formats the productiondate to a string for the de local
        * @return
        */
        public string ProdDateDE
        {
            get
            {
                return prod_date.ToString("dd. MMMM yyyy", new CultureInfo("de-DE"));
            }
        }
        /**
         * formats the maintanancedate to a string for the de local
         * @return
         */
        public string MaintDateDE
        {
            get
            {
                return maint_date.ToString("dd. MMMM yyyy", new CultureInfo("de-DE"));
            }
        }
        /**
  * Transfers all properties to the coresponding bytes
  */
        public override byte[] ToByteArray()
        {
            // Returns only what the base class builds; none of the settings held in this class are
            // added.
            return base.ToByteArray();
        }

        /// <summary>
        /// Funktion um alle Eigenschaften aus einem Geraete Bytearray zu fuellen
        /// </summary>
        /// <param name="w_buffer">Buffer ausgelesen aus dem Geraet</param>
        public void FillFromBuffer(byte[] w_buffer)
        {
            // The buffer must hold at least 255 bytes, because the production date is read from
            // bytes 249 to 254; a shorter or null buffer throws. The alias comes from the 32 ASCII
            // bytes at offset 48. NUL characters, including the unused 33rd array slot, become
            // spaces and are then trimmed off.
            Encoding _ascii = Encoding.ASCII;
            char[] _chars = new char[33];
            _ascii.GetChars(w_buffer, 48, 32, _chars, 0);
            this.Alias = new string(_chars);
            this.Alias = Alias.Replace((char)0, (char)32);
            this.Alias = Alias.Trim();


            //Wartungsdatum auslesen

            _chars = new char[7];
            _ascii.GetChars(w_buffer, 16, 6, _chars, 0);
            string _date = new string(_chars, 0, 6);
            DateTime _wDate;
            try
            {
                // The pattern "ddMMyy" needs exactly six digits from bytes 16 to 21, and anything
                // else throws. On failure the maintenance date falls back to the current date and
                // time of the read.
                _wDate = System.DateTime.ParseExact(_date, "ddMMyy", CultureInfo.InvariantCulture);
            }
            catch
            {
                _wDate = System.DateTime.Now;
            }
            this.maint_date = _wDate;

            //Produktionsdatum auslesen
            _chars = new char[7];
            _ascii.GetChars(w_buffer, 249, 6, _chars, 0);
            _date = new string(_chars, 0, 6);
            try
            {

                // On a parse failure the production date becomes a fixed fallback date, and the
                // finally block assigns whichever value ended up in _wDate. The culture's calendar
                // decides the century of the two-digit year.
                _wDate = System.DateTime.ParseExact(_date, "ddMMyy", new CultureInfo("de-DE"));
            }
            catch
            {
                _wDate = new DateTime(2009, 01, 01);
            }
            finally
            {
                this.prod_date = _wDate;
            }




            // Four-byte counters are read with BitConverter, which uses the machine's byte order,
            // and then passed through BigToLittle. Pressmax comes from offset 80, the delta
            // counters from 84 to 95 and the totals from 96 to 107.
            this.PressDelta = this.BigToLittle(BitConverter.ToUInt32(w_buffer, 84));
            this.PressTotal = this.BigToLittle(BitConverter.ToUInt32(w_buffer, 96));
            this.SampleDelta = BigToLittle(BitConverter.ToUInt32(w_buffer, 88));
            this.SampleTotal = BigToLittle(BitConverter.ToUInt32(w_buffer, 100));
            this.Pressmax = this.BigToLittle(BitConverter.ToUInt32(w_buffer, 80));
            this.FuseAD = w_buffer[9];
            this.Fusecount = w_buffer[10];
            this.Bonus = w_buffer[41];
            // Two-byte values are stored high byte first, so bytes 1 and 44 give 300. The cast to
            // short turns anything above 32767 negative.
            this.Presample = (short)(w_buffer[36] * 256 + w_buffer[37]);
            this.IborderAD = w_buffer[32];
            this.Iborder2AD = w_buffer[33];
            this.Zerogap = w_buffer[38];
            this.Lowgap = (short)(w_buffer[39] * 256 + w_buffer[40]);
            this.idleshut = w_buffer[43];
            this.Pref = w_buffer[128];
            this.Pref2 = w_buffer[129];
            this.Iref = w_buffer[1];
            this.Uref = w_buffer[2];
            this.Iref2 = w_buffer[3];

            // The number of pressings behind these statistics is a 16-bit value in bytes 153 and
            // 154, high byte first. When byte 247 is 1 and byte 239 is below 255, byte 239
            // supplies bits 16 to 23. For example, bytes 2, 1 and 0 give 2 × 65536 + 256 = 131328.
            uint _minCounted = w_buffer[153] * 256u + w_buffer[154];
            if ((w_buffer[239] < 255) && w_buffer[247] == 1)
                _minCounted += (uint)w_buffer[239] * 65536u;

            // With a count of zero there is nothing to divide by, so all four values are set to 0
            // instead.
            if (_minCounted > 0u)
            {
                // The four-byte sum at offset 149 divided by the count gives the mean in sensor
                // steps. The mean can be fractional, so it goes through the double overload.
                double _meanValue = (double)BigToLittle(BitConverter.ToUInt32(w_buffer, 149)) / _minCounted;
                // Minimum and maximum are single stored steps, taken from bytes 155 and 157.
                this.P_statistic_min_delta = this.ADValueToP750Bar(w_buffer[155]);
                this.P_statistic_mean_delta = this.ADValueToP750Bar(_meanValue);
                this.P_statistic_max_delta = this.ADValueToP750Bar(w_buffer[157]);
                // The spread is worked out in sensor steps as the square root of (sum of squares
                // at byte 160 minus n times the mean squared) divided by n. It uses the no-offset
                // conversion because a spread is a difference, so the zero point of 25 steps must
                // not be taken off: a spread of 10 steps gives 37.7 bar.
                this.P_statistic_stdabw_delta = (this.ADValueToP750Bar(Math.Sqrt(((double)(BigToLittle(BitConverter.ToUInt32(w_buffer, 160)) - _meanValue * _meanValue * _minCounted)) / _minCounted), false));
            }
            else
            {
                this.P_statistic_min_delta = 0;
                this.P_statistic_mean_delta = 0;
                this.P_statistic_max_delta = 0;
                this.P_statistic_stdabw_delta = 0;
            }



            // The total statistics use the same layout as the per-interval ones above. The count
            // is in bytes 228 and 229 with extension byte 238, the sum at 224, the minimum at 230,
            // the maximum at 232 and the sum of squares at 233.
            _minCounted = w_buffer[228] * 256u + w_buffer[229];
            if ((w_buffer[238] < 255) && w_buffer[247] == 1)
                _minCounted += ((uint)w_buffer[238]) * 65536u;
            if (_minCounted > 0)
            {

                double _meanValue = (double)BigToLittle(BitConverter.ToUInt32(w_buffer, 224)) / _minCounted;
                this.P_statistic_min_total = this.ADValueToP750Bar(w_buffer[230]);
                this.P_statistic_mean_total = this.ADValueToP750Bar(_meanValue);
                this.P_statistic_max_total = this.ADValueToP750Bar(w_buffer[232]);
                this.P_statistic_stdabw_total = (this.ADValueToP750Bar(Math.Sqrt(((double)(BigToLittle(BitConverter.ToUInt32(w_buffer, 233)) - _meanValue * _meanValue * _minCounted)) / _minCounted), false));
            }
            else
            {
                this.P_statistic_min_total = 0;
                this.P_statistic_mean_total = 0;
                this.P_statistic_max_total = 0;
                this.P_statistic_stdabw_total = 0;
            }




            this.Pmin_not_reached_motor_counter_delta = (uint)w_buffer[168] * 256u + w_buffer[169];
            this.Pmin_not_reached_motor_counter_total = (uint)w_buffer[170] * 256u + w_buffer[171];
            this.Pmin_not_reached_manual_counter_delta = (uint)w_buffer[172] * 256u + w_buffer[173];
            this.Pmin_not_reached_manual_counter_total = (uint)w_buffer[174] * 256u + w_buffer[175];
            // Only one byte is read, so the delay ranges from 0 to 255 even though the property is
            // a short.
            this.Sampledelay = w_buffer[34];
            // Relies on Iref (set above from byte 1) and Sampledelay (set on the line before)
            // already holding this buffer's values. Moving these lines up would use the values
            // from an earlier read. Example: a raw value of 1000000 with Sampledelay 10 and Iref
            // 100 gives 1000000 × 1.917211328976e-8 × 10 × 100 ≈ 19.17.
            this.EnergieTotal = (float)(this.BigToLittle(BitConverter.ToUInt32(w_buffer, 104)) * 1.917211328976e-8 * this.Sampledelay * this.Iref);
            this.EnergieDelta = (float)(this.BigToLittle(BitConverter.ToUInt32(w_buffer, 92)) * 1.917211328976e-8 * this.Sampledelay * this.Iref);

            // Samples times the sample delay in milliseconds, divided by 1000 and by 3600, gives
            // hours: 360000 samples at 10 ms is 1.0 hour. SampleTotal and SampleDelta must already
            // be set earlier in this method.
            this.betriebsstd_Total = (float)(this.sampleTotal * this.Sampledelay / 1000.0 / 3600.0);
            this.betriebsstd_Delta = (float)(this.sampleDelta * this.Sampledelay / 1000.0 / 3600.0);
            uint[] _minPNotReachedCounterMotor = new uint[5];
            uint[] _minPNotReachedCounterManual = new uint[5];
            float[] _minPNotReachedMotorPressure = new float[5];
            float[] _minPNotReachedManualPressure = new float[5];

            // There are five buckets per kind. Motor counters sit in bytes 176 to 185 and motor
            // pressures in 186 to 190. Manual counters sit in 192 to 201 and manual pressures in
            // 202 to 206.
            for (int i = 0; i < 5; i++)
            {
                _minPNotReachedCounterMotor[i] = (uint)w_buffer[176 + i * 2] * 256u + w_buffer[177 + i * 2];
                _minPNotReachedCounterManual[i] = (uint)w_buffer[192 + i * 2] * 256u + w_buffer[193 + i * 2];
                // When byte 247 is 1, the extension bytes 219 to 223 (motor) and 144 to 148
                // (manual) are switched on. An extension byte only counts when it is below 16, so
                // a bucket tops out at 15 × 65536 + 65535 = 1048575. Otherwise only the 16-bit
                // value is kept.
                if (w_buffer[247] == 1 && w_buffer[219 + i] < 16)
                    _minPNotReachedCounterMotor[i] = (uint)w_buffer[219 + i] * 65536u + w_buffer[176 + i * 2] * 256u + w_buffer[177 + i * 2];

                if (w_buffer[247] == 1 && w_buffer[144 + i] < 16)
                    _minPNotReachedCounterManual[i] = ((uint)w_buffer[144 + i]) * 65536u + w_buffer[192 + i * 2] * 256u + w_buffer[193 + i * 2];

                // A stored pressure byte of 0 gives 0 bar. Passing 0 through the offset conversion
                // would give 3.7688 × (0 − 25) ≈ −94.2 bar instead.
                if (w_buffer[186 + i] > 0)
                    _minPNotReachedMotorPressure[i] = this.ADValueToP750Bar(w_buffer[186 + i]);
                else
                    _minPNotReachedMotorPressure[i] = 0;

                if (w_buffer[202 + i] > 0)
                    _minPNotReachedManualPressure[i] = this.ADValueToP750Bar(w_buffer[202 + i]);
                else
                    _minPNotReachedManualPressure[i] = 0;
            }
            this.MinPNotReachedCounterManual = _minPNotReachedCounterManual;
            this.MinPNotReachedCounterMotor = _minPNotReachedCounterMotor;
            this.MinPNotReachedManualPressure = _minPNotReachedManualPressure;
            this.MinPNotReachedMotorPressure = _minPNotReachedMotorPressure;
            // LowerLimit and UpperLimit are high-byte-first pairs at 134/135 and 138/139.
            // MinPressure is the single byte 136 between them, and MinPressureValue reads it as a
            // 750 bar sensor step.
            this.LowerLimit = (short)(w_buffer[134] * 256 + w_buffer[135]);
            this.UpperLimit = (short)(w_buffer[138] * 256 + w_buffer[139]);
            this.MinPressure = w_buffer[136];

            this.motorAsValve = w_buffer[215];
            // Any value other than 0 or 1 is stored as 0.
            if (this.MotorAsValve > 1)
                this.motorAsValve = 0;
        }



        public ushort RD4MotorEinschaltdruck;
        public byte MREinschaltverzoegerung;
        public byte RD4MotorEinschaltVerzoegerung;

        private float sampleDelta;

        [XmlIgnore]
        public float SampleDelta
        {
            get
            {
                return sampleDelta;
            }

            set
            {
                sampleDelta = value;
            }
        }

        private float sampleTotal;
        /// <summary>
        /// Write-only: the value is read only inside this class, to derive Betriebsstd_Total.
        /// </summary>
        [XmlIgnore]
        public float SampleTotal
        {
            set
            {
                sampleTotal = value;
            }
        }
        private float energieTotal;
        [XmlIgnore]
        public float EnergieTotal
        {
            get
            {
                return energieTotal;
            }

            set
            {
                energieTotal = value;
            }
        }

        private float energieDelta;
        [XmlIgnore]
        public float EnergieDelta
        {
            get
            {
                return energieDelta;
            }

            set
            {
                energieDelta = value;
            }
        }
        private uint pmin_not_reached_motor_counter_delta;
        [XmlIgnore]
        public uint Pmin_not_reached_motor_counter_delta
        {
            get
            {
                return pmin_not_reached_motor_counter_delta;
            }

            set
            {
                pmin_not_reached_motor_counter_delta = value;
            }
        }
        private uint pmin_not_reached_manual_counter_delta;
        [XmlIgnore]
        public uint Pmin_not_reached_manual_counter_delta
        {
            get
            {
                return pmin_not_reached_manual_counter_delta;
            }

            set
            {
                pmin_not_reached_manual_counter_delta = value;
            }
        }

        private uint pmin_not_reached_motor_counter_total;
        [XmlIgnore]
        public uint Pmin_not_reached_motor_counter_total
        {
            get
            {
                return pmin_not_reached_motor_counter_total;
            }

            set
            {
                pmin_not_reached_motor_counter_total = value;
            }
        }
        private uint pmin_not_reached_manual_counter_total;
        [XmlIgnore]
        public uint Pmin_not_reached_manual_counter_total
        {
            get
            {
                return pmin_not_reached_manual_counter_total;
            }

            set
            {
                pmin_not_reached_manual_counter_total = value;
            }
        }





        /// <summary>
        /// Not marked XmlIgnore, so the operating hours are saved to XML while the sample counts
        /// they come from are not.
        /// </summary>
        private float betriebsstd_Total;
        public float Betriebsstd_Total
        {
            get
            {
                return betriebsstd_Total;
            }

            set
            {
                betriebsstd_Total = value;
            }
        }

        private float betriebsstd_Delta;
        public float Betriebsstd_Delta
        {
            get
            {
                return betriebsstd_Delta;
            }

            set
            {
                betriebsstd_Delta = value;
            }
        }

        private float p_statistic_min_total;
        [XmlIgnore]
        public float P_statistic_min_total
        {
            get
            {
                return p_statistic_min_total;
            }

            set
            {
                p_statistic_min_total = value;
            }
        }

        private float p_statistic_max_total;
        [XmlIgnore]
        public float P_statistic_max_total
        {
            get
            {
                return p_statistic_max_total;
            }

            set
            {
                p_statistic_max_total = value;
            }
        }

        private float p_statistic_mean_total;
        [XmlIgnore]
        public float P_statistic_mean_total
        {
            get
            {
                return p_statistic_mean_total;
            }

            set
            {
                p_statistic_mean_total = value;
            }
        }
        private float p_statistic_stdabw_total;
        [XmlIgnore]
        public float P_statistic_stdabw_total
        {
            get
            {
                return p_statistic_stdabw_total;
            }

            set
            {
                p_statistic_stdabw_total = value;
            }
        }

        private float p_statistic_min_delta;
        [XmlIgnore]
        public float P_statistic_min_delta
        {
            get
            {
                return p_statistic_min_delta;
            }

            set
            {
                p_statistic_min_delta = value;
            }
        }
        private float p_statistic_max_delta;
        [XmlIgnore]
        public float P_statistic_max_delta
        {
            get
            {
                return p_statistic_max_delta;
            }

            set
            {
                p_statistic_max_delta = value;
            }
        }
        private float p_statistic_mean_delta;
        [XmlIgnore]
        public float P_statistic_mean_delta
        {
            get
            {
                return p_statistic_mean_delta;
            }

            set
            {
                p_statistic_mean_delta = value;
            }
        }
        private float p_statistic_stdabw_delta;
        [XmlIgnore]
        public float P_statistic_stdabw_delta
        {
            get
            {
                return p_statistic_stdabw_delta;
            }

            set
            {
                p_statistic_stdabw_delta = value;
            }
        }










        /// <summary>
        /// Saved to XML together with the hours, unlike the matching pressure arrays, which are
        /// marked XmlIgnore. FillFromBuffer replaces the array on every read instead of filling the
        /// old one.
        /// </summary>
        private uint[] minPNotReachedCounterMotor;
        public uint[] MinPNotReachedCounterMotor
        {
            get
            {
                return minPNotReachedCounterMotor;
            }
            set
            {
                minPNotReachedCounterMotor = value;
            }
        }


        private uint[] minPNotReachedCounterManual;
        public uint[] MinPNotReachedCounterManual
        {
            get
            {
                return minPNotReachedCounterManual;
            }
            set
            {
                minPNotReachedCounterManual = value;
            }
        }

        private float[] minPNotReachedManualPressure;
        [XmlIgnore]
        public float[] MinPNotReachedManualPressure
        {
            get
            {
                return minPNotReachedManualPressure;
            }

            set
            {
                minPNotReachedManualPressure = value;
            }
        }

        private float[] minPNotReachedMotorPressure;
        [XmlIgnore]
        public float[] MinPNotReachedMotorPressure
        {
            get
            {
                return minPNotReachedMotorPressure;
            }

            set
            {
                minPNotReachedMotorPressure = value;
            }
        }

        private float minPressureValue = float.NaN;

        public float MinPressureValue
        {
            // NaN marks the value as not set. Until a value is assigned, the getter derives it
            // from MinPressure through the 750 bar offset conversion. Once set, the stored value
            // is returned unchanged, and assigning NaN brings back the derived value.
            // FillFromBuffer never assigns it.
            get { return float.IsNaN(minPressureValue) ? (float)Math.Round(ADValueToP750Bar(MinPressure), 2) : minPressureValue; }
            set { minPressureValue = value; }
        }

    }/* Smart*/
}/* namespace */
