/*
 * Holds one register's name, type, relay flag and script, tied to a flash ID that no method here
 * changes after construction. Setting the type to DISABLED clears name, relay flag and script, and
 * the constructor runs the same reset so a script object exists from the start. Swapping exchanges
 * two registers' data while each keeps its flash ID.
 */
using System;
using System.Reflection;

namespace PeopleCounterModel
{	
	/// <summary>
	/// Counter data model.
	/// View is IndividualCounterView the join between this model and that view is
	/// IndividualCounterViewModel
	/// </summary>
	public class  IndividualCounterModel
	{						                                                     
		/// <summary>
		/// Goes through a temporary model with flash ID 0xFFFF. Because the CounterType setter
		/// resets on DISABLED, the name and relay flag copied just before it are cleared whenever
		/// the source type is DISABLED, so a disabled register ends up with an empty name. Scripts
		/// are copied only for non-disabled types.
		/// </summary>
		internal static void SwapEntriesDataNotFlashID(IndividualCounterModel counter1, IndividualCounterModel counter2)
		{
			if(counter1 == null) throw new ArgumentNullException("register1", MethodBase.GetCurrentMethod().Name + " register1 can not be null");
			if(counter2 == null) throw new ArgumentNullException("register2", MethodBase.GetCurrentMethod().Name + " register2 can not be null");
			
			// Equal registers, including the same instance, are left as they are, so a self-swap
			// never resets the object before reading it.
			if(counter1.Equals(counter2)) return;
			
			ushort counter1FlashID = counter1.CounterFlashID;
			ushort counter2FlashID = counter2.CounterFlashID;
			
			IndividualCounterModel tempCounterModel = new IndividualCounterModel( 0xFFFF);
										
			tempCounterModel.CounterName = counter1.CounterName;
			tempCounterModel.CounterType = counter1.CounterType;		
			tempCounterModel.RelayOutputEnabled = counter1.RelayOutputEnabled;
			tempCounterModel.CounterType = counter1.CounterType;
            
			if(counter1.CounterType != AvailableCounterTypes.DISABLED)
			{
				tempCounterModel.CounterScript = CounterScriptModel.Copy(counter1.CounterScript);
			}
			
			counter1.ResetIndividualCounterModel();			
			counter1.CounterFlashID = counter1FlashID;				
			counter1.CounterName = counter2.CounterName;
			counter1.RelayOutputEnabled = counter2.RelayOutputEnabled;			
			counter1.CounterType = counter2.CounterType;
			if(counter2.CounterType != AvailableCounterTypes.DISABLED)
			{
				counter1.CounterScript = CounterScriptModel.Copy(counter2.CounterScript);
			}
															
			// counter2 must only be reset after counter1 has copied from it.
			counter2.ResetIndividualCounterModel();			
			counter2.CounterFlashID = counter2FlashID;				
			counter2.CounterName = tempCounterModel.CounterName;
			counter2.RelayOutputEnabled = tempCounterModel.RelayOutputEnabled;

			counter2.CounterType = tempCounterModel.CounterType;
			if(tempCounterModel.CounterType != AvailableCounterTypes.DISABLED)
			{
				counter2.CounterScript = CounterScriptModel.Copy(tempCounterModel.CounterScript);
			}			
		}
		
		private AvailableCounterTypes m_counterType = AvailableCounterTypes.DISABLED;
		
		internal AvailableCounterTypes CounterType
		{
			get
			{
				return m_counterType;
			}
			
			// Assigning DISABLED, even when already disabled, clears name, relay flag and script
			// contents but keeps type and flash ID.
			set
			{
				m_counterType = value;
				if(m_counterType == AvailableCounterTypes.DISABLED)
				{
					ResetIndividualCounterModel();
				}
			}
		}
		
		internal bool	RelayOutputEnabled
		{
			get;
			set;
		}
			
		internal	string CounterName
		{
			get; set;
		}
			
		internal	CounterScriptModel		CounterScript
		{
			get; private set;
		}		
		
		internal	IndividualCounterModel(ushort flashID)
		{
			ResetIndividualCounterModel();
			CounterFlashID = flashID;
		}
		
		internal	ushort	CounterFlashID
		{
            get;
            private set;
		}
		
		internal	ushort CounterIndex
		{
			// Offset from 0x1E10 in ushort arithmetic: 0x1E13 gives 3, while an ID below 0x1E10
			// wraps, e.g. 0x1E0F gives 65535.
			get { return (ushort)(CounterFlashID - 0x1E10); }
		}
		
		/// <summary>
		/// Resets the model, but maintains the FlashID
		/// </summary>
		private void ResetIndividualCounterModel()
		{				
			CounterName = string.Empty;
			RelayOutputEnabled = false;
            
			// The existing script is reset in place rather than replaced; a new one is made only
			// when none exists, as on the constructor's call.
			if(CounterScript != null)
			{
				 CounterScript.ResetScriptModel();
			}
			else
			{
				CounterScript = new CounterScriptModel();
			}
		}
        
		public override bool Equals(Object obj)
		{
			if (obj == null) return false;
			IndividualCounterModel cm = obj as IndividualCounterModel;
			if (cm == null) return false;
			
			if(	(cm.CounterScript==null && this.CounterScript!=null)
				|| ((cm.CounterScript!=null) && (this.CounterScript==null)) )
			{
				return false;
			}
			
			if( (cm.CounterScript!=null) && (this.CounterScript!=null) )
			{
				// RelayOutputEnabled is not compared; scripts are compared only when both exist,
				// and a missing script on one side makes them unequal.
				return 	(cm.CounterType == CounterType)
						&& (cm.CounterFlashID == CounterFlashID)
						&& string.Equals(cm.CounterName, CounterName)
						&& cm.CounterScript.Equals(CounterScript);
			}
			return 	(cm.CounterType == CounterType)
					&& (cm.CounterFlashID == CounterFlashID)
					&& string.Equals(cm.CounterName, CounterName);
		}
		
		public override int GetHashCode() 
		{		
			return CounterType.GetHashCode() ^ CounterName.GetHashCode() ^ CounterScript.GetHashCode() ^ CounterFlashID.GetHashCode();
		}
		
		public override string  ToString() 
		{
			if(CounterScript!=null)
			{
				return "Flash ID " + CounterFlashID.ToString() + " Index " + CounterIndex.ToString() + " Name " + CounterName + " Type " + CounterType + " Script " + CounterScript.CreateCounterScriptString();
			}
			
			return "Flash ID " + CounterFlashID.ToString() + " Index " + CounterIndex.ToString() + " Name " + CounterName + " Type " + CounterType + " No Script ";
		}
		
		internal string FriendlyName()
		{
			string output = string.Empty;
			
			// A type without a case leaves the prefix empty; the script's FriendlyString is
			// appended either way.
			switch(CounterType)
			{
				case AvailableCounterTypes.ALTERNATIVE:
				{
					output = "Alternative Register: ";
					break;
				}
				case AvailableCounterTypes.BASIC_EXTERNAL:
				{
					output = "External Register: ";
					break;
				}
				case AvailableCounterTypes.BASIC_LINE:
				{
					output = "Line Register: ";
					break;
				}
                case AvailableCounterTypes.CUSTOM:
                {
                    output = "Custom Register: ";
                    break;
                }
				case AvailableCounterTypes.DISABLED:
				{
					output = "Disabled Register: ";
					break;
				}
				case AvailableCounterTypes.SEQUENTIAL:
				{
					output = "Sequential Register: ";
					break;
				}
				case AvailableCounterTypes.SUMMATION:	
				{
					output = "Summation Register: ";
					break;
				}				
			}
			
			output += CounterScript.FriendlyString();
            
			return output;
		}
        
        
	}
}
