using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using System.Linq;

namespace JaldeRix.Utilities
{
    class VirtualBlackfinGroup
    {
        public List<VirtualBlackfin> AllVirtualBlackfins { get; protected set; }
        public VirtualBlackfin Master { get; protected set; }
        public List<VirtualBlackfin> Nodes { get; protected set; }
        public List<VirtualBlackfin> Tools { get; protected set; }

        public class NoDevicesException : Exception
        {
            public NoDevicesException(){}
        }
        

        public VirtualBlackfinGroup()
        {
            ResetGroup();
        }

        // reset all lists and object references
        public void ResetGroup()
        {
            Master = null;
            Nodes = new List<VirtualBlackfin>();
            AllVirtualBlackfins = new List<VirtualBlackfin>();
            Tools = new List<VirtualBlackfin>();
        }

        // add the new unit to the list and then refresh 
        public void AddVirtualBlackfin(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("vbf", "vbf can not be null");
            }
            
            AllVirtualBlackfins.Add(vbf);
            RefreshVirtualBlackfinGroup();
        }

        // pull one of the boards to the top of the list ( for passing to the blackfinDev )
        public void BringVirtualBlackfinToTop(VirtualBlackfin vbf)
        {
            if( (vbf != null) && (AllVirtualBlackfins.Contains( vbf ) ) )
            {
                AllVirtualBlackfins.Remove(vbf);
                AllVirtualBlackfins.Add(vbf);
            }
        }

        
        // sort the list and build Master / Nodes / Tools
        public void RefreshVirtualBlackfinGroup()
        {            
            VirtualBlackfin tempVbf = null;
            
            if( AllVirtualBlackfins.Count == 0)
            {
                throw new NoDevicesException();
            }
            else
            {
                // sort the list by CanID
                for( int i = 0; i < AllVirtualBlackfins.Count; i++ )
                {
                    for( int j = 0; j < AllVirtualBlackfins.Count; j++ )
                    {
                        if( AllVirtualBlackfins[i].CanID < AllVirtualBlackfins[j].CanID )
                        {
                            tempVbf = AllVirtualBlackfins[i];
                            AllVirtualBlackfins[i] = AllVirtualBlackfins[j];
                            AllVirtualBlackfins[j] = tempVbf;
                        }
                    }
                }
                
                // clear and re-add our master and node virtual blackfins
                Nodes.Clear();
                Tools.Clear();

                foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
                {
                    if (vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL)
                    {
                        Tools.Add(vbf);
                    }
                    else if (vbf.WorldPosition.Master)
                    {
                        Master = vbf;
                    }
                    else
                    {
                        Nodes.Add(vbf);
                    }
                }
            }
        }

        // add all current node IDs ( even unconfigured units, lower masks will filter ) to the master
        // node list. This will cause the master to download information about the entire world
        // and will fix any issues caused by the user adding a unit thats not connected to the network
        public void SetMastersNodeList()
        {
            List<Byte> nodeList = new List<Byte>();

            foreach (VirtualBlackfin node in Nodes)
            {
                nodeList.Add(node.CanID);
            }

            Master.FlashTable.NodeList.Clear();
            Master.FlashTable.NodeList = nodeList;
        }


        public void RemoveNodesCountlines()
        {
            // removes entries 7168 - 7175 ( 0x1C00 - 0x1C07 ) from any unit that has a Master:false worldposition entry
            // all other flashtable options are handled in the AutoConfigure system

            byte[] data;
            ushort w;
            BlackfinFlashEntry tempEntry;

            foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
            {
                if (!vbf.WorldPosition.Master)
                {   
                    // create entry 0 - 0
                    data = new byte[1];
                    data[0] = 0;

                    // write 0 to flash ids 7168 - 7175 on all nodes
                    for (w = 7168; w < 7176; w++)
                    {
                        tempEntry = null;
                        vbf.FlashTable.UpdateEntry(w, 1, data);
                        tempEntry = vbf.FlashTable.FindFlashEntry(w);
                        if (tempEntry != null)
                        {
                            tempEntry.updated = true;                                    
                        }
                    }
                }

            }
        }

        // extra spew so we can see what units we have and what configuration data is set
        public void PrintDebugInfo()
        {
#if DEBUG
            "------------------------".d3ug();

            String line = "MASTER : " + Master.SerialNumberString;
            line += "SO : " + Master.WorldPosition.StartOrientation;
            line += " NC : " + Master.FlashTable.NumberOfCountLines;
            line += " RC : " + Master.FlashTable.ResultsCoding;
            line += " Input : " + Master.FlashTable.AnalogInputs;

            line.d3ug();

            "------------------------".d3ug();
#endif

            foreach (VirtualBlackfin vbf in Nodes)
            {
#if DEBUG
                String nodeLine = "SO : " + vbf.WorldPosition.StartOrientation;
                nodeLine += " NC : " + vbf.FlashTable.NumberOfCountLines;
                nodeLine += " RC : " + vbf.FlashTable.ResultsCoding;
                nodeLine += " Input : " + vbf.FlashTable.AnalogInputs;

                nodeLine.d3ug();
#endif
            }
        }
        

        // return a count of unconfigured units
        public int CheckForUnconfiguredUnits()
        {
            int count = 0;
            
            if( AllVirtualBlackfins.Count == 0)
            {
                throw new NoDevicesException();
            }
            else
            {

                foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
                {
                    if ((vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL) && (vbf.CanID == (byte)CAN_IDS.UNCONFIGURED))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        // check if units are getting close to each other - takes into account placement
        public int CheckMinimumOverlap()
        {
            int count = 0;
            
            if( AllVirtualBlackfins.Count == 0)
            {
                throw new NoDevicesException();
            }
            else
            {
                // only one unit - no need for an overlap check
                if( AllVirtualBlackfins.Count > 1 )
                {
                    foreach( VirtualBlackfin vbf in AllVirtualBlackfins )
                    {
                        if( vbf.Board == "ValCam") {
                            continue;
                        }
                        if( vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL )
                        {
                            continue;
                        }

                        if( isMinOverlap( vbf ) )
                        {
                            count ++;
                        }

                    }
                }
            }
            
            return count;

        }

        // check if a given unit is below the min overlap threshold
        protected bool isMinOverlap( VirtualBlackfin vbfIn )
        {
            int matches = 0;
            
            int xVal;
            int yVal;
            
            foreach (VirtualBlackfin vbf in AllVirtualBlackfins)
            {

                if (vbf.Board == "ValCam")
                {
                    continue;
                }
                if (vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    continue;
                }
                if (vbfIn == vbf)
                {
                    continue;
                }

                xVal = Math.Abs(vbfIn.FlashTable.X - vbf.FlashTable.X);
                yVal = Math.Abs(vbfIn.FlashTable.Y - vbf.FlashTable.Y);

                if ((xVal <= 14) && (yVal <= 14))
                {
                    matches++;
                }
            }

            if (matches > 0)
            {
                return true;
            }
            
            return false;
        }
    
        
        // structured recursion for checking that all units are in some way connected to make the
        // complete world - returns false if one is missing.    

        public bool CheckUnitPositions()
        {
            List<Byte> unitStructure = new List<Byte>(); ;

            if (AllVirtualBlackfins.Count == 0)
            {
                throw new NoDevicesException();
            }
            else
            {
                // only one unit - no need for a connection check
                if (AllVirtualBlackfins.Count > 1)
                {
                    unitStructure.Add(Master.CanID);

                    IsUnitInChain(Master, unitStructure);
                                        
                    // get the count of internal and tool boards, which are left out of the chain
                    int localAllBoards = AllVirtualBlackfins.Where(vbf => (vbf.Board == "ValCam") || (vbf.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL)).Count();

                    if ((unitStructure.Count) != (AllVirtualBlackfins.Count - localAllBoards))
                    {
                        // if not true, fail to load
                        return false;
                    }
                }
            }

            return true;
        }
        
        protected void IsUnitInChain(VirtualBlackfin unit, List<Byte> testStructure)
        {
            // scan all units for any that overlap with current
            foreach (VirtualBlackfin CompareUnit in AllVirtualBlackfins)
            {
                if (CompareUnit.CanID == unit.CanID)
                {
                    continue;
                }
                if (CompareUnit.Board == "ValCam")
                {
                    continue;
                }
                if (CompareUnit.DeviceType == VirtualBlackfin.DEVICE_TYPE_TOOL)
                {
                    continue;
                }

                if (isOverlapping(unit, CompareUnit))
                {
                    // if not already added to list , add
                    if (!testStructure.Contains(CompareUnit.CanID))
                    {
                        testStructure.Add(CompareUnit.CanID);
                        IsUnitInChain(CompareUnit, testStructure);
                    }
                }
            }
        }

        // check if the edge of a unit overlaps the adjacent at all (this is all we need to know)
        protected bool isOverlapping(VirtualBlackfin unit1, VirtualBlackfin unit2)
        {
            int unit1Left, unit1Right, unit1Low, unit1High, unit2Left, unit2Right, unit2Low, unit2High;

            unit1Left = unit1.FlashTable.X - unit1.WorldPosition.MaxCoverage;
            unit1Right = unit1.FlashTable.X + unit1.WorldPosition.MaxCoverage;
            unit1Low = unit1.FlashTable.Y - unit1.WorldPosition.MaxCoverage;
            unit1High = unit1.FlashTable.Y + unit1.WorldPosition.MaxCoverage;

            unit2Left = unit2.FlashTable.X - unit2.WorldPosition.MaxCoverage;
            unit2Right = unit2.FlashTable.X + unit2.WorldPosition.MaxCoverage;
            unit2Low = unit2.FlashTable.Y - unit2.WorldPosition.MaxCoverage;
            unit2High = unit2.FlashTable.Y + unit2.WorldPosition.MaxCoverage;

            if ((unit1Right >= unit2Left) && (unit1Left <= unit2Right) && (unit1High >= unit2Low) && (unit1Low <= unit2High))
            {
                return true;
            }

            return false;
        }
        
        
    }
}
