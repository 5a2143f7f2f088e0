/*
 * Converts between a sensor's flash entries and an in-memory list of count lines, and tidies that
 * list. ParseFlashSettings clears the list and rebuilds it from entries, and CreateFlashEntries
 * turns the list back into entries. CompactCountlinesList shifts enabled lines toward the front.
 * All three work on the one list exposed by CountLines. The build version picks one of two layouts
 * in each method. Builds newer than the CAN IO minimum use sixteen slots at 0x1C10–0x1C1F with
 * separate name entries from 0x1D00, and the rest use eight slots at 0x1C00–0x1C07 with generated
 * names, so parse and create must get the same build version.
 */
using System.Windows;
using System.IO;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using System;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterModel
{
	/// <summary>
    /// Model for the current set of count lines. 
	/// </summary>
	class CountLinesModel
	{	
		internal CountLinesModel()
		{
			m_countLines = new List<IndividualCountLineModel>();
		}
		/// <summary>
		/// Returns the live list itself, not a copy, so callers that add, remove or reorder lines
		/// change this model directly.
		/// </summary>
		internal List<IndividualCountLineModel> CountLines
		{
			get
			{
				return m_countLines;
			}
		}			
		
		private readonly List<IndividualCountLineModel> m_countLines;		
		
		internal void Reset()
		{
			m_countLines.Clear();
		}
		
		/// <summary>
		/// Get a free Countline
		/// </summary>
		/// <returns>Returns null if no free CountLineModels available</returns>
		internal IndividualCountLineModel GetFreeDisabledCountLineModel()
		{			
			// Scans in list order and returns the first disabled line, so the lowest free slot is
			// reused first; an empty list, or one where every line is enabled, falls through to
			// null.
			foreach(IndividualCountLineModel	clm	in	m_countLines)
			{
				if(!clm.Enabled)
				{
					return clm;
				}
			}
			
			return null;
		}
        
        internal void CompactCountlinesList(string buildVersion)
        {
            // Newer builds skip compaction entirely and leave every line in its slot.
            if(BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                return;
            }
            
                // Each pass moves one enabled line into the earliest disabled slot, so the loop
                // ends once no enabled line follows the first disabled one. Example: E,D,E,D,E
                // becomes E,E,D,D,E, then E,E,E,D,D, then stops because nothing after index 3 is
                // enabled.
                bool compacted = false;
            
                while(!compacted)
                {
                    //Iterate over all count lines
                    //Find first disabled count line and find first enabled count line 
                    //Move settings from enabled line to disabled line.
                    
                int firstDisabledLine = -1;
                int firstEnabledLineAfterFirstDisabled = -1;
                
                for(int i = 0 ; i < CountLines.Count ; ++i)
                {
                    if(!CountLines[i].Enabled) 
                    {
                        firstDisabledLine = i;
                        break;
                    }
                }
                if(-1 == firstDisabledLine) compacted = true;
                else
                {
                    for(int index = firstDisabledLine; index < CountLines.Count; ++index)
                    {
                        if(CountLines[index].Enabled)
                        {
                            firstEnabledLineAfterFirstDisabled = index;
                            break;
                        }
                    }
                    
                    if(-1 == firstEnabledLineAfterFirstDisabled)
                    {
                        compacted = true;
                    }
                    else
                    {
                        // Only the data moves; each slot keeps its own name, so names stay bound
                        // to positions while settings shift forward. Disabling the source
                        // afterwards is what lets the next pass find the next gap.
                        CountLines[firstDisabledLine].MoveDataToHereWithoutName(CountLines[firstEnabledLineAfterFirstDisabled]);
                        CountLines[firstEnabledLineAfterFirstDisabled].DisableKeepName();
                    }
                }
            }
            
            // Runs after the loop, so every disabled line, including ones compaction never
            // touched, gets DisableKeepName applied.
            foreach(IndividualCountLineModel cl in CountLines)
            {
                if(!cl.Enabled)
                {
                    cl.DisableKeepName();
                }
            }
        }
				
		internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries, string buildVersion)
		{
			// Previously held lines are dropped first, so the list reflects only these entries;
			// slots with no entry or no data are absent rather than added as placeholders.
			CountLines.Clear();
			
            if(BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                // The name ID advances with every slot, found or not, so slot 7184 + k pairs with
                // name 7424 + k; in hex these are 0x1C10 + k and 0x1D00 + k, the same IDs
                // CreateFlashEntries writes.
                ushort flashIDForName = 7424;
                for(ushort flashIDForCountline = 7184 ; flashIDForCountline <= 7199 ; ++flashIDForCountline)
                {
                    BlackfinFlashEntry cannedEntry = FlashEntryHelpers.FindFlashEntry(entries, flashIDForCountline);
                    
                    if(cannedEntry!=null && cannedEntry.Data!=null)
                    {						
                        using (MemoryStream ms = new MemoryStream(cannedEntry.Data))
                        {
                            BinaryReader reader = new BinaryReader(ms);
                            // Use the flash ID as the index
                            IndividualCountLineModel clm = new IndividualCountLineModel(flashIDForCountline, buildVersion);
                            // This layout stores no relay flag, so relay output is always off for
                            // lines read here.
                            clm.RelayOutputEnabled = false;
                                                        
                            byte enabled = reader.ReadByte();                    
                            if(enabled >= 1)
                            {
                                clm.Enabled = true;
                            }
                            else
                            {
                                clm.Enabled = false;
                            }


                            // The second byte packs two nibbles: the high one selects deferred (2)
                            // or immediate (1), the low one the variant. Example: 0x21 gives 2 and
                            // 1, so DEFERRED; 0x10 gives 1 and 0, so IMMEDIATE_ANTI_DITHER. Every
                            // byte CreateFlashEntries writes maps back to its mode, and a high
                            // nibble other than 1 or 2 gives NOT_SET.
                            byte directionsAndModes = reader.ReadByte();
                            byte dispCounting = (byte)((directionsAndModes >> 4)  & 0x0F);
                            byte srcCounting = (byte)(directionsAndModes  & 0x0F);


                            if(dispCounting == 0x01)
                            {
                                if(srcCounting == 0x00)
                                {
                                    clm.CountMode = CountMode.IMMEDIATE_ANTI_DITHER;
                                }
                                else
                                {
                                    clm.CountMode = CountMode.IMMEDIATE;
                                }
                            }
                            else if(dispCounting == 0x02)
                            {
                                if(srcCounting == 0x01)
                                {
                                    clm.CountMode = CountMode.DEFERRED;
                                }
                                else if(srcCounting == 0x02)
                                {
                                    clm.CountMode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS;
                                }
                                else
                                {
                                    clm.CountMode = CountMode.DEFERRED_COUNT_U_TURNS;
                                }
                            }
                            else
                            {
                                clm.CountMode = CountMode.NOT_SET;
                            }

                            
                            if(clm.Enabled)
                            {
                                // No point count is stored here: little-endian 16-bit X,Y pairs
                                // are read until the data ends, so the entry's length sets the
                                // number of points, and a trailing fragment makes ReadInt16 throw.
                                // Disabled lines keep an empty point list.
                                while(reader.BaseStream.Position < reader.BaseStream.Length)
                                {								
                                    Point point = new Point();
                                    
                                    // These are to make sure we are doing signed an unsigned integer at the binary reading level
                                    point.X = reader.ReadInt16();
                                    point.Y = reader.ReadInt16();
                                    clm.CountlinePoints.Add(point);
                                }
                            }


                            BlackfinFlashEntry nameEntry = FlashEntryHelpers.FindFlashEntry(entries, flashIDForName);                            
                            clm.Name = FlashEntryHelpers.getString(nameEntry);
                            CountLines.Add(clm);
                        }
                    }
                    flashIDForName++;
                }
                return;
            }
            
            string countLineStr = "Line";
			for (ushort i = 0x1C00;i<=0x1C07;i++)
			{				
				BlackfinFlashEntry cannedEntry = FlashEntryHelpers.FindFlashEntry(entries, i);
				
				if(cannedEntry!=null&&cannedEntry.Data!=null)
				{						
					using (MemoryStream ms = new MemoryStream(cannedEntry.Data))
					{
						BinaryReader reader = new BinaryReader(ms);
						// Use the flash ID as the index
                        IndividualCountLineModel clm = new IndividualCountLineModel(i, buildVersion);
						// A value of 0 means disabled and any other value enabled; exactly 3 also
						// turns on relay output, so 1 gives enabled without relay.
						byte b = reader.ReadByte();					
						if(b>0)
						{
							clm.Enabled = true;
							if(b==3)
								clm.RelayOutputEnabled = true;
							else
								clm.RelayOutputEnabled = false;
						}
						else
						{
							clm.Enabled = false;
							clm.RelayOutputEnabled = false;
						}
						
						// An explicit count byte precedes the points, so exactly that many pairs
						// are read and later bytes are ignored; data too short for the count makes
						// the reader throw.
						byte count = reader.ReadByte();
						for (byte j = 0; j < count; j++)
						{								
							Point point = new Point();
							
							// These are to make sure we are doing signed an unsigned integer at the binary reading level
							point.X = reader.ReadInt16();
							point.Y = reader.ReadInt16();
							
							clm.CountlinePoints.Add(point);
						}
						ushort idx = (ushort)(i-0x1C00+1);
						clm.Name = countLineStr+" "+idx.ToString();
						CountLines.Add(clm);					
					}				
				}								
			}
		}
		
		/// <summary>
		/// Writes each line under its own key (its Number); slots past the end of CountLines are skipped.
		/// </summary>
		internal IList<BlackfinFlashEntry> CreateFlashEntries(string buildVersion)
		{
			IList<BlackfinFlashEntry> output = new List<BlackfinFlashEntry>();
            
            // List position p is taken for p from 0 to 15, but the entry key comes from the line's
            // Number, not from p. Each written line yields two entries, settings then name.
            if(BuildVersionValidator.BuildRevisionGreaterThan(buildVersion, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
			    for(ushort flashIDForCountline = 0x1C10 ; flashIDForCountline <= 0x1C1F ; ++flashIDForCountline)
				{
					// Positions past the end of the list give null and are skipped, so at most
					// sixteen lines are written.
					IndividualCountLineModel clm = (flashIDForCountline - 0x1C10) < CountLines.Count ? CountLines[flashIDForCountline - 0x1C10] : null;
                    
                    if(clm!=null)
                    {
                        BlackfinFlashEntry newCanned = new BlackfinFlashEntry();
                        newCanned.KeyID = clm.Number;
                        // A fixed 66-byte buffer holds two header bytes plus sixteen 4-byte
                        // points; a MemoryStream over a fixed array cannot grow, so more points
                        // would make the write throw.
                        newCanned.Data = new byte[66];

                        using (MemoryStream ms = new MemoryStream(newCanned.Data))
                        {
                            BinaryWriter writer = new BinaryWriter(ms);

                            if(clm.Enabled)
                            {
                                writer.Write((byte)1);
                            }
                            else
                            {
                                writer.Write((byte)0);
                            }
                            
                            // Uses the same nibble packing that ParseFlashSettings decodes: high
                            // nibble 2 for deferred, 1 for immediate, low nibble for the variant.
                            switch (clm.CountMode)
                            {
                                case CountMode.DEFERRED:
                                {
                                    writer.Write((byte) 0x21);				//0b 0010 0001 = deferred, dispatch
                                    break;
                                }

                                case CountMode.DEFERRED_COUNT_U_TURNS:
                                {
                                    writer.Write((byte) 0x20);				//0b 0010 0000 = deferred
                                    break;
                                }

                                case CountMode.DEFERRED_ONLY_COUNT_U_TURNS:
                                {
                                    writer.Write((byte)0x22);				//0b 0010 0010 = deferred
                                    break;
                                }

                                case CountMode.IMMEDIATE:
                                {
                                    writer.Write((byte) 0x11);				//0b 0001 0001 = immediate, dispatch
                                    break;
                                }

                                case CountMode.IMMEDIATE_ANTI_DITHER:
                                {

                                    //immediate, anti dither
                                    writer.Write((byte) 0x10);				//0b 0001 0000 = immediate, dithered
                                    break;
                                }
                                
                                case CountMode.NOT_SET:
                                {
                                    writer.Write((byte) 0x00);
                                    break;
                                }
                            }

                            // Points follow only for enabled lines, matching the reader; no count
                            // is written because the reader takes points until the data ends.
                            if((clm.Enabled))
                            {
                                foreach (Point p in clm.CountlinePoints)
                                {
                                    Int16 temp = (Int16)(p.X);
                                    writer.Write(BitConverter.GetBytes(temp));

                                    temp = (Int16)(p.Y);
                                    writer.Write(BitConverter.GetBytes(temp));									
                                }
                            }

                            // Position after the last write, e.g. 2 + 4 × 3 = 14 for an enabled
                            // line with three points, so KeySize marks the used part of the
                            // 66-byte array.
                            newCanned.KeySize = (ushort)(ms.Position);
                        }

                        // Same offset the reader uses for names: Number 0x1C13 gives 0x1D03.
                        ushort flashIDForName = (ushort)(0x1D00 + (ushort)(clm.Number - 0x1C10));
                        BlackfinFlashEntry counterLineName =  FlashEntryCreation.CreateStringFlashEntry(flashIDForName, clm.Name);

                        output.Add(newCanned);
                        output.Add(counterLineName);
                    }
				}
                return output;
            }
			
			//otherwise 
			
			for(ushort i = 0x1C00 ; i <= 0x1C07 ; ++i)
			{
				// Legacy builds write up to eight lines, keyed by Number, with no name entries
				// because names are regenerated on read.
				IndividualCountLineModel clm = (i-0x1C00) < CountLines.Count ? CountLines[i-0x1C00] : null;
				
                if(clm != null)
				{
                    BlackfinFlashEntry newCanned = new BlackfinFlashEntry();
                    newCanned.KeyID = clm.Number;
                    newCanned.Data = new byte[66];
                    
				
                    using (MemoryStream ms = new MemoryStream(newCanned.Data))
                    {
                        BinaryWriter writer = new BinaryWriter(ms);

                        // Mirrors the reader: 3 for enabled with relay, 1 for enabled without, 0
                        // for disabled.
                        if(clm.Enabled)
                        {
                            if(clm.RelayOutputEnabled)
                                writer.Write((byte)3);
                            else
                                writer.Write((byte)1);
                        }
                        else
                        {
                            writer.Write((byte)0);
                        }
                        
                        writer.Write((byte)clm.CountlinePoints.Count);
                        
                        // Unlike the newer layout, points are written for disabled lines too, and
                        // the reader reads them back because the count byte says how many.
                        foreach (Point p in clm.CountlinePoints)
                        {
                            Int16 temp = (Int16)(p.X);
                            writer.Write(BitConverter.GetBytes(temp));
                            
                            temp = (Int16)(p.Y);
                            writer.Write(BitConverter.GetBytes(temp));
                        }
                        
                        newCanned.KeySize = (ushort)(ms.Position);
                    }
                    
					output.Add(newCanned);
				}
			}
            
			return output;
		}		
	}	
}
