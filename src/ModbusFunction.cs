/*
 * The Modbus function of a rule, numbered as the items of MainWindow's modbusFunctionCode combo;
 * Configuration stores the number and AddressTable picks the layout from it.
 */
namespace LMPWizard
{
    enum ModbusFunction
    {
        None = 0,
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegisters = 3,
        ReadInputRegisters = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoils = 7,
        WriteMultipleRegisters = 8
    }
}
