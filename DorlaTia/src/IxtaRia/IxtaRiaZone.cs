/*
 * Wraps a time zone description with a DST switch and packs it to and from a 16-bit value. The low
 * 15 bits index the shared TimeZones sequence, and the top bit holds the DST flag.
 */
using DorlaTia.BlackfinCore;
using System.Linq;
using System;
using System.ComponentModel;
namespace IxtaRia
{
    public sealed class IxtaRiaZone : IxtaRiaZoneInfo, INotifyPropertyChanged
    {
        private bool applyDST;
        public bool ApplyDST
        {
            get { return this.applyDST; }
            set
            {
                // Setting the value, even to false, throws on a zone without DST support, so
                // callers check SupportsDST first.
                if (this.SupportsDST == false)
                    throw new InvalidOperationException("Can't apply DST if DST isn't supported.");
                this.applyDST = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ApplyDST"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region CTOR 
        public IxtaRiaZone(IxtaRiaZoneInfo info)
            : base(info.BaseUtcOffset, info.SupportsDST, info.TimeZoneID)
        {
        }
        #endregion

        #region Internals 
        internal static IxtaRiaZone FromFlashTable(ushort value)
        {
            IxtaRiaZone tz = null;

            ushort newValue = (ushort)(value & 0x7FFF);
            // An index past the end yields null rather than throwing; for example, 0x8003 selects
            // index 3 and turns DST on only if that zone supports it.
            if (IxtaRiaZoneInfo.TimeZones.Count() > newValue)
            {
                tz = new IxtaRiaZone(IxtaRiaZoneInfo.TimeZones.ElementAt(newValue));
                if (tz.SupportsDST == true)
                    tz.ApplyDST = ((value & (1 << 15)) == 0) ? false : true;
            }

            return tz;
        }

        internal ushort ToFlashTable()
        {
            int value = 0;

            while (value != IxtaRiaZoneInfo.TimeZones.Count())
            {
                if (this.TimeZoneID == IxtaRiaZoneInfo.TimeZones.ElementAt(value).TimeZoneID)
                    return (ushort)((value & 0x7FFF) | (ApplyDST ? (1 << 15) : 0));

                value++;
            }

            // A zone whose ID is not in the list encodes as 0, the same value as index 0 without
            // DST.
            return 0;
        }


        #endregion
    }
}
