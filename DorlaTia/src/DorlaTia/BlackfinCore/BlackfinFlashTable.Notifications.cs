/*
 * Turns one changed table key into a PropertyChanged notification for the matching property, so
 * bound views can refresh after a single entry changes. NotifySpecificUpdate sorts the key into a
 * block by its upper bits, picks a property name inside that block and hands it to
 * NotifyPropertyChanged, which raises the event. Keys without a listed case raise nothing. The
 * exception is the 7168 block, where any unlisted key rebuilds the count lines through
 * ExtractCountlines before FlashCountlines is notified.
 */
using System.ComponentModel;
using System.Windows;

namespace DorlaTia.BlackfinCore
{
    internal partial class BlackfinFlashTable : INotifyPropertyChanged
    {
        /// <summary>
        /// Each raise carries exactly one property name, and keys that NotifySpecificUpdate does
        /// not map raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Masking with 64512 keeps bits 10 to 15, so each block spans 1024 keys. For example, 6147
        /// &amp; 64512 is 6144, which enters the first block, where case 6147 selects Lens.
        /// </summary>
        private void NotifySpecificUpdate(ushort key)
        {
            if ((key & 64512) == 6144)
            {
                // Only seven keys in this block have a property. Keys such as 6149, 6150 and 6152
                // fall to default and raise nothing.
                switch (key)
                {
                    case 6144:
                        NotifyPropertyChanged("Height");
                        return;
                    case 6145:
                        NotifyPropertyChanged("X");
                        return;
                    case 6146:
                        NotifyPropertyChanged("Y");
                        return;
                    case 6147:
                        NotifyPropertyChanged("Lens");
                        return;
                    case 6148:
                        NotifyPropertyChanged("Spread");
                        return;
                    case 6151:
                        NotifyPropertyChanged("CoupleDetect");
                        return;
                    case 6153:
                        NotifyPropertyChanged("DiscPreset");
                        return;
                    default:
                        return;
                }
            }
            else
            {
                // The 5120 block is handled in the else branch below. A key whose block is none of
                // 0, 5120, 6144 or 7168 fails every test and returns without a notification.
                if ((key & 64512) != 5120)
                {
                    if ((key & 64512) == 7168)
                    {
                        switch (key)
                        {
                            // Only 7176 and 7177 have their own properties. Every other key from
                            // 7168 to 8191, such as 7180 (7180 & 64512 is 7168), is treated as
                            // count line data.
                            case 7176:
                                {
                                    NotifyPropertyChanged("LogInterval");
                                    return;
                                }
                            case 7177:
                                {
                                    NotifyPropertyChanged("CountMode");
                                    return;
                                }
                            default:
                                {
                                    // The list is rebuilt before the notification, so listeners
                                    // that read FlashCountlines in their handler see the new lines
                                    // rather than the old ones.
                                    ExtractCountlines();
                                    NotifyPropertyChanged("FlashCountlines");
                                    return;
                                }
                        }
                    }
                    else if ((key & 64512) == 0)
                    {
                        // This block covers keys 0 to 1023. Keys 6 to 13 and anything above 15
                        // raise nothing.
                        switch (key)
                        {
                            case 0:
                                {
                                    NotifyPropertyChanged("Name");
                                    return;
                                }
                            case 1:
                                {
                                    NotifyPropertyChanged("ID");
                                    return;
                                }
                            case 2:
                                {
                                    NotifyPropertyChanged("DeviceID");
                                    return;
                                }
                            case 3:
                                {
                                    NotifyPropertyChanged("SiteName");
                                    return;
                                }
                            case 4:
                                {
                                    NotifyPropertyChanged("SiteID");
                                    return;
                                }
                            case 5:
                                {
                                    NotifyPropertyChanged("LocaleDescription");
                                    return;
                                }
                            case 14:
                                {
                                    NotifyPropertyChanged("TimeZone");
                                    return;
                                }
                            case 15:
                                {
                                    NotifyPropertyChanged("UserString");
                                    return;
                                }
                            default:
                                {
                                    return;
                                }
                        }
                    }
                }
                else
                {
                    // Only 5122 in the range 5120 to 6143 is mapped.
                    switch (key)
                    {
                        case 5122:
                            {
                                NotifyPropertyChanged("Ghost");
                                return;
                            }
                        default:
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// The name is passed through unchanged, so it has to match the property name exactly for
        /// bindings to react. With no handler attached nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
