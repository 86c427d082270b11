/*
 * Records where one bit-sized variable sits in a buffer, as a byte address and a bit within that
 * byte; ToString prints byte 50, bit 3 as [50:3].
 */
namespace LMPWizard
{
    class Discrete
    {
        public Discrete(int byteAddr, byte bit)
        {
            this.m_byte = byteAddr;
            this.m_bit = bit;
        }

        public int Byte
        {
            get { return this.m_byte; }
        }

        public byte Bit
        {
            get { return this.m_bit; }
        }

        public override string ToString()
        {
            return "[" + this.m_byte.ToString() + ":" + this.m_bit.ToString() + "]"; 
        }

        private int m_byte;
        private byte m_bit;
    }
}
