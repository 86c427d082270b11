/*
 * Holds one gateway configuration: the general Modbus parameters, the device diagnostics and
 * control register choices, the two buffer start addresses and the parameters of rules 1 to 32.
 * A combo's value is its selected index. A setter checks the range that MainWindow announces,
 * throwing ApplicationException with that message and keeping the old value; a setter given a new
 * value sets ConfigChanged and raises Changed. Save and Load keep the values in a .lmp file as XML.
 */
using System;
using System.Xml;

namespace LMPWizard
{
    class Configuration
    {
        /// <summary>
        /// A new configuration: every rule has no function, slave, start address and one variable,
        /// and is enabled; every other value is the lowest its range or combo allows.
        /// </summary>
        public Configuration()
        {
            for (int i = 0; i < RULE_COUNT; i++)
            {
                this.m_modbusSlaveAddress[i] = 1;
                this.m_startAddress[i] = 1;
                this.m_numberOfVariables[i] = 1;
                this.m_enabled[i] = 1;
            }
        }

        /// <summary>
        /// Raised after a setter changed a value.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// True once a value changed since the configuration was made, saved or loaded.
        /// </summary>
        public bool ConfigChanged
        {
            get { return this.m_configChanged; }
        }

        public byte ModbusBaudRate
        {
            get { return this.m_modbusBaudRate; }
            set { SetValue(ref this.m_modbusBaudRate, value); }
        }

        public byte ModbusParity
        {
            get { return this.m_modbusParity; }
            set { SetValue(ref this.m_modbusParity, value); }
        }

        public ushort ModbusScanTime
        {
            get { return this.m_modbusScanTime; }
            set
            {
                CheckRange(value, 0, 60000);
                SetValue(ref this.m_modbusScanTime, value);
            }
        }

        public ushort ModbusResponseTimeout
        {
            get { return this.m_modbusResponseTimeout; }
            set
            {
                CheckRange(value, 10, 60000);
                SetValue(ref this.m_modbusResponseTimeout, value);
            }
        }

        public byte ModbusRetries
        {
            get { return this.m_modbusRetries; }
            set
            {
                CheckRange(value, 0, 5);
                SetValue(ref this.m_modbusRetries, value);
            }
        }

        public byte ModbusInterframeSilence
        {
            get { return this.m_modbusInterframeSilence; }
            set { SetValue(ref this.m_modbusInterframeSilence, value); }
        }

        /// <summary>
        /// 0 reserves the first 42 bytes of the input buffer for the diagnostics.
        /// </summary>
        public byte DeviceDiagnostics
        {
            get { return this.m_deviceDiagnostics; }
            set { SetValue(ref this.m_deviceDiagnostics, value); }
        }

        /// <summary>
        /// 0 enables the control register in the first 16 bytes of the output buffer.
        /// </summary>
        public byte ControlRegister
        {
            get { return this.m_controlRegister; }
            set { SetValue(ref this.m_controlRegister, value); }
        }

        public int InBufAddr
        {
            get { return this.m_inBufAddr; }
            set { SetValue(ref this.m_inBufAddr, value); }
        }

        public int OutBufAddr
        {
            get { return this.m_outBufAddr; }
            set { SetValue(ref this.m_outBufAddr, value); }
        }

        /// <summary>
        /// The rule's function, a ModbusFunction value.
        /// </summary>
        public byte GetModbusFunctionCode(int rule)
        {
            return this.m_modbusFunctionCode[rule - 1];
        }

        public void SetModbusFunctionCode(int rule, byte value)
        {
            SetValue(ref this.m_modbusFunctionCode[rule - 1], value);
        }

        public byte GetModbusSlaveAddress(int rule)
        {
            return this.m_modbusSlaveAddress[rule - 1];
        }

        public void SetModbusSlaveAddress(int rule, byte value)
        {
            CheckRange(value, 1, 247);
            SetValue(ref this.m_modbusSlaveAddress[rule - 1], value);
        }

        public ushort GetStartAddress(int rule)
        {
            return this.m_startAddress[rule - 1];
        }

        public void SetStartAddress(int rule, ushort value)
        {
            CheckRange(value, 1, 65535);
            SetValue(ref this.m_startAddress[rule - 1], value);
        }

        public ushort GetNumberOfVariables(int rule)
        {
            return this.m_numberOfVariables[rule - 1];
        }

        public void SetNumberOfVariables(int rule, ushort value)
        {
            CheckRange(value, 1, 1952);
            SetValue(ref this.m_numberOfVariables[rule - 1], value);
        }

        public byte GetByteSwap(int rule)
        {
            return this.m_byteSwap[rule - 1];
        }

        public void SetByteSwap(int rule, byte value)
        {
            SetValue(ref this.m_byteSwap[rule - 1], value);
        }

        /// <summary>
        /// The rule's write trigger, a WriteTrigger value.
        /// </summary>
        public byte GetWriteTrigger(int rule)
        {
            return this.m_writeTrigger[rule - 1];
        }

        public void SetWriteTrigger(int rule, byte value)
        {
            SetValue(ref this.m_writeTrigger[rule - 1], value);
        }

        /// <summary>
        /// A value above 0 means the rule is enabled.
        /// </summary>
        public byte GetEnabled(int rule)
        {
            return this.m_enabled[rule - 1];
        }

        public void SetEnabled(int rule, byte value)
        {
            SetValue(ref this.m_enabled[rule - 1], value);
        }

        /// <summary>
        /// Writes every value to the file as XML, one element for the general values and one
        /// Rule element with attributes for each rule, and clears ConfigChanged.
        /// </summary>
        public void Save(string path)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Configuration");
            doc.AppendChild(root);

            AddElement(root, "ModbusBaudRate", XmlConvert.ToString(this.m_modbusBaudRate));
            AddElement(root, "ModbusParity", XmlConvert.ToString(this.m_modbusParity));
            AddElement(root, "ModbusScanTime", XmlConvert.ToString(this.m_modbusScanTime));
            AddElement(root, "ModbusResponseTimeout", XmlConvert.ToString(this.m_modbusResponseTimeout));
            AddElement(root, "ModbusRetries", XmlConvert.ToString(this.m_modbusRetries));
            AddElement(root, "ModbusInterframeSilence", XmlConvert.ToString(this.m_modbusInterframeSilence));
            AddElement(root, "DeviceDiagnostics", XmlConvert.ToString(this.m_deviceDiagnostics));
            AddElement(root, "ControlRegister", XmlConvert.ToString(this.m_controlRegister));
            AddElement(root, "InBufAddr", XmlConvert.ToString(this.m_inBufAddr));
            AddElement(root, "OutBufAddr", XmlConvert.ToString(this.m_outBufAddr));

            for (int i = 0; i < RULE_COUNT; i++)
            {
                XmlElement rule = AddElement(root, "Rule", null);
                rule.SetAttribute("Number", XmlConvert.ToString(i + 1));
                rule.SetAttribute("ModbusFunctionCode", XmlConvert.ToString(this.m_modbusFunctionCode[i]));
                rule.SetAttribute("ModbusSlaveAddress", XmlConvert.ToString(this.m_modbusSlaveAddress[i]));
                rule.SetAttribute("StartAddress", XmlConvert.ToString(this.m_startAddress[i]));
                rule.SetAttribute("NumberOfVariables", XmlConvert.ToString(this.m_numberOfVariables[i]));
                rule.SetAttribute("ByteSwap", XmlConvert.ToString(this.m_byteSwap[i]));
                rule.SetAttribute("WriteTrigger", XmlConvert.ToString(this.m_writeTrigger[i]));
                rule.SetAttribute("Enabled", XmlConvert.ToString(this.m_enabled[i]));
            }

            doc.Save(path);
            this.m_configChanged = false;
        }

        /// <summary>
        /// Reads a file written by Save into this object, without raising Changed, and leaves
        /// ConfigChanged false.
        /// </summary>
        public void Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;

            this.m_modbusBaudRate = XmlConvert.ToByte(root["ModbusBaudRate"].InnerText);
            this.m_modbusParity = XmlConvert.ToByte(root["ModbusParity"].InnerText);
            this.m_modbusScanTime = XmlConvert.ToUInt16(root["ModbusScanTime"].InnerText);
            this.m_modbusResponseTimeout = XmlConvert.ToUInt16(root["ModbusResponseTimeout"].InnerText);
            this.m_modbusRetries = XmlConvert.ToByte(root["ModbusRetries"].InnerText);
            this.m_modbusInterframeSilence = XmlConvert.ToByte(root["ModbusInterframeSilence"].InnerText);
            this.m_deviceDiagnostics = XmlConvert.ToByte(root["DeviceDiagnostics"].InnerText);
            this.m_controlRegister = XmlConvert.ToByte(root["ControlRegister"].InnerText);
            this.m_inBufAddr = XmlConvert.ToInt32(root["InBufAddr"].InnerText);
            this.m_outBufAddr = XmlConvert.ToInt32(root["OutBufAddr"].InnerText);

            foreach (XmlElement rule in root.GetElementsByTagName("Rule"))
            {
                int i = XmlConvert.ToInt32(rule.GetAttribute("Number")) - 1;
                this.m_modbusFunctionCode[i] = XmlConvert.ToByte(rule.GetAttribute("ModbusFunctionCode"));
                this.m_modbusSlaveAddress[i] = XmlConvert.ToByte(rule.GetAttribute("ModbusSlaveAddress"));
                this.m_startAddress[i] = XmlConvert.ToUInt16(rule.GetAttribute("StartAddress"));
                this.m_numberOfVariables[i] = XmlConvert.ToUInt16(rule.GetAttribute("NumberOfVariables"));
                this.m_byteSwap[i] = XmlConvert.ToByte(rule.GetAttribute("ByteSwap"));
                this.m_writeTrigger[i] = XmlConvert.ToByte(rule.GetAttribute("WriteTrigger"));
                this.m_enabled[i] = XmlConvert.ToByte(rule.GetAttribute("Enabled"));
            }

            this.m_configChanged = false;
        }

        private static XmlElement AddElement(XmlElement parent, string name, string text)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Throws with the message that MainWindow shows, such as "Valor não está na faixa
        /// [1 .. 247].", when the value lies outside min .. max.
        /// </summary>
        private static void CheckRange(int value, int min, int max)
        {
            if (value < min || value > max)
            {
                throw new ApplicationException("Valor não está na faixa [" + min + " .. " + max + "].");
            }
        }

        /// <summary>
        /// Stores a value that differs from the held one, sets ConfigChanged and raises Changed.
        /// </summary>
        private void SetValue<T>(ref T field, T value) where T : IEquatable<T>
        {
            if (!field.Equals(value))
            {
                field = value;
                this.m_configChanged = true;
                if (Changed != null)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        private const int RULE_COUNT = 32;

        private bool m_configChanged;
        private byte m_modbusBaudRate;
        private byte m_modbusParity;
        private ushort m_modbusScanTime;
        private ushort m_modbusResponseTimeout = 10;
        private byte m_modbusRetries;
        private byte m_modbusInterframeSilence;
        private byte m_deviceDiagnostics;
        private byte m_controlRegister;
        private int m_inBufAddr;
        private int m_outBufAddr;
        private byte[] m_modbusFunctionCode = new byte[RULE_COUNT];
        private byte[] m_modbusSlaveAddress = new byte[RULE_COUNT];
        private ushort[] m_startAddress = new ushort[RULE_COUNT];
        private ushort[] m_numberOfVariables = new ushort[RULE_COUNT];
        private byte[] m_byteSwap = new byte[RULE_COUNT];
        private byte[] m_writeTrigger = new byte[RULE_COUNT];
        private byte[] m_enabled = new byte[RULE_COUNT];
    }
}
