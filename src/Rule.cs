/*
 * Holds one rule's placement in a device buffer: its number, first and last byte address,
 * direction and enabled flag, and whether it fits. The constructor decides once whether the rule
 * fits, so AddressTable must pass the final addresses. The register classes later read Allocated
 * and print overflow instead of a position.
 */
namespace LMPWizard
{
    class Rule
    {
        public Rule(int number, int startAddr, int endAddr, int inBufAddr, int outBufAddr, Operation operation, WriteTrigger trigger, byte enabled)
        {
            this.m_number = number;
            this.m_startAddr = startAddr;
            this.m_endAddr = endAddr;
            this.m_operation = operation;
            this.m_trigger = trigger;

            // Define se a regra está toda alocada (havendo espaço suficiente na área de entrada ou saída, dependendo do tipo de operação)
            if (operation == Operation.Read)
            {
                // A read rule stops fitting once either end reaches 244 bytes past the input
                // buffer base. With InBufAddr 0, a rule spanning 240..243 stays allocated but
                // 242..245 does not. Write rules are checked the same way against the output base.
                if (startAddr >= (inBufAddr + 244) || endAddr >= (inBufAddr + 244))
                {
                    this.m_allocated = false;
                }
            }
            else
            {
                if (startAddr >= (outBufAddr + 244) || endAddr >= (outBufAddr + 244))
                {
                    this.m_allocated = false;
                }
            }

            // Define se a regra está habilitada
            this.m_enabled = enabled > 0;
        }

        /// <summary>
        /// Pads numbers below 10 to two digits, so rule 5 prints as R05 and rule 12 as R12.
        /// </summary>
        public override string ToString()
        {
            string result = "R";
            if (this.m_number < 10)
            {
                result += "0";
            }
            return result + this.m_number.ToString();
        }

        public bool Allocated
        {
            get { return this.m_allocated; }
        }

        public bool Enabled
        {
            get { return this.m_enabled; }
        }
        
        /// <summary>
        /// Returns the Portuguese label Leitura for reads and Escrita for every other operation.
        /// </summary>
        public string Direction
        {
            get 
            {
                if (this.m_operation == Operation.Read)
                {
                    return "Leitura";
                }
                else
                {
                    return "Escrita";
                }
            }
        }

        public int StartAddr
        {
            get { return this.m_startAddr; }
        }

        public int EndAddr
        {
            get { return this.m_endAddr; }
        }
        
        private int m_number;
        private int m_startAddr;
        private int m_endAddr;
        private Operation m_operation;
        private WriteTrigger m_trigger;
        /// <summary>
        /// Starts true and is cleared only by the constructor's overflow check.
        /// </summary>
        private bool m_allocated = true;
        private bool m_enabled = true;
    }
}
