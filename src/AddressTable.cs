/*
 * Lays out all 32 rules of a Configuration in the device buffers and indexes every Modbus coil,
 * discrete input and register they touch, grouped by slave address. The constructor walks rules 1
 * to 32 in order with two cursors: one in the input buffer for read functions and one in the
 * output buffer for write functions. Each Create method places its rule at the cursor, records the
 * bit or byte pair of each variable in the matching ModbusSlave table, and returns the number of
 * bytes used so the caller can advance the cursor. Entries for one address build up across rules,
 * and that is how the code finds several rules on the same address.
 */
using System.Collections.Generic;

namespace LMPWizard
{
    class AddressTable
    {
        public AddressTable(Configuration config)
        {
            // When DeviceDiagnostics is 0, input rules begin 42 bytes past the input base;
            // otherwise they begin at the base. Output rules likewise begin 16 bytes in when
            // ControlRegister is 0. For example, InBufAddr 0 with DeviceDiagnostics 0 puts the
            // first read rule at byte 42.
            int currInAddr = ((config.DeviceDiagnostics == 0) ? config.InBufAddr + 42 : config.InBufAddr);
            int currOutAddr = ((config.ControlRegister == 0) ? config.OutBufAddr + 16 : config.OutBufAddr);
            // Rule order sets the layout: each rule of one direction starts right after the
            // previous rule of that direction, so moving a rule shifts every later address. A
            // function code outside the eight cases below creates no rule, leaves that Rules slot
            // null and moves neither cursor.
            for (int rule = 1; rule <= 32; rule++)
            {
                // The function code picks the layout method. Enabled and trigger pass through to
                // the Rule unchanged.
                ModbusFunction function = (ModbusFunction)config.GetModbusFunctionCode(rule);
                ushort regs = config.GetNumberOfVariables(rule);
                byte slaveAddr = config.GetModbusSlaveAddress(rule);
                ushort startAddr = config.GetStartAddress(rule);
                WriteTrigger trigger = (WriteTrigger)config.GetWriteTrigger(rule);
                byte enabled = config.GetEnabled(rule);

                switch (function)
                {
                    case ModbusFunction.ReadCoils:
                        // Read functions advance only the input cursor. For example, a
                        // holding-register read of 3 registers at byte 42 covers 42..47 and moves
                        // the cursor to 48.
                        currInAddr = currInAddr + CreateReadCoilsRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currInAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.ReadDiscreteInputs:
                        currInAddr = currInAddr + CreateReadDiscreteInputsRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currInAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.ReadHoldingRegisters:
                        currInAddr = currInAddr + CreateReadHoldingRegistersRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currInAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.ReadInputRegisters:
                        currInAddr = currInAddr + CreateReadInputRegistersRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currInAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.WriteMultipleCoils:
                        // Write functions advance only the output cursor, independent of the input
                        // one.
                        currOutAddr = currOutAddr + CreateWriteMultipleCoilsRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currOutAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.WriteSingleCoil:
                        currOutAddr = currOutAddr + CreateWriteSingleCoilRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currOutAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.WriteSingleRegister:
                        currOutAddr = currOutAddr + CreateWriteSingleRegisterRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currOutAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                    case ModbusFunction.WriteMultipleRegisters:
                        currOutAddr = currOutAddr + CreateWriteMultipleRegistersRule(rule, regs, slaveAddr, startAddr, trigger, enabled, currOutAddr, config.InBufAddr, config.OutBufAddr);
                        break;
                }
            }
        }

        /// <summary>
        /// Slaves sorted by slave address; each one holds the per-address entry lists filled by the
        /// Create methods.
        /// </summary>
        public SortedList<byte, ModbusSlave> Slaves
        {
            get { return this.m_slaves; }
        }

        /// <summary>
        /// Indexed by rule number minus one; a slot stays null when its rule's function is not
        /// handled.
        /// </summary>
        public Rule[] Rules
        {
            get { return this.m_rules; }
        }

        private int CreateReadCoilsRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currInAddr, int inBufAddr, int outBufAddr)
        {
            // Coils are packed one bit each, eight per byte, so the byte count is ((regs - 1) / 8)
            // + 1. That gives 2 bytes for 10 coils and 1 byte for 8. It also gives 1 byte for 0
            // coils, because -1 / 8 truncates to 0, while the loop then runs no times.
            int count = ((regs - 1) / 8) + 1;
            // The rule is built before the loop so every entry can point to it. Its end address is
            // the last byte used: 2 bytes from byte 50 give 50..51.
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currInAddr, currInAddr + count - 1, inBufAddr, outBufAddr, Operation.Read, trigger, enabled);
            int firstByte = currInAddr;
            byte firstBit = 0;

            // Runs from startAddr up to but not including startAddr + regs. The sum is computed as
            // int, so it cannot wrap near the top of the ushort range.
            for (uint coil = startAddr; coil < (startAddr + regs); coil++)
            {
                uint coilKey = coil;
                Discrete entry = new Discrete(firstByte, firstBit);
                // The slave for this address is created on first use, so a rule whose loop runs
                // zero times adds no slave.
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                // Coil reads and coil writes share the slave's Coils table, so one address can
                // carry both.
                SortedList<uint, List<Coil>> coils = slave.Coils;
                List<Coil> coilAddr = null;
                if (!coils.ContainsKey(coilKey))
                {
                    coilAddr = new List<Coil>();
                    coils[coilKey] = coilAddr;                   
                }
                else
                {
                    coilAddr = coils[coilKey];  
                }

                // A read goes into the first entry at this address that has no read yet, so a coil
                // written by an earlier rule gets the read on the same Coil object. A new Coil is
                // added only when every entry already has a read.
                bool hasRead = false;
                foreach (Coil coilEntry in coilAddr)
                {
                    if (!coilEntry.IsRead())
                    {
                        coilEntry.SetRead(entry, this.m_rules[ruleNumber - 1]);
                        hasRead = true;
                        break;
                    }
                }

                if (!hasRead)
                {
                    Coil coilEntry = new Coil(entry, Operation.Read, this.m_rules[ruleNumber - 1]);
                    coilAddr.Add(coilEntry);
                }

                // Once an address is marked, the count is skipped. Otherwise, two or more entries
                // holding a read mean several rules read the same coil.
                if (!slave.HasReadConflict(coilKey))
                {
                    int readCount = 0;
                    foreach (Coil coilEntry in coilAddr)
                    {
                        if (coilEntry.IsRead())
                        {
                            readCount++;
                        }
                    }
                    
                    if (readCount > 1)
                    {
                        slave.MarkReadConflict(coilKey);
                    }
                }
                
                // The bit runs 0..7 and then wraps into the next byte, so 10 coils from byte 50
                // land at [50:0]..[50:7], [51:0] and [51:1].
                firstBit++;
                if (firstBit == 8)
                {
                    firstBit = 0;
                    firstByte++;
                }
            }
            return count;
        }

        private int CreateReadDiscreteInputsRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currInAddr, int inBufAddr, int outBufAddr)
        {
            // Uses the same bit packing and byte count as coil reads. Discrete inputs can only be
            // read, so every rule appends its own DiscreteInput.
            int count = ((regs - 1) / 8) + 1;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currInAddr, currInAddr + count - 1, inBufAddr, outBufAddr, Operation.Read, trigger, enabled);
            int firstByte = currInAddr;
            byte firstBit = 0;

            for (uint coil = startAddr; coil < (startAddr + regs); coil++)
            {
                // Discrete inputs are keyed by address plus 100000, so input 7 is stored under
                // 100007 in the slave's DiscreteInputs table.
                uint coilKey = coil + 100000;
                Discrete entry = new Discrete(firstByte, firstBit);
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                SortedList<uint, List<DiscreteInput>> discInputs = slave.DiscreteInputs;
                List<DiscreteInput> discInputAddr = null;
                if (!discInputs.ContainsKey(coilKey))
                {
                    discInputAddr = new List<DiscreteInput>();
                    discInputs[coilKey] = discInputAddr;
                }
                else
                {
                    discInputAddr = discInputs[coilKey];
                }

                
                DiscreteInput discInputResult = new DiscreteInput(entry, this.m_rules[ruleNumber - 1]);
                discInputAddr.Add(discInputResult);
                

                // Every entry here is a reader, so a second entry at one key is enough to mark the
                // conflict.
                if (!slave.HasReadConflict(coilKey) && discInputAddr.Count > 1)
                {
                    slave.MarkReadConflict(coilKey);
                }

                firstBit++;
                if (firstBit == 8)
                {
                    firstBit = 0;
                    firstByte++;
                }
            }
            return count;
        }

        private int CreateReadHoldingRegistersRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currInAddr, int inBufAddr, int outBufAddr)
        {
            // Each register takes two bytes, so the byte count is regs * 2 and 3 registers need 6
            // bytes. With regs 0 the count is 0 and the rule's end address lies one below its
            // start.
            int count = regs * 2;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currInAddr, currInAddr + count - 1, inBufAddr, outBufAddr, Operation.Read, trigger, enabled);
            int firstByte = currInAddr;
            
            for (uint register = startAddr; register < (startAddr + regs); register++)
            {
                // Holding registers are keyed by address plus 400000, so register 12 becomes
                // 400012. Single and multiple register writes use the same key, so reads and
                // writes of one register meet in one list.
                uint regKey = register + 400000;
                // The register's two bytes sit at firstByte and firstByte + 1, recorded as MSB and
                // LSB.
                Register entry = new Register(firstByte, firstByte + 1);
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                SortedList<uint, List<HoldingRegister>> holdingRegs = slave.HoldingRegisters;
                List<HoldingRegister> regAddr = null;
                if (!holdingRegs.ContainsKey(regKey))
                {
                    regAddr = new List<HoldingRegister>();
                    holdingRegs[regKey] = regAddr;
                }
                else
                {
                    regAddr = holdingRegs[regKey];
                }

                // As with coils, the read goes into the first entry that lacks one, so a register
                // written earlier and read here shares one HoldingRegister.
                bool hasRead = false;
                foreach (HoldingRegister regEntry in regAddr)
                {
                    if (!regEntry.IsRead())
                    {
                        regEntry.SetRead(entry, this.m_rules[ruleNumber - 1]);
                        hasRead = true;
                        break;
                    }
                }

                if (!hasRead)
                {
                    HoldingRegister regEntry = new HoldingRegister(entry, Operation.Read, this.m_rules[ruleNumber - 1]);
                    regAddr.Add(regEntry);
                }

                // Only entries that carry a read count toward a read conflict, so one read plus
                // one write at a register does not mark it.
                if (!slave.HasReadConflict(regKey))
                {
                    int readCount = 0;
                    foreach (HoldingRegister regEntry in regAddr)
                    {
                        if (regEntry.IsRead())
                        {
                            readCount++;
                        }
                    }

                    if (readCount > 1)
                    {
                        slave.MarkReadConflict(regKey);
                    }
                }

                firstByte += 2;
            }
            return count;
        }

        private int CreateReadInputRegistersRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currInAddr, int inBufAddr, int outBufAddr)
        {
            // Laid out like holding-register reads, two bytes per register. Input registers are
            // read-only, so each rule appends a new InputRegister.
            int count = regs * 2;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currInAddr, currInAddr + count - 1, inBufAddr, outBufAddr, Operation.Read, trigger, enabled);
            int firstByte = currInAddr;
            
            for (uint register = startAddr; register < (startAddr + regs); register++)
            {
                // Keyed by address plus 300000, so input register 4 becomes 300004.
                uint regKey = register + 300000;
                Register entry = new Register(firstByte, firstByte + 1);
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                SortedList<uint, List<InputRegister>> inputRegs = slave.InputRegisters;
                List<InputRegister> inputRegAddr = null;
                if (!inputRegs.ContainsKey(regKey))
                {
                    inputRegAddr = new List<InputRegister>();
                    inputRegs[regKey] = inputRegAddr;
                }
                else
                {
                    inputRegAddr = inputRegs[regKey];
                }

                InputRegister inputRegResult = new InputRegister(entry, this.m_rules[ruleNumber - 1]);
                inputRegAddr.Add(inputRegResult);
            
                // As with discrete inputs, a second entry at the key marks a read conflict.
                if (!slave.HasReadConflict(regKey) && inputRegAddr.Count > 1)
                {
                    slave.MarkReadConflict(regKey);
                }
                
                firstByte += 2;
            }
            return count;
        }

        private int CreateWriteMultipleCoilsRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currOutAddr, int inBufAddr, int outBufAddr)
        {
            // Same bit packing as coil reads, but placed at the output cursor with the rule marked
            // as a write.
            int count = ((regs - 1) / 8) + 1;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currOutAddr, currOutAddr + count - 1, inBufAddr, outBufAddr, Operation.Write, trigger, enabled);
            int firstByte = currOutAddr;
            byte firstBit = 0;

            for (uint coil = startAddr; coil < (startAddr + regs); coil++)
            {
                uint coilKey = coil;
                Discrete entry = new Discrete(firstByte, firstBit);
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                SortedList<uint, List<Coil>> coils = slave.Coils;
                List<Coil> coilAddr = null;
                if (!coils.ContainsKey(coilKey))
                {
                    coilAddr = new List<Coil>();
                    coils[coilKey] = coilAddr;
                }
                else
                {
                    coilAddr = coils[coilKey];
                }

                // A write goes into the first entry with no write of either kind, so it can pair
                // with an earlier read of the same coil.
                bool hasWrite = false;
                foreach (Coil coilEntry in coilAddr)
                {
                    if (!coilEntry.IsWritten())
                    {
                        coilEntry.SetWrite(entry, this.m_rules[ruleNumber - 1]);
                        hasWrite = true;
                        break;
                    }
                }

                if (!hasWrite)
                {
                    Coil coilEntry = new Coil(entry, Operation.Write, this.m_rules[ruleNumber - 1]);
                    coilAddr.Add(coilEntry);
                }

                // Two or more written entries at one coil, from either write function, mark a
                // write conflict.
                if (!slave.HasWriteConflict(coilKey))
                {
                    int writeCount = 0;
                    foreach (Coil coilEntry in coilAddr)
                    {
                        if (coilEntry.IsWritten())
                        {
                            writeCount++;
                        }
                    }

                    if (writeCount > 1)
                    {
                        slave.MarkWriteConflict(coilKey);
                    }
                }

                firstBit++;
                if (firstBit == 8)
                {
                    firstBit = 0;
                    firstByte++;
                }
            }
            return count;
        }

        private int CreateWriteSingleCoilRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currOutAddr, int inBufAddr, int outBufAddr)
        {
            // A single coil write always reserves two output bytes, whatever regs holds, and
            // covers only the coil at startAddr.
            int count = 2;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currOutAddr, currOutAddr + count - 1, inBufAddr, outBufAddr, Operation.Write, trigger, enabled);
            uint coilKey = startAddr;
            // The two bytes are stored as a Register pair rather than a bit; Coil keeps this in
            // its separate single-write slot.
            Register entry = new Register(currOutAddr, currOutAddr + 1);
            ModbusSlave slave = null;
            if (!this.m_slaves.ContainsKey(slaveAddr))
            {
                slave = new ModbusSlave();
                this.m_slaves[slaveAddr] = slave;
            }
            else
            {
                slave = this.m_slaves[slaveAddr];
            }

            SortedList<uint, List<Coil>> coils = slave.Coils;
            List<Coil> coilAddr = null;
            if (!coils.ContainsKey(coilKey))
            {
                coilAddr = new List<Coil>();
                coils[coilKey] = coilAddr;
            }
            else
            {
                coilAddr = coils[coilKey];
            }

            bool hasWrite = false;
            foreach (Coil coilEntry in coilAddr)
            {
                if (!coilEntry.IsWritten())
                {
                    // The chosen entry has neither write field set, so only its single-write slot
                    // gets filled.
                    coilEntry.SetWriteSingle(entry, this.m_rules[ruleNumber - 1]);
                    hasWrite = true;
                    break;
                }
            }

            if (!hasWrite)
            {
                // This Coil constructor stores only the single write and its rule, leaving the
                // read slot empty.
                Coil coilEntry = new Coil(entry, this.m_rules[ruleNumber - 1]);
                coilAddr.Add(coilEntry);
            }

            if (!slave.HasWriteConflict(coilKey))
            {
                int writeCount = 0;
                foreach (Coil coilEntry in coilAddr)
                {
                    if (coilEntry.IsWritten())
                    {
                        writeCount++;
                    }
                }

                if (writeCount > 1)
                {
                    slave.MarkWriteConflict(coilKey);
                }
            }
            return count;
        }

        private int CreateWriteSingleRegisterRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currOutAddr, int inBufAddr, int outBufAddr)
        {
            // Writes one holding register using two output bytes, regardless of regs.
            int count = 2;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currOutAddr, currOutAddr + count - 1, inBufAddr, outBufAddr, Operation.Write, trigger, enabled);
            // Uses the same 400000-based key as holding-register reads and multiple writes, so
            // register 12 maps to 400012 and meets them there.
            uint regKey = (uint)startAddr + 400000;
            Register entry = new Register(currOutAddr, currOutAddr + 1);
            ModbusSlave slave = null;
            if (!this.m_slaves.ContainsKey(slaveAddr))
            {
                slave = new ModbusSlave();
                this.m_slaves[slaveAddr] = slave;
            }
            else
            {
                slave = this.m_slaves[slaveAddr];
            }

            SortedList<uint, List<HoldingRegister>> holdingRegs = slave.HoldingRegisters;
            List<HoldingRegister> regAddr = null;
            if (!holdingRegs.ContainsKey(regKey))
            {
                regAddr = new List<HoldingRegister>();
                holdingRegs[regKey] = regAddr;
            }
            else
            {
                regAddr = holdingRegs[regKey];
            }

            bool hasWrite = false;
            foreach (HoldingRegister regEntry in regAddr)
            {
                if (!regEntry.IsWritten())
                {
                    regEntry.SetWrite(entry, this.m_rules[ruleNumber - 1]);
                    hasWrite = true;
                    break;
                }
            }

            if (!hasWrite)
            {
                HoldingRegister regEntry = new HoldingRegister(entry, Operation.Write, this.m_rules[ruleNumber - 1]);
                regAddr.Add(regEntry);
            }

            if (!slave.HasWriteConflict(regKey))
            {
                int writeCount = 0;
                foreach (HoldingRegister regEntry in regAddr)
                {
                    if (regEntry.IsWritten())
                    {
                        writeCount++;
                    }
                }

                if (writeCount > 1)
                {
                    slave.MarkWriteConflict(regKey);
                }
            }
            
            return count;
        }

        private int CreateWriteMultipleRegistersRule(int ruleNumber, ushort regs, byte slaveAddr, ushort startAddr, WriteTrigger trigger, byte enabled, int currOutAddr, int inBufAddr, int outBufAddr)
        {
            // Two output bytes per register, regs * 2 in total; 4 registers from byte 16 occupy
            // 16..23.
            int count = regs * 2;
            this.m_rules[ruleNumber - 1] = new Rule(ruleNumber, currOutAddr, currOutAddr + count - 1, inBufAddr, outBufAddr, Operation.Write, trigger, enabled);
            int firstByte = currOutAddr;
            
            for (uint register = startAddr; register < (startAddr + regs); register++)
            {
                uint regKey = register + 400000;
                Register entry = new Register(firstByte, firstByte + 1);
                ModbusSlave slave = null;
                if (!this.m_slaves.ContainsKey(slaveAddr))
                {
                    slave = new ModbusSlave();
                    this.m_slaves[slaveAddr] = slave;
                }
                else
                {
                    slave = this.m_slaves[slaveAddr];
                }

                SortedList<uint, List<HoldingRegister>> holdingRegs = slave.HoldingRegisters;
                List<HoldingRegister> regAddr = null;
                if (!holdingRegs.ContainsKey(regKey))
                {
                    regAddr = new List<HoldingRegister>();
                    holdingRegs[regKey] = regAddr;
                }
                else
                {
                    regAddr = holdingRegs[regKey];
                }

                // Each register write goes into the first entry without a write, pairing with an
                // earlier read of that register when there is one.
                bool hasWrite = false;
                foreach (HoldingRegister regEntry in regAddr)
                {
                    if (!regEntry.IsWritten())
                    {
                        regEntry.SetWrite(entry, this.m_rules[ruleNumber - 1]);
                        hasWrite = true;
                        break;
                    }
                }

                if (!hasWrite)
                {
                    HoldingRegister regEntry = new HoldingRegister(entry, Operation.Write, this.m_rules[ruleNumber - 1]);
                    regAddr.Add(regEntry);
                }

                if (!slave.HasWriteConflict(regKey))
                {
                    int writeCount = 0;
                    foreach (HoldingRegister regEntry in regAddr)
                    {
                        if (regEntry.IsWritten())
                        {
                            writeCount++;
                        }
                    }

                    if (writeCount > 1)
                    {
                        slave.MarkWriteConflict(regKey);
                    }
                }

                firstByte += 2;
            }
            return count;
        }
        
        /// <summary>
        /// Shared across all Create calls, so entries from different rules meet under the same
        /// slave and key.
        /// </summary>
        private SortedList<byte, ModbusSlave> m_slaves = new SortedList<byte, ModbusSlave>();
        /// <summary>
        /// Fixed at 32 slots to match the rule loop in the constructor.
        /// </summary>
        private Rule[] m_rules = new Rule[32];
    }
}
