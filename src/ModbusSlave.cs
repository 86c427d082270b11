/*
 * Holds one slave's Modbus points in four tables sorted by address, where each address maps to a
 * list so several points can share it. A separate per-address record tracks read and write
 * clashes. The Mark methods set a flag for an address and create its record the first time that
 * address is marked. The Has methods read that flag back and return false for any address never
 * marked. Read and write flags are independent, so marking one never clears the other. The code
 * here neither fills the tables nor checks that a marked address really holds more than one entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace LMPWizard
{
    /// <summary>
    /// This class represents all data from the config XML of one slave
    /// </summary>
    class ModbusSlave
    {
        /// <summary>
        /// A list of all discrete input addresses of this slave ordered by address.
        /// A mapping to a list of discrete inputs is required because we allow conflicts (e.g. mapped to the same address)
        /// Key: Address, value: List of DiscreteInputs at that address
        /// </summary>
        public SortedList<uint, List<DiscreteInput>> DiscreteInputs { get { return m_discreteInputs; } }
        /// <summary>
        /// A list of all Coil addresses of this slave ordered by address.
        /// A mapping to a list of coils is required because we allow conflicts (e.g. mapped to the same address)
        /// Key: Address, value: List of Coils at that address
        /// </summary>
        public SortedList<uint, List<Coil>> Coils { get { return m_coils; } }
        /// <summary>
        /// A list of all Input Register addresses of this slave ordered by address.
        /// A mapping to a list of Input Registers is required because we allow conflicts (e.g. mapped to the same address)
        /// Key: Address, value: List of Input Registers at that address
        /// </summary>
        public SortedList<uint, List<InputRegister>> InputRegisters { get { return m_inputRegisters; } }
        /// <summary>
        /// A list of all Holding Register addresses of this slave ordered by address.
        /// A mapping to a list of Holding Registers is required because we allow conflicts (e.g. mapped to the same address)
        /// Key: Address, value: List of Holding Registers at that address
        /// </summary>
        public SortedList<uint, List<HoldingRegister>> HoldingRegisters { get { return m_holdingRegisters; } }

        /// <summary>
        /// The four tables start empty and are exposed only through getters, so callers add to and
        /// read from these same instances. SortedList keeps keys ascending: adding addresses 10, 3
        /// and 7 enumerates them as 3, 7, 10.
        /// </summary>
        private SortedList<uint, List<DiscreteInput>> m_discreteInputs = new SortedList<uint, List<DiscreteInput>>();
        private SortedList<uint, List<Coil>> m_coils = new SortedList<uint, List<Coil>>();
        private SortedList<uint, List<InputRegister>> m_inputRegisters = new SortedList<uint, List<InputRegister>>();
        private SortedList<uint, List<HoldingRegister>> m_holdingRegisters = new SortedList<uint, List<HoldingRegister>>();
        /// <summary>
        /// One record per marked address. Both flags default to false, so a record created by a
        /// read mark keeps Write false until MarkWriteConflict is called for that address.
        /// </summary>
        private class Conflict
        {
            public bool Read;
            public bool Write;
        }
        /// <summary>
        /// Keyed by address number alone, so one clash record is shared by all four point kinds
        /// that use the same address.
        /// </summary>
        private SortedList<uint, Conflict> m_conflictMarker = new SortedList<uint, Conflict>();
        /// <summary>
        /// Remember that there is more than one mapping to this Modbus address which are all marked as read conflicts
        /// </summary>
        /// <param name="address">the address where multiple mappings for read are present</param>
        public void MarkReadConflict(uint address)
        {
            // An existing record is updated in place, so a Write flag already set on this address
            // stays set.
            if (m_conflictMarker.ContainsKey(address))
            {
                m_conflictMarker[address].Read = true;
            }
            else
            {
                // First mark for this address: the new record has only Read set.
                Conflict c = new Conflict();
                c.Read = true;
                m_conflictMarker[address] = c;
            }
        }
        /// <summary>
        /// Query if more than one mapping to this address are present that are all marked as read conflicts
        /// </summary>
        /// <param name="address">the address to query</param>
        /// <returns>true if there is more than one mapping to this address which are all marked as read conflicts false otherwise</returns>
        public bool HasReadConflict(uint address)
        {
            // The ContainsKey check keeps the indexer from throwing KeyNotFoundException for an
            // address that was never marked.
            if (m_conflictMarker.ContainsKey(address))
            {
                return m_conflictMarker[address].Read;
            }
            return false;
        }
        /// <summary>
        /// Query if more than one mapping to this address are present that are all marked as write conflicts
        /// </summary>
        /// <param name="address">the address to query</param>
        /// <returns>true if there is more than one mapping to this address which are all marked as write conflicts false otherwise</returns>
        public bool HasWriteConflict(uint address)
        {
            if (m_conflictMarker.ContainsKey(address))
            {
                return m_conflictMarker[address].Write;
            }
            return false;
        }
        /// <summary>
        /// Remember that there is more than one mapping to this Modbus address which are all marked as write conflicts
        /// </summary>
        /// <param name="address">the address where multiple mappings for write are present</param>
        public void MarkWriteConflict(uint address)
        {
            // Mirrors MarkReadConflict. Marking the same address twice is harmless, because the
            // flag simply stays true.
            if (m_conflictMarker.ContainsKey(address))
            {
                m_conflictMarker[address].Write = true;
            }
            else
            {
                Conflict c = new Conflict();
                c.Write = true;
                m_conflictMarker[address] = c;
            }
        }
    }
}
