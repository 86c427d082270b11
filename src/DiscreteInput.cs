/*
 * Pairs one discrete-input bit position with the rule that reads it. AddressTable creates one for
 * each rule and address, and Read turns it into display text.
 */
namespace LMPWizard
{
    class DiscreteInput
    {
        public DiscreteInput(Discrete discrete, Rule rule)
        {
            this.m_read = discrete;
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

        private Discrete m_read;
        private Rule m_rule;
    }
}
