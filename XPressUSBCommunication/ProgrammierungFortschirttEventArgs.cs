/*
 * Event data holding two unsigned counts, blockAktuell and blocksGesamt. The constructor sets
 * both, and the properties can change them later.
 */
using System;

namespace XPressUSBCommunication
{
    public class ProgrammierungFortschirttEventArgs : EventArgs
    {
        private UInt32 blockAktuell;
        private UInt32 blocksGesamt;


        public ProgrammierungFortschirttEventArgs(UInt32 blockAktuell, UInt32 blocksGesamt)
        {
            this.blockAktuell = blockAktuell;
            this.blocksGesamt = blocksGesamt;
        }

        public UInt32 BlockAktuell
        {
            get { return blockAktuell; }
            set { blockAktuell = value; }
        }

        public UInt32 BlocksGesamt
        {
            get { return blocksGesamt; }
            set { blocksGesamt = value; }
        }
    }
}
