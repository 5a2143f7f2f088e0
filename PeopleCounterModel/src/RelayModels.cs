/*
 * Data types for relay setup: a relay output identified by number and whether it is on CAN IO, one
 * relay's settings, and a register's relay options that write the enable flag back to the register
 * they wrap.
 */
namespace PeopleCounterModel
{
	public class AvailableRelay
	{
		public int    RelayID
		{
			get;
			set;
		}

        public bool OnCANIO
        {
            get;
            set;
        }

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			AvailableRelay ar = obj as AvailableRelay;
			if (ar == null) return false;

		    return ar.RelayID == RelayID && ar.OnCANIO == OnCANIO;
		}

		/// <summary>
		/// Doubling the ID frees the lowest bit for the CAN IO flag.
		/// </summary>
		public override int GetHashCode()
		{
			return (RelayID * 2) ^ (OnCANIO ? 1 : 0);
		}

		public override string ToString()
		{
            string str = string.Empty;

            // CAN IO IDs 0–7 show as IO1–IO8 and higher IDs count from R1, e.g. 8 gives R1 and 9
            // gives R2; other relays show ID + 1.
            if(OnCANIO)
            {
                if(RelayID <= 7)
                {
                    str = "CAN IO: IO" + (RelayID+1).ToString();
                }
                else
                {
                    str = "CAN IO: R" + (RelayID - 7).ToString();
                }
            }
            else
            {
                str = "Relay: " + (RelayID + 1).ToString();
            }
			
            return str;
		}
	}
						
	internal class RelaySettingsModel
	{
		public AvailableRelay    RelayIndex
		{
			get;
			set;
		}

		public ushort RelayFlashID
		{
			get;
			set;
		}

		public bool   Polarity
		{
			get;
			set;
		}

		public bool   HeartbeatEnabled
		{
			get;
			set;
		}

		public ushort HeartbeatPulseWidth
		{
			get;
			set;
		}

		public ushort HeartbeatPeriod
		{
			get;
			set;
		}

		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// With no Equals override, equality and hash stay reference-based.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			if (RelayIndex != null)
			{
				return RelayIndex.ToString();
			}

			return string.Empty;
		}
	}	
	
	internal class RelayCounterModel
	{
		private readonly IndividualCounterModel  m_counterModel;

		public bool Enabled
		{
			get;
			set;
		}

		public ushort Index
		{
			get;
			set;
		}

		public ushort PulseWidth
		{
			get;
			set;
		}

		public AvailableRelay  OnRelay
		{
			get;
			set;
		}
		
		public string Name
		{
			get;
			set;
		}

		public override string ToString()
		{
			return "Register " + (Index + 1).ToString();
		}
		
		internal RelayCounterModel(IndividualCounterModel counter)
		{
			m_counterModel = counter;
		}
		
		/// <summary>
		/// Only Enabled reaches the wrapped register; the other properties are not applied, and a
		/// null register makes this do nothing.
		/// </summary>
		internal void ApplySettings()
		{
			if(m_counterModel!=null)
			{
				m_counterModel.RelayOutputEnabled = Enabled;
			}
		}
	}
}
