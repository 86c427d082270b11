/*
 * When a write rule is sent, numbered as the items of MainWindow's writeTrigger combo: every scan
 * cycle, or on a command of the control register.
 */
namespace LMPWizard
{
    enum WriteTrigger
    {
        Cyclic = 0,
        ControlRegister = 1
    }
}
