/*
 * Gathers what the rules do to one holding register: an optional read and an optional write, each
 * a two-byte position with its own rule, the reader in rule slot 0 and the writer in slot 1.
 * AddressTable fills a missing read or write on an existing entry before adding a new one.
 * Conflicts therefore show up as several entries carrying the same kind of access.
 */
namespace LMPWizard
{
    class HoldingRegister
    {
        /// <summary>
        /// The operation picks which slot the first position fills; anything other than Read is
        /// stored as a write.
        /// </summary>
        public HoldingRegister(Register register, Operation operation, Rule rule)
        {
            if (operation == Operation.Read)
            {
                SetRead(register, rule);
            }
            else
            {
                SetWrite(register, rule);
            }
        }

        public bool IsRead()
        {
            if (this.m_read != null)
            {
                return true;
            }
            return false;
        }

        public bool IsWritten()
        {
            if (this.m_write != null)
            {
                return true;
            }
            return false;
        }

        public string Read
        {
            get 
            {
                string result = "";
                if (this.m_read != null)
                {
                    string ruleName = "(" + this.m_rule[0].ToString() + ")";
                    if (!this.m_rule[0].Allocated)
                    {
                        result = "overflow " + ruleName;
                    }
                    else
                    {
                        result = "I" + this.m_read.ToString() + " " + ruleName;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Like Read but with an O prefix, as in O[16...17] (R02), and overflow when the writing
        /// rule did not fit.
        /// </summary>
        public string Write
        {
            get 
            {
                string result = "";
                if (this.m_write != null)
                {
                    string ruleName = "(" + this.m_rule[1].ToString() + ")";
                    if (!this.m_rule[1].Allocated)
                    {
                        result = "overflow " + ruleName;
                    }
                    else
                    {
                        result = "O" + this.m_write.ToString() + " " + ruleName;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Exposes the live two-slot rule array; unused slots stay null.
        /// </summary>
        public Rule[] Rule
        {
            get { return this.m_rule; }
        }

        public void SetRead(Register read, Rule rule)
        {
            this.m_read = read;
            this.m_rule[0] = rule;
        }

        public void SetWrite(Register write, Rule rule)
        {
            this.m_write = write;
            this.m_rule[1] = rule;
        }


        private Register m_read;
        private Register m_write;
        private Rule[] m_rule = new Rule[2];
    }
}
