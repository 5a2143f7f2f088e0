using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel.Comms.Helpers { 
    /// <summary>
    /// Payload class for Flash Table operations
    /// </summary>
    internal class FlashCommsHelperPayload {

        /// <summary>
        /// The Virtual Blackfin List to operate on
        /// </summary>
        private readonly List<VirtualBlackfin> m_VBFs;
        /// <summary>
        /// The list is created once and never replaced, so callers fill it in place before starting
        /// an operation.
        /// </summary>
        internal List<VirtualBlackfin> VBFs {
            get { return m_VBFs; }
        }

        /// <summary>
        /// The list of flash entires to operate on
        /// </summary>
        private readonly List<BlackfinFlashEntry> m_FlashEntries;
        internal List<BlackfinFlashEntry> FlashEntries {
            get { return m_FlashEntries; }
        }
    
        /// <summary>
        /// FlashCommsHelperPayload Constructor
        /// </summary>
        internal FlashCommsHelperPayload() {
            m_VBFs = new List<VirtualBlackfin>();
            m_FlashEntries = new List<BlackfinFlashEntry>();
        }
    }
}
