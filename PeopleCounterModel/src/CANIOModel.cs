/*
 * Converts between a CAN I/O unit's flash entries and an in-memory model of its ID byte and
 * per-channel settings. ParseFlashSettings first checks that the required keys are present, then
 * reads the ID byte and turns each config byte into a CANIOChannelModel. GetFlashSettings goes the
 * other way, packing each channel into a byte and returning an ID entry and a config entry. Both
 * directions use the flag constants of CANIOChannelModel, so the bit layout is the same on read
 * and write. Parsing adds to the channel list, and only Reset empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace PeopleCounterModel
{
    internal class CANIOModel
    {
        internal List<CANIOChannelModel> Channels { get; private set; }

        internal byte CANIOID { get; set; }

        #region Enable Settings  flags

        /// <summary>
        /// ParseFlashSettings requires these keys, but it then reads only the ID and config keys,
        /// so the third key is checked for presence only and is never written.
        /// </summary>
        static private readonly List<ushort> RequiredFlashSettingIDs;

        #endregion

        static CANIOModel()
        {
            RequiredFlashSettingIDs = new List<ushort>();
            RequiredFlashSettingIDs.Add((ushort)Flash_CANIO.FKE_CANIO_CONFIG);
            RequiredFlashSettingIDs.Add((ushort)Flash_CANIO.FKE_CANIO_ID);
            RequiredFlashSettingIDs.Add((ushort)Flash_CANIO.FKE_CANIO_PWGATE);
        }

        internal CANIOModel()
        {
            this.Channels = new List<CANIOChannelModel>();

            this.CANIOID = 0;
        }

        /// <summary>
        /// Returns the model to its constructor state. ParseFlashSettings adds to Channels rather
        /// than replacing them, so calling it twice without Reset in between doubles the list.
        /// </summary>
        internal void Reset()
        {
            this.CANIOID = 0;
            this.Channels.Clear();
        }

        internal void ParseFlashSettings(IList<BlackfinFlashEntry> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException("entries", "entries can not be null");
            }

            // Pairs every entry with every required key and keeps the entries whose key matches,
            // so the result counts matches rather than distinct keys. Entries holding each
            // required key once give 3 and pass; an extra copy of one key gives 4 and throws.
            IEnumerable<BlackfinFlashEntry> requiredSettings = entries.SelectMany(entry => RequiredFlashSettingIDs, (entry, required) => new { entry = entry, required = required })
                        .Where(x => x.entry.KeyID == x.required)
                        .Select(x => x.entry);

            if (requiredSettings.Count() != CANIOModel.RequiredFlashSettingIDs.Count)
            {
                throw new InvalidOperationException("CANIOModel.ParseFlashSettings error matching required flash settings");
            }

            // getByte reads only the first data byte, and it throws if the flash table does not
            // type this key as BYTE.
            this.CANIOID = FlashEntryHelpers.getByte(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_ID));

            // Gives one byte per channel, and the count comes from the entry's KeySize, so a
            // 10-byte config yields 10 channels.
            List<byte> channelSetting = FlashEntryHelpers.getByteList(FlashEntryHelpers.FindFlashEntry(entries, (ushort)Flash_CANIO.FKE_CANIO_CONFIG));

            // Channel IDs are 1-based positions in the config bytes, so the first byte becomes
            // channel 1.
            int index = 1;

            CANIOChannelModel model;

            foreach (byte channel in channelSetting)
            {
                model = new CANIOChannelModel();
                model.ChannelID = index;
                // Input is tested before output, so a byte with both bits set (3) parses as INPUT
                // and is written back as 1.
                if ((channel & CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED)
                {
                    model.State = CANIOChannelModel.ChannelState.INPUT;
                }
                else if ((channel & CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED)
                {
                    model.State = CANIOChannelModel.ChannelState.OUTPUT;
                }
                else
                {
                    model.State = CANIOChannelModel.ChannelState.DISABLE;
                }

                if ((channel & CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED) == CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED)
                {
                    model.EnablePullUp = true;
                }
                else
                {
                    model.EnablePullUp = false;
                }

                if ((channel & CANIOChannelModel.CHANNEL_FLAG_POLARITY) == CANIOChannelModel.CHANNEL_FLAG_POLARITY)
                {
                    model.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED;
                }
                else
                {
                    model.Polarity = CANIOChannelModel.CANIOPolarity.NORMALLY_OPEN;
                }

                this.Channels.Add(model);

                index++;
            }
        }

        internal List<BlackfinFlashEntry> GetFlashSettings()
        {
            List<BlackfinFlashEntry> entries = new List<BlackfinFlashEntry>();

            BlackfinFlashEntry canioIDEntry = FlashEntryCreation.CreateByteFlashEntry((ushort)Flash_CANIO.FKE_CANIO_ID, this.CANIOID);

            BlackfinFlashEntry canioChannelsEntry = null;
            // The config is always ten bytes. Slots past the last channel stay 0, which parses
            // back as DISABLE, no pull-up and normally open. More than ten channels would index
            // past the array.
            byte[] channelByteArray = new byte[10];
            int index = 0;
            byte channelByte;
            foreach (CANIOChannelModel channel in this.Channels)
            {
                // For example, an input channel with pull-up and normally closed polarity packs to
                // 1 | 4 | 8 = 13, while DISABLE sets no state bit.
                channelByte = 0;

                if (channel.State == CANIOChannelModel.ChannelState.INPUT)
                {
                    channelByte |= CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED;
                }
                else if (channel.State == CANIOChannelModel.ChannelState.OUTPUT)
                {
                    channelByte |= CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED;
                }

                if (channel.EnablePullUp)
                {
                    channelByte |= CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED;
                }

                if (channel.Polarity == CANIOChannelModel.CANIOPolarity.NORMALLY_CLOSED)
                {
                    channelByte |= CANIOChannelModel.CHANNEL_FLAG_POLARITY;
                }

                channelByteArray[index] = channelByte;

                index++;
            }

            canioChannelsEntry = FlashEntryCreation.CreateByteArrayFlashEntry((ushort)Flash_CANIO.FKE_CANIO_CONFIG, channelByteArray);

            // The result holds only the ID and config entries, in that order. ChannelID is not
            // stored, because position alone carries it.
            entries.Add(canioIDEntry);
            entries.Add(canioChannelsEntry);

            return entries;
        }
    }
}
