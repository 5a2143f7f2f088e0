/*
 * Keeps a device's settings as an ordered list of text key/value pairs and moves them to and from
 * UTF-8 bytes of "key=value" lines, with typed properties over individual keys. SetData clears the
 * list, parses every line into it and then raises one change notification for all properties.
 * GetData writes the list back out in its stored order. DNS entries arrive as "DNS=<n> <address>"
 * and are held under keys such as "DNS2", so GetData turns DNS1 to DNS3 back into the grouped
 * form. Property setters update one entry and raise a change notification for that property,
 * except CEnable, which raises none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore
{
    /// <summary>
    /// A C# reference implementation of the Coldfire processor
    /// </summary>
    internal class ColdfireData : INotifyPropertyChanged
    {
        /// <summary>
        /// Construct the Coldfire core with default values
        /// </summary>
        public ColdfireData()
        {

        }

        /// <summary>
        /// Clear out the current parameters
        /// </summary>
        public void Reset()
        {
            // Only the list is emptied; no notification is raised here, so SetData notifies after
            // refilling it.
            m_settings.Clear();
        }
        /// <summary>
        /// Parse the data from ascii string to name value pair
        /// </summary>
        /// <param name="dataIn"></param>
        public void SetData(byte[] dataIn)
        {
            UTF8Encoding encoding = new UTF8Encoding();

            //Clear out the current values
            Reset();

            string blockString = encoding.GetString(dataIn, 0, dataIn.Length);
            // The split is on each '\r' and '\n' separately, so "a=1\r\nb=2" yields "a=1", "",
            // "b=2"; the empty entry has no '=' and is skipped below.
            string[] lines = blockString.Split("\r\n".ToCharArray());

            foreach (string line in lines)
            {
                string[] pair = line.Split("=".ToCharArray(), 2);
                // A line with no '=' is dropped. Only the first '=' separates key from value, so a
                // value may itself contain '='.
                if (pair.Length != 2) continue;

                //Grouped settings carry an index and a value
                if ("DNS" == pair[0].Trim())
                {
                    string[] subPair = pair[1].Split(" ".ToCharArray());
                    if (subPair.Length != 2) continue;

                    // A repeated key overwrites the earlier value in place, so the last occurrence
                    // wins but keeps the first one's position.
                    SetSetting("DNS" + subPair[0].Trim(), subPair[1].Trim());
                }
                else
                    SetSetting(pair[0].Trim(), pair[1].Trim());
            }

            // A null property name tells listeners that every property may have changed.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Convert the current values into serial data
        /// </summary>
        /// <returns></returns>
        public byte[] GetData()
        {
            //Build the settings as ini style lines
            string blockString = "";

            // Lines come out in list order, which is the order in which each key was first parsed
            // or set.
            foreach (KeyValuePair<string, string> currentSetting in m_settings)
            {
                if (currentSetting.Key == "DNS1" || currentSetting.Key == "DNS2" || currentSetting.Key == "DNS3")
                    blockString = blockString + "DNS=" + currentSetting.Key.Substring(currentSetting.Key.Length - 1) + " " + currentSetting.Value + "\r\n";
                else
                    blockString = blockString + currentSetting.Key + "=" + currentSetting.Value + "\r\n";
            }

            // GetBytes emits no byte-order mark, only the encoded text.
            return (new System.Text.UTF8Encoding()).GetBytes(blockString);
        }

        /// <summary>
        /// Modify the Setting in the current config
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SetSetting(string key, string value)
        {
            //Find if this setting exists
            int? index = FindSetting(key);

            //If this setting does exist, update it
            if(index.HasValue) m_settings[index.Value] = new KeyValuePair<string,string>(key, value);
            //Otherwise, create a new setting
            else m_settings.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Find the index of a named setting, or return null if not found
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private int? FindSetting(string key)
        {
            // Linear scan with an ordinal, case-sensitive match; returns the index of the first
            // pair whose key matches.
            int counter = 0;
            foreach (KeyValuePair<string, string> currentSetting in m_settings)
            {
                if (currentSetting.Key == key) return counter;
                counter++;
            }

            return null;
        }

        /// <summary>
        /// Get the Current Setting or null if not found
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetSetting(string key)
        {
            // An absent key gives null, while a key stored with an empty value gives an empty
            // string.
            int? currentIndex = FindSetting(key);

            if (currentIndex.HasValue)
                return m_settings[currentIndex.Value].Value;

            return null;
        }

        #region Gets and Sets

        /// <summary>
        /// GetPassed and SetPassed live in their own fields rather than in the settings list, so
        /// SetData, Reset and GetData leave them alone.
        /// </summary>
        public bool GetPassed
        {   
			get { return m_getPassed; }
            set { m_getPassed = value; NotifyPropertyChanged("GetPassed"); }
        }
		public bool SetPassed
        {   
			get { return m_setPassed; }
            set { m_setPassed = value; NotifyPropertyChanged("SetPassed"); }
		}

        public string IPAddress
        {
            get { return GetSetting("IPAddress"); }
            set { SetSetting("IPAddress", value); NotifyPropertyChanged("IPAddress"); }
        }
        public string SubnetMask
        {
            get { return GetSetting("SubnetMask"); }
            set { SetSetting("SubnetMask", value); NotifyPropertyChanged("SubnetMask"); }
        }
        public string Gateway
        {
            get { return GetSetting("Gateway"); }
            set { SetSetting("Gateway", value); NotifyPropertyChanged("Gateway"); }
        }
        public bool? DHCP
        {
            get 
            {
				string blockValue = GetSetting("DHCP");
				
				// An absent key gives null; otherwise the result is true only when the text reads
				// "true" in any letter case, and any other text gives false.
				if(blockValue == null) return null;
				if(blockValue.ToLower() == "True") return true;
				else if(blockValue.ToLower() == "true") return true;
				
				return false;
			}
            set 
			{
				// The setting is stored as the text "True" or "False".
				if(value.Value)
					SetSetting("DHCP", "True");
				else
					SetSetting("DHCP", "False");
				
				NotifyPropertyChanged("DHCP"); 
			}
        }
        
		public string DNS1
        {
            get { return GetSetting("DNS1"); }
            set { SetSetting("DNS1", value); NotifyPropertyChanged("DNS1"); }
        }
		public string DNS2
        {
            get { return GetSetting("DNS2"); }
            set { SetSetting("DNS2", value); NotifyPropertyChanged("DNS2"); }
        }
		public string DNS3
        {
            get { return GetSetting("DNS3"); }
            set { SetSetting("DNS3", value); NotifyPropertyChanged("DNS3"); }
        }

        public string CIPAddress
        {
            // The stored key is spelled "CipAddress", while the change notification uses
            // "CIPAddress".
            get { return GetSetting("CipAddress"); }
            set { SetSetting("CipAddress", value); NotifyPropertyChanged("CIPAddress"); }
        }
        public string CHostname
        {
            get { return GetSetting("CHostname"); }
            set { SetSetting("CHostname", value); NotifyPropertyChanged("CHostname"); }
        }
		public ushort? CPort
		{
			get 
			{
				string blockValue = GetSetting("CPort");
				
				if(blockValue == null) return null;
                // Convert.ToUInt16 throws on text that is not a number or that is above 65535.
                return Convert.ToUInt16(blockValue);
			}
		    set { SetSetting("CPort", VirtualBlackfin.BoardStrings.Convert2String(value)); NotifyPropertyChanged("CPort"); }
		}
		public uint? CTimeout
        {
			get 
			{
				string blockValue = GetSetting("CTimeout");
				
				if(blockValue == null) return null;
                return Convert.ToUInt32(blockValue);
			}
		    set { SetSetting("CTimeout", VirtualBlackfin.BoardStrings.Convert2String(value)); NotifyPropertyChanged("CTimeout"); }
		}
		public bool? CEnable
		{
            get
            {
                string blockValue = GetSetting("CEnable");

                if (blockValue == null) return null;
                // The value is stored as a number, and any nonzero number reads as true, e.g. "1"
                // gives true and "0" gives false.
                return Convert.ToBoolean(Convert.ToUInt32(blockValue));
            }
            // true is written as "1" and false as "0".
            set { SetSetting("CEnable", Convert.ToString(Convert.ToUInt32(value))); }
		}
	
        public string Password
        {
			get { return GetSetting("Password"); }
            set { SetSetting("Password", value); NotifyPropertyChanged("Password"); }
        }

        public string Version
        {   
			// Read-only; it can only be filled through SetData from a "SysVersion" line.
			get { return GetSetting("SysVersion");}
            
        }

        public string MacAddress
        {
            get 
            { 
    			string setting1 = GetSetting("SysMACAddressH");
    			string setting2 = GetSetting("SysMACAddressL");
    			
    			// Both halves must be present, or no address is formed.
    			if(setting1 == null) return null;
    			if(setting2 == null) return null;
    
                byte[] bufferH = null;
                byte[] bufferL = null;
                List<byte> macBack = new List<byte>();
    
                // Each half is stored as a decimal 32-bit number; BitConverter returns host byte
                // order, and on a little-endian host index 3 is the most significant byte.
                bufferH = BitConverter.GetBytes(Convert.ToUInt32(setting1));
                bufferL = BitConverter.GetBytes(Convert.ToUInt32(setting2));
    
    			// The high word supplies the first four bytes and the top two bytes of the low
    			// word finish the address, e.g. H=305419896 (0x12345678) and L=2596012032
    			// (0x9ABC0000) give "12-34-56-78-9A-BC"; the low 16 bits of L are dropped.
    			macBack.Add(bufferH[3]);
    			macBack.Add(bufferH[2]);
                macBack.Add(bufferH[1]);
                macBack.Add(bufferH[0]);
                macBack.Add(bufferL[3]);
                macBack.Add(bufferL[2]);
                
                return BitConverter.ToString(macBack.ToArray());
            }
        }
		#endregion

        #region INotifyPropertyChanged Members

		private bool m_setPassed = false;
        private bool m_getPassed = false;
        /// <summary>
        /// A list rather than a dictionary keeps insertion order for GetData; SetSetting keeps each
        /// key unique within it.
        /// </summary>
        private List<KeyValuePair<string, string>> m_settings = new List<KeyValuePair<string, string>>();
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
