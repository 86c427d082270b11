/*
 * Builds AddressTable objects from Configuration values set through the public setters, then
 * checks the layout they report. For each rule it checks the buffer byte range, the direction text
 * and whether the rule is allocated. For each slave it checks the register maps, with their read
 * and write texts and conflict flags. The second test links the items of the enabled combo in
 * MainWindow.xaml, read as an embedded resource of the test assembly, to the Enabled flag of a
 * rule.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace LMPWizard.Tests
{
    public class AddressTableTests
    {
        [Fact]
        public void Rules_AreLaidOutInTheBuffersAndIndexedBySlave()
        {
            Configuration config = new Configuration();
            // Rules 1 and 2 read and write the same holding register 10 of slave 1. Rules 3 and 4
            // both read coil 5 of slave 2, rule 3 covering ten coils, 5 to 14.
            SetRule(config, 1, ModbusFunction.ReadHoldingRegisters, 1, 10, 3);
            SetRule(config, 2, ModbusFunction.WriteSingleRegister, 1, 10, 1);
            SetRule(config, 3, ModbusFunction.ReadCoils, 2, 5, 10);
            SetRule(config, 4, ModbusFunction.ReadCoils, 2, 5, 1);
            SetRule(config, 5, ModbusFunction.ReadInputRegisters, 1, 1, 100);

            // Diagnostics take the first 42 input bytes, the control register the first 16 output bytes.
            AddressTable table = new AddressTable(config);
            // Three registers take six bytes, 42 to 47. Rule 3's ten coils take bytes 48 and 49,
            // and rule 4's one coil takes byte 50. Rule 5's hundred registers are reported as 51
            // to 250 but not allocated.
            AssertRule(table.Rules[0], "Leitura", 42, 47, true);
            AssertRule(table.Rules[1], "Escrita", 16, 17, true);
            AssertRule(table.Rules[2], "Leitura", 48, 49, true);
            AssertRule(table.Rules[3], "Leitura", 50, 50, true);
            AssertRule(table.Rules[4], "Leitura", 51, 250, false);
            // Rule 6 keeps the constructor's function 0 and gets no entry.
            Assert.Null(table.Rules[5]);

            ModbusSlave slave1 = table.Slaves[1];
            HoldingRegister shared = Assert.Single(slave1.HoldingRegisters[400010]);
            Assert.Equal("I[42...43] (R01)", shared.Read);
            Assert.Equal("O[16...17] (R02)", shared.Write);
            // One rule reading a register and another rule writing it counts as neither kind of
            // conflict.
            Assert.False(slave1.HasReadConflict(400010) || slave1.HasWriteConflict(400010));
            Assert.Equal("overflow (R05)", slave1.InputRegisters[300001][0].Read);

            ModbusSlave slave2 = table.Slaves[2];
            Assert.Equal(2, slave2.Coils[5].Count);
            // Coil 5 is read by rules 3 and 4, coil 6 only by rule 3.
            Assert.True(slave2.HasReadConflict(5));
            Assert.False(slave2.HasReadConflict(6));
            // Coil 13 is offset 8 from rule 3's start 5, which gives byte 48 + 1, bit 0.
            Assert.Equal("I[49:0] (R03)", slave2.Coils[13][0].Read);

            // Without diagnostics and control register the rules start at the buffer addresses.
            config.DeviceDiagnostics = 2;
            config.ControlRegister = 1;
            config.InBufAddr = 100;
            config.OutBufAddr = 50;
            table = new AddressTable(config);
            AssertRule(table.Rules[0], "Leitura", 100, 105, true);
            AssertRule(table.Rules[1], "Escrita", 50, 51, true);
            // Rule 5 starts at 100 + 6 + 2 + 1 = 109, the byte after rules 1, 3 and 4, and is now
            // allocated.
            AssertRule(table.Rules[4], "Leitura", 109, 308, true);
        }

        [Fact]
        public void EnabledCombo_ItemChosenIsWhatTheRuleReports()
        {
            XmlDocument xaml = new XmlDocument();
            using (Stream stream = typeof(AddressTableTests).Assembly.GetManifestResourceStream("MainWindow.xaml"))
            {
                xaml.Load(stream);
            }
            XmlNamespaceManager ns = new XmlNamespaceManager(xaml.NameTable);
            ns.AddNamespace("w", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            ns.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            XmlNodeList items = xaml.SelectNodes("//w:ComboBox[@x:Name='enabled']/w:ComboBoxItem/@Content", ns);
            Assert.Equal(2, items.Count);

            Configuration config = new Configuration();
            // The constructor sets Enabled to 1, so the second item must read Habilitada.
            Assert.Equal("Habilitada", items[config.GetEnabled(1)].Value);
            // A function is set so that Rules[0] is not null; the first test shows that a rule
            // left at function 0 has no entry.
            SetRule(config, 1, ModbusFunction.ReadCoils, 1, 1, 1);
            for (int index = 0; index < items.Count; index++)
            {
                config.SetEnabled(1, (byte)index);
                Assert.Equal(items[index].Value == "Habilitada", new AddressTable(config).Rules[0].Enabled);
            }
        }

        private static void SetRule(Configuration config, int rule, ModbusFunction function, byte slave, ushort start, ushort count)
        {
            config.SetModbusFunctionCode(rule, (byte)function);
            config.SetModbusSlaveAddress(rule, slave);
            config.SetStartAddress(rule, start);
            config.SetNumberOfVariables(rule, count);
        }

        private static void AssertRule(Rule rule, string direction, int start, int end, bool allocated)
        {
            Assert.Equal(direction, rule.Direction);
            Assert.Equal(start, rule.StartAddr);
            Assert.Equal(end, rule.EndAddr);
            Assert.Equal(allocated, rule.Allocated);
        }
    }
}
