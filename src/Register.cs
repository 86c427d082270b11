/*
 * Holds the two byte addresses of a 16-bit buffer variable, MSB first and then LSB; ToString
 * renders 10 and 11 as [10...11] for the Read and Write texts.
 */
namespace LMPWizard
{
    class Register
    {
        public Register(int msb, int lsb)
        {
            this.m_msb = msb;
            this.m_lsb = lsb;
        }

        public int MSB
        {
            get { return this.m_msb; }
        }

        public int LSB
        {
            get { return this.m_lsb; }
        }

        public override string ToString()
        {
            return "[" + this.m_msb.ToString() + "..." + this.m_lsb.ToString() + "]";
        }

        private int m_msb;
        private int m_lsb;
    }
}
