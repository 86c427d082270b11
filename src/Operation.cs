/*
 * The direction of a rule: a read fills the input buffer, a write takes its data from the output
 * buffer.
 */
namespace LMPWizard
{
    enum Operation
    {
        Read,
        Write
    }
}
