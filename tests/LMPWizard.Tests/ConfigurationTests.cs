/*
 * Checks Configuration's change tracking, its XML round trip and its range checks, using only its
 * public members. Setters are driven the way MainWindow drives them, and Changed is counted
 * through a handler. Save and Load go through a temporary file. Rejected values are checked for
 * the exact exception message and for an unchanged stored value.
 */
using System;
using System.IO;
using Xunit;

namespace LMPWizard.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void NewConfiguration_WritingItsValuesBackChangesNothing_ANewValueRaisesChanged()
        {
            Configuration config = new Configuration();
            int changes = 0;
            config.Changed += (sender, e) => changes++;

            // What MainWindow does when it fills the form of a new file and each field loses focus.
            config.ModbusBaudRate = config.ModbusBaudRate;
            config.ModbusParity = config.ModbusParity;
            config.ModbusScanTime = config.ModbusScanTime;
            config.ModbusResponseTimeout = config.ModbusResponseTimeout;
            config.ModbusRetries = config.ModbusRetries;
            config.ModbusInterframeSilence = config.ModbusInterframeSilence;
            config.DeviceDiagnostics = config.DeviceDiagnostics;
            config.ControlRegister = config.ControlRegister;
            config.InBufAddr = config.InBufAddr;
            config.OutBufAddr = config.OutBufAddr;
            for (int rule = 1; rule <= 32; rule++)
            {
                config.SetModbusFunctionCode(rule, config.GetModbusFunctionCode(rule));
                config.SetModbusSlaveAddress(rule, config.GetModbusSlaveAddress(rule));
                config.SetStartAddress(rule, config.GetStartAddress(rule));
                config.SetNumberOfVariables(rule, config.GetNumberOfVariables(rule));
                config.SetByteSwap(rule, config.GetByteSwap(rule));
                config.SetWriteTrigger(rule, config.GetWriteTrigger(rule));
                config.SetEnabled(rule, config.GetEnabled(rule));
            }
            Assert.Equal(0, changes);
            Assert.False(config.ConfigChanged);

            // Rule 32 maps to the last array index, 31. Rule 31 still reading 1 shows that the
            // write touched only its own rule.
            config.SetNumberOfVariables(32, 4);
            Assert.Equal(1, changes);
            Assert.True(config.ConfigChanged);
            Assert.Equal(4, config.GetNumberOfVariables(32));
            Assert.Equal(1, config.GetNumberOfVariables(31));
        }

        [Fact]
        public void SaveThenLoad_GivesBackEveryValue()
        {
            Configuration saved = new Configuration();
            saved.ModbusBaudRate = 7;
            saved.ModbusParity = 3;
            saved.ModbusScanTime = 60000;
            saved.ModbusResponseTimeout = 250;
            saved.ModbusRetries = 5;
            saved.ModbusInterframeSilence = 4;
            // Every general value differs from the constructor's, so a field that Load skipped
            // would fail its assert.
            saved.DeviceDiagnostics = 2;
            saved.ControlRegister = 1;
            saved.InBufAddr = 1000;
            // OutBufAddr has no range check, and -1 checks that a negative int survives XmlConvert
            // in both directions.
            saved.OutBufAddr = -1;
            for (int rule = 1; rule <= 32; rule++)
            {
                // The values differ from rule to rule and stay in range: function 0 to 8, slave
                // 201 to 232 within 247, start 2000 to 64000 within 65535, count 60 to 1920 within
                // 1952.
                saved.SetModbusFunctionCode(rule, (byte)(rule % 9));
                saved.SetModbusSlaveAddress(rule, (byte)(rule + 200));
                saved.SetStartAddress(rule, (ushort)(rule * 2000));
                saved.SetNumberOfVariables(rule, (ushort)(rule * 60));
                saved.SetByteSwap(rule, (byte)(rule % 2));
                saved.SetWriteTrigger(rule, (byte)((rule + 1) % 2));
                saved.SetEnabled(rule, (byte)(rule % 2));
            }

            // GetTempFileName creates an empty file that Save overwrites. The finally block
            // deletes it even when Save or Load throws.
            string path = Path.GetTempFileName();
            // loaded starts with constructor defaults, so every asserted value must come from the
            // file.
            Configuration loaded = new Configuration();
            try
            {
                saved.Save(path);
                loaded.Load(path);
            }
            finally
            {
                File.Delete(path);
            }

            // Save clears the flag that the setters above set. Load leaves it false without
            // raising Changed.
            Assert.False(saved.ConfigChanged);
            Assert.False(loaded.ConfigChanged);
            Assert.Equal(7, loaded.ModbusBaudRate);
            Assert.Equal(3, loaded.ModbusParity);
            Assert.Equal(60000, loaded.ModbusScanTime);
            Assert.Equal(250, loaded.ModbusResponseTimeout);
            Assert.Equal(5, loaded.ModbusRetries);
            Assert.Equal(4, loaded.ModbusInterframeSilence);
            Assert.Equal(2, loaded.DeviceDiagnostics);
            Assert.Equal(1, loaded.ControlRegister);
            Assert.Equal(1000, loaded.InBufAddr);
            Assert.Equal(-1, loaded.OutBufAddr);
            for (int rule = 1; rule <= 32; rule++)
            {
                Assert.Equal(saved.GetModbusFunctionCode(rule), loaded.GetModbusFunctionCode(rule));
                Assert.Equal(saved.GetModbusSlaveAddress(rule), loaded.GetModbusSlaveAddress(rule));
                Assert.Equal(saved.GetStartAddress(rule), loaded.GetStartAddress(rule));
                Assert.Equal(saved.GetNumberOfVariables(rule), loaded.GetNumberOfVariables(rule));
                Assert.Equal(saved.GetByteSwap(rule), loaded.GetByteSwap(rule));
                Assert.Equal(saved.GetWriteTrigger(rule), loaded.GetWriteTrigger(rule));
                Assert.Equal(saved.GetEnabled(rule), loaded.GetEnabled(rule));
            }
        }

        [Fact]
        public void ValueOutOfRange_ThrowsTheMessageMainWindowShowsAndKeepsTheOldValue()
        {
            Configuration config = new Configuration();
            int changes = 0;
            config.Changed += (sender, e) => changes++;

            // Each case uses the first value past an edge: 60001 above a maximum, 9 below the
            // timeout minimum, and 0 below the slave, start and count minimums. Start has no upper
            // case because 65535 is the ushort maximum.
            AssertRejected("[0 .. 60000]", () => config.ModbusScanTime = 60001, () => config.ModbusScanTime);
            AssertRejected("[10 .. 60000]", () => config.ModbusResponseTimeout = 9, () => config.ModbusResponseTimeout);
            AssertRejected("[10 .. 60000]", () => config.ModbusResponseTimeout = 60001, () => config.ModbusResponseTimeout);
            AssertRejected("[0 .. 5]", () => config.ModbusRetries = 6, () => config.ModbusRetries);
            AssertRejected("[1 .. 247]", () => config.SetModbusSlaveAddress(3, 0), () => config.GetModbusSlaveAddress(3));
            AssertRejected("[1 .. 247]", () => config.SetModbusSlaveAddress(3, 248), () => config.GetModbusSlaveAddress(3));
            AssertRejected("[1 .. 65535]", () => config.SetStartAddress(3, 0), () => config.GetStartAddress(3));
            AssertRejected("[1 .. 1952]", () => config.SetNumberOfVariables(3, 0), () => config.GetNumberOfVariables(3));
            AssertRejected("[1 .. 1952]", () => config.SetNumberOfVariables(3, 1953), () => config.GetNumberOfVariables(3));
            // CheckRange throws before SetValue runs, so no rejected value was counted.
            Assert.Equal(0, changes);
            Assert.False(config.ConfigChanged);

            // The edges themselves are accepted.
            config.ModbusScanTime = 60000;
            config.ModbusResponseTimeout = 60000;
            config.ModbusRetries = 5;
            config.SetModbusSlaveAddress(3, 247);
            config.SetStartAddress(3, 65535);
            config.SetNumberOfVariables(3, 1952);
            // One change per line, because each edge differs from its default: scan 0, timeout 10,
            // retries 0, slave, start and count 1.
            Assert.Equal(6, changes);
        }

        private static void AssertRejected<T>(string range, Action set, Func<T> get)
        {
            // The stored value is read first so the last assert can show that the failed set left
            // it unchanged.
            T before = get();
            ApplicationException ex = Assert.Throws<ApplicationException>(set);
            // The message is built from the bounds, so a changed bound shows up here.
            Assert.Equal("Valor não está na faixa " + range + ".", ex.Message);
            Assert.Equal(before, get());
        }
    }
}
