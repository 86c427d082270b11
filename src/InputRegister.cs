/*
 * Pairs one input register's two-byte position with the rule that reads it; AddressTable appends
 * one for each reading rule.
 */
namespace LMPWizard
{
    class InputRegister
    {
        public InputRegister(Register read, Rule rule)
        {
            this.m_read = read;
            this.m_rule = rule;
        }

        public string Read
        {
            get 
            {
                string result = "";
                if (this.m_read != null)
                {
                    string ruleName = "(" + this.m_rule.ToString() + ")";
                    if (!this.m_rule.Allocated)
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

        public Rule Rule
        {
            get { return this.m_rule; }
        }

        private Register m_read;
        private Rule m_rule;
    }
}
