using System;
using System.Collections.Generic;

namespace PeopleCounterModel
{
    /// <summary>
    /// Single sensor log errors entry tied to CAN ID
    /// </summary>
    public class DeviceLogErrorCheckEntry
    {
        public int CanID { get; set; }
        public string BuildVersion { get; set; }
        public List<string> ErrorStrings { get; set; }
        /// <summary>
        /// Defaults leave an entry with CAN ID 0, an empty build version and an empty, non-null
        /// error list.
        /// </summary>
        public DeviceLogErrorCheckEntry()
        {
            CanID = 0;
            BuildVersion = string.Empty;
            ErrorStrings = new List<string>();
        }
    }
}
