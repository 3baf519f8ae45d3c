using System;
using System.Text;


namespace EKClasses
{
    /// <summary>
    /// Geraetetypen, die ein EK liefern kann
    /// </summary>
    public enum DeviceType
    {
        SMART
    }

    /// <summary>
    /// Basisklasse fuer die Einstellungen eines Geraetes
    /// </summary>
    public abstract class EK
    {
        public abstract DeviceType DevType
        {
            get;
        }

        private string alias = "";
        /**
         * Getter for the alias, 32 ASCII bytes at offset 48
         * @return
         */
        public string Alias { get { return alias; } set { alias = value; } }
        private uint pressDelta;
        /**
         * Getter for the pressings since the last maintenance, offset 84
         * @return
         */
        public uint PressDelta { get { return pressDelta; } set { pressDelta = value; } }
        private uint pressTotal;
        /**
         * Getter for all pressings, offset 96
         * @return
         */
        public uint PressTotal { get { return pressTotal; } set { pressTotal = value; } }

        /**
         * Swaps the byte order of a four-byte value, so a value read in the machine's order
         * gives the device's high-byte-first value and back
         * @param value
         * @return
         */
        protected uint BigToLittle(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0xFF00u) | ((value << 8) & 0xFF0000u) | (value << 24);
        }

        /**
         * Transfers the properties of this class to the coresponding bytes of a 256-byte block
         * @return
         */
        public virtual byte[] ToByteArray()
        {
            byte[] _buffer = new byte[256];
            Encoding.ASCII.GetBytes(alias, 0, Math.Min(alias.Length, 32), _buffer, 48);
            Array.Copy(BitConverter.GetBytes(BigToLittle(pressDelta)), 0, _buffer, 84, 4);
            Array.Copy(BitConverter.GetBytes(BigToLittle(pressTotal)), 0, _buffer, 96, 4);
            return _buffer;
        }
    }
}
