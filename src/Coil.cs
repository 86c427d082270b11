/*
 * Collects everything the rules do to one coil address: an optional read bit, an optional write
 * bit from a multiple-coil write, and an optional two-byte slot from a single-coil write. Slot 0
 * of the rule array holds the reading rule and slot 1 the writing rule. AddressTable fills empty
 * slots in existing entries before creating new ones. Read and Write turn the stored positions
 * into display text.
 */
namespace LMPWizard
{
    class Coil
    {
        public Coil(Discrete discrete, Operation operation, Rule rule)
        {
            if (operation == Operation.Read)
            {
                SetRead(discrete, rule);
            }
            else
            {
                SetWrite(discrete, rule);
            }
        }

        /// <summary>
        /// Used for single-coil writes; stores only the byte pair and the writing rule.
        /// </summary>
        public Coil(Register register, Rule rule)
        {
            this.m_writeSingle = register;
            this.m_rule[1] = rule;
        }

        public bool IsRead()
        {
            if (this.m_read != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A coil counts as written by either kind of write.
        /// </summary>
        public bool IsWritten()
        {
            bool result = false;
            if ((this.m_write != null) || (this.m_writeSingle != null))
            {
                result = true;
            }
            return result;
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
        /// Overflow is checked first for either kind of write. Otherwise a single-write pair, as in
        /// O[20...21] (R03), takes precedence over a bit position.
        /// </summary>
        public string Write
        {
            get 
            {
                string result = "";
                if (((this.m_write != null) || (this.m_writeSingle != null)) && (!this.m_rule[1].Allocated))
                {
                    result = "overflow (" + this.m_rule[1].ToString() + ")";
                }
                else
                {
                    if (this.m_writeSingle != null)
                    {
                        result = "O" + this.m_writeSingle.ToString() + " (" + this.m_rule[1].ToString() + ")";
                    }
                    else
                    {
                        if (this.m_write != null)
                        {
                            result = "O" + this.m_write.ToString() + "  (" + this.m_rule[1].ToString() + ")";
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the live two-slot array, index 0 for the reader and 1 for the writer; a slot
        /// stays null until it is set.
        /// </summary>
        public Rule[] Rule
        {
            get { return this.m_rule; }
        }

        public void SetRead(Discrete read, Rule rule)
        {
            this.m_read = read;
            this.m_rule[0] = rule;
        }

        /// <summary>
        /// Calling this on an entry that already has a write replaces both the position and the
        /// writing rule.
        /// </summary>
        public void SetWrite(Discrete write, Rule rule)
        {
            this.m_write = write;
            this.m_rule[1] = rule;
        }

        public void SetWriteSingle(Register write, Rule rule)
        {
            this.m_writeSingle = write;
            this.m_rule[1] = rule;
        }


        private Discrete m_read;
        private Discrete m_write;
        private Register m_writeSingle;
        private Rule[] m_rule = new Rule[2];
    }
}
