/*
 * Holds one CAN I/O channel's settings as plain properties: a state, a pull-up switch, a polarity
 * and a channel number. CANIOModel fills these from one flag byte per channel and packs them back
 * into that byte, using the four bit constants declared here.
 */
namespace PeopleCounterModel
{
    internal class CANIOChannelModel
    {
        #region flags for bitfield

        /// <summary>
        /// Each flag is its own bit (1, 2, 4, 8), so one channel byte can carry all four and each
        /// is tested by masking; for example, 13 sets input, pull-up and polarity.
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_INPUT_ENABLED = 1;

        internal static readonly byte CHANNEL_FLAG_OUTPUT_ENABLED = 2;

        internal static readonly byte CHANNEL_FLAG_PULLUP_ENABLED = 4;

        /// <summary>
        /// CANIOModel maps a set polarity bit to NORMALLY_CLOSED and a clear one to NORMALLY_OPEN.
        /// </summary>
        internal static readonly byte CHANNEL_FLAG_POLARITY = 8;

        #endregion

        /// <summary>
        /// A byte with neither the input nor the output bit set parses as DISABLE.
        /// </summary>
        internal enum ChannelState
        {
            INPUT,
            OUTPUT,
            DISABLE
        };

        internal enum CANIOPolarity
        {
            NORMALLY_OPEN,
            NORMALLY_CLOSED
        }

        private ChannelState m_state;

        private bool m_enablePullUp;

        /// <summary>
        /// CANIOModel sets this to the channel's 1-based position in the config bytes; it is not
        /// used when writing back.
        /// </summary>
        private int m_channelID;

        internal ChannelState State
        {
            get
            {
                return this.m_state;
            }

            set
            {
                this.m_state = value;
            }
        }

        internal bool EnablePullUp
        {
            get
            {
                return this.m_enablePullUp;
            }
            set
            {
                this.m_enablePullUp = value;
            }
        }

        internal int ChannelID
        {
            get
            {
                return this.m_channelID;
            }
            set
            {
                this.m_channelID = value;
            }
        }

        private CANIOPolarity m_polarity;

        internal CANIOPolarity Polarity
        {
            get
            {
                return this.m_polarity;
            }
            set
            {
                this.m_polarity = value;
            }
        }

        /// <summary>
        /// Fields keep their defaults: state INPUT, pull-up off, polarity NORMALLY_OPEN and ID 0,
        /// because INPUT and NORMALLY_OPEN are the zero-valued enum members.
        /// </summary>
        internal CANIOChannelModel()
        {

        }

    }
}
