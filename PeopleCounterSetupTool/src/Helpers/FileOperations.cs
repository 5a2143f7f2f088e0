/*
 * Writes the flash settings of a group of people-counter units to .irb backup files, reads them
 * back, and compares a saved file with the units now connected. A version 1.0 file is a flat XML
 * list of every unit's flash entries as hex. Versions 2.0 and 3.0 add a readable Summary of
 * filtered settings ahead of that same 1.0 list, which is stored AES-encrypted in CDATA with a
 * CRC8. Restoring dispatches on the root version attribute, and a successful restore always
 * finishes in RestoreV1File, which fills the caller's list with new VirtualBlackfin objects.
 * Comparing restores into a scratch list, checks unit identity and firmware, upgrades pre-CANIO
 * count line and relay entries to the CANIO layout, trims each unit to a per-board keep list, and
 * then matches entries by KeyID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using PeopleCounterModel;
using CRC;
using DorlaTia.BlackfinCore;
using Resources = Translations.Resources.Translations;
using System.Security.Cryptography;
using IxtaRia;
using PeopleCounterSetupTool.Validators;
using System.Globalization;
using System.Windows;

namespace Helpers
{
    /// <summary>
    /// Keeps no per-operation state apart from the lookup tables filled in the constructor, so one
    /// instance can serve repeated backups, restores and compares. The filter and convert methods
    /// change the VirtualBlackfin objects passed to them in place.
    /// </summary>
    public class FileOperations
    {
        /// <summary>
        /// Maps a flash KeyID to a translated display name. The summary writer turns these names
        /// into XML element names, and the compare result shows them next to each setting. A KeyID
        /// that is not in the table gets an empty name.
        /// </summary>
        protected Dictionary<UInt16, String> m_flashCompareIDToStringMapping;
        /// <summary>
        /// Keep list for CAN nodes. Each of these lists holds the KeyIDs that survive
        /// FilterCompareFileFlashSettingsSpecific for one board type and firmware generation, and
        /// every other entry is removed. Several other lists start as copies of this one.
        /// </summary>
        protected List<UInt16> m_canNodeFilterList;
        protected List<UInt16> m_ipMasterFilterList;
        /// <summary>
        /// CANIO IP master keep list: the node IDs, the advanced options, time zone and log
        /// interval, the new count line, line string, counter status and counter rule ranges, and
        /// the three CANIO settings 14336–14338. Count mode 7177 and the old count lines are left
        /// out.
        /// </summary>
        protected List<UInt16> m_ipMasterFilterListCANIO;
        /// <summary>
        /// Pre-CANIO relay master keep list: the IP master list plus the eight relay settings
        /// 11264–11271.
        /// </summary>
        protected List<UInt16> m_relayMasterFilterList;
        /// <summary>
        /// CANIO relay master keep list: the CANIO IP master list plus relays 11280–11291.
        /// </summary>
        protected List<UInt16> m_relayMasterFilterListCANIO;
        /// <summary>
        /// Relay nodes keep the same settings as CAN nodes.
        /// </summary>
        protected List<UInt16> m_relayNodeFilterList;
        /// <summary>
        /// Pre-CANIO CAN master keep list, identical to the pre-CANIO IP master list.
        /// </summary>
        protected List<UInt16> m_canMasterFilterList;
        /// <summary>
        /// CANIO CAN master keep list, identical to the CANIO IP master list.
        /// </summary>
        protected List<UInt16> m_canMasterFilterListCANIO;
        /// <summary>
        /// KeyIDs of the pre-CANIO count mode, count lines and relay settings. Conversion drops
        /// every entry with one of these IDs after it has built the CANIO replacements.
        /// </summary>
        protected List<UInt16> m_oldFlashSettings;

        #region Constructor

        /// <summary>
        /// Every collection is created before SetupMappings and SetupFilterLists run, because both
        /// methods only add to existing instances and would throw on a null field.
        /// </summary>
        public FileOperations()
        {
            m_flashCompareIDToStringMapping = new Dictionary<UInt16, string>();
            m_canNodeFilterList = new List<UInt16>();

            m_ipMasterFilterList = new List<UInt16>();
            m_ipMasterFilterListCANIO = new List<UInt16>();

            m_relayMasterFilterList = new List<UInt16>();
            m_relayMasterFilterListCANIO = new List<UInt16>();

            m_relayNodeFilterList = new List<UInt16>();

            m_canMasterFilterList = new List<UInt16>();
            m_canMasterFilterListCANIO = new List<UInt16>();

            m_oldFlashSettings = new List<UInt16>();

            SetupMappings();
            SetupFilterLists();
        }

        #endregion Constructor

        #region Backup File Setup

        /// <summary>
        /// Fills the KeyID-to-name table. Dictionary.Add throws on a duplicate key, so each ID may
        /// appear only once across the single adds and the loops below.
        /// </summary>
        protected void SetupMappings()
        {
            m_flashCompareIDToStringMapping.Add(6144, Resources.MOUNTING_HEIGHT);
            m_flashCompareIDToStringMapping.Add(6145, Resources.X);
            m_flashCompareIDToStringMapping.Add(6146, Resources.Y);
            m_flashCompareIDToStringMapping.Add(6151, Resources.ADVANCED_COUPLE_COUNTING);
            m_flashCompareIDToStringMapping.Add(6153, Resources.ADVANCED_DISCRIMINATION_SENSITIVITY);
            m_flashCompareIDToStringMapping.Add(6149, Resources.NODE_LIST);
            m_flashCompareIDToStringMapping.Add(5122, Resources.ADVANCED_ANTI_GHOST);

            m_flashCompareIDToStringMapping.Add(7177, Resources.COUNT_MODE);
            m_flashCompareIDToStringMapping.Add(7176, Resources.LOG_INTERVAL);
            m_flashCompareIDToStringMapping.Add(7168, Resources.COUNT_LINE_1);
            m_flashCompareIDToStringMapping.Add(7169, Resources.COUNT_LINE_2);
            m_flashCompareIDToStringMapping.Add(7170, Resources.COUNT_LINE_3);
            m_flashCompareIDToStringMapping.Add(7171, Resources.COUNT_LINE_4);
            m_flashCompareIDToStringMapping.Add(7172, Resources.COUNT_LINE_5);
            m_flashCompareIDToStringMapping.Add(7173, Resources.COUNT_LINE_6);
            m_flashCompareIDToStringMapping.Add(7174, Resources.COUNT_LINE_7);
            m_flashCompareIDToStringMapping.Add(7175, Resources.COUNT_LINE_8);

            // Numbered ranges append a 1-based number to the resource text with string
            // concatenation. 7184 gives the COUNT_LINE text followed by 1, and 7199 gives the same
            // text followed by 16.
            for (UInt16 i = 7184; i <= 7199; i++)
            {
                UInt16 j = (UInt16)(i - 7184 + 1);
                m_flashCompareIDToStringMapping.Add(i, Resources.COUNT_LINE + j);
            }
            for (UInt16 i = 7424; i <= 7439; i++)
            {
                UInt16 j = (UInt16)(i - 7424 + 1);
                m_flashCompareIDToStringMapping.Add(i, Resources.LINE_STRING + j);
            }
            m_flashCompareIDToStringMapping.Add(7680, Resources.COUNTER_STATUS);

            // Counter rules cover 32 IDs, 7696–7727, numbered 1 to 32. Counter status 7680 just
            // above holds one status byte for each of them.
            for (UInt16 i = 7696; i <= 7727; i++)
            {
                UInt16 j = (UInt16)(i - 7696 + 1);
                m_flashCompareIDToStringMapping.Add(i, Resources.COUNTER_RULE + j);
            }

            m_flashCompareIDToStringMapping.Add(11280, Resources.RELAY_1);
            m_flashCompareIDToStringMapping.Add(11281, Resources.RELAY_2);

            // Ten further relays, 11282–11291, are numbered 1 to 10. They come after the two fixed
            // relays 11280 and 11281.
            for (UInt16 i = 11282; i <= 11291; i++)
            {
                UInt16 j = (UInt16)(i - 11282 + 1);
                m_flashCompareIDToStringMapping.Add(i, Resources.CANIO_RELAY + j);
            }

            m_flashCompareIDToStringMapping.Add(14336, Resources.CANIO_ID);
            m_flashCompareIDToStringMapping.Add(14337, Resources.CANIO_CONFIG);
            m_flashCompareIDToStringMapping.Add(14338, Resources.CANIO_PWGATE);

            m_flashCompareIDToStringMapping.Add(11, Resources.ADVANCED_SUPERMARKET);
            m_flashCompareIDToStringMapping.Add(0, Resources.UNIT_DESCRIPTOR);
            m_flashCompareIDToStringMapping.Add(1, Resources.COMMS_ID);
            m_flashCompareIDToStringMapping.Add(2, Resources.DEVICE_ID);
            m_flashCompareIDToStringMapping.Add(3, Resources.SITE_NAME);
            m_flashCompareIDToStringMapping.Add(4, Resources.SITE_ID);
            m_flashCompareIDToStringMapping.Add(5, Resources.LOCALE);
            m_flashCompareIDToStringMapping.Add(14, Resources.TIME_ZONE);
            m_flashCompareIDToStringMapping.Add(15, Resources.USER_STRING);

            m_flashCompareIDToStringMapping.Add(11265, Resources.RELAY1_COUNTLINE_PW);
            m_flashCompareIDToStringMapping.Add(11266, Resources.RELAY1_HEARTBEAT_PERIOD);
            m_flashCompareIDToStringMapping.Add(11267, Resources.RELAY1_HEARTBEAT_PW);
            m_flashCompareIDToStringMapping.Add(11264, Resources.RELAY1_POLARITY);
            m_flashCompareIDToStringMapping.Add(11269, Resources.RELAY2_COUNTLINE_PW);
            m_flashCompareIDToStringMapping.Add(11270, Resources.RELAY2_HEARTBEAT_PERIOD);
            m_flashCompareIDToStringMapping.Add(11271, Resources.RELAY2_HEARTBEAT_PW);
            m_flashCompareIDToStringMapping.Add(11268, Resources.RELAY2_POLARITY);

            m_flashCompareIDToStringMapping.Add(13, Resources.PRODUCT_ID);
        }

        /// <summary>
        /// Builds the keep lists in layers. AddRange copies the current contents, so each base list
        /// must be complete before it is copied; anything added to a base list afterwards would not
        /// reach the lists built from it.
        /// </summary>
        protected void SetupFilterLists()
        {            
            m_canNodeFilterList.Add(1);
            m_canNodeFilterList.Add(6144);
            m_canNodeFilterList.Add(6145);
            m_canNodeFilterList.Add(6146);
            m_canNodeFilterList.Add(15);
            //Setting for the recieved Timestamp must be ignored as it's used as a flag to control whether the PCST writes to the node or not
            m_canNodeFilterList.Add(0);
            m_canNodeFilterList.Add(2);
            m_canNodeFilterList.Add(3);
            m_canNodeFilterList.Add(4);
            m_canNodeFilterList.Add(5);
            m_canNodeFilterList.Add(13);

            // The IP master keeps all node settings plus the counting settings a master owns.
            m_ipMasterFilterList.AddRange(m_canNodeFilterList);
            m_ipMasterFilterList.Add(7177);
            m_ipMasterFilterList.Add(6151);
            m_ipMasterFilterList.Add(6153);
            m_ipMasterFilterList.Add(5122);
            m_ipMasterFilterList.Add(11);
            m_ipMasterFilterList.Add(14);
            m_ipMasterFilterList.Add(7176);
            m_ipMasterFilterList.Add(7168);
            m_ipMasterFilterList.Add(7169);
            m_ipMasterFilterList.Add(7170);
            m_ipMasterFilterList.Add(7171);
            m_ipMasterFilterList.Add(7172);
            m_ipMasterFilterList.Add(7173);
            m_ipMasterFilterList.Add(7174);
            m_ipMasterFilterList.Add(7175);
            m_ipMasterFilterList.Add(6149);

            // Relay nodes reuse the CAN node list unchanged.
            m_relayNodeFilterList.AddRange(m_canNodeFilterList);

            // The pre-CANIO CAN master is a plain copy of the IP master list as it stands at this
            // point.
            m_canMasterFilterList.AddRange(m_ipMasterFilterList);

            // The relay master adds, for each of the two relays, the polarity, count line pulse
            // widths, heartbeat period and heartbeat pulse width.
            m_relayMasterFilterList.AddRange(m_ipMasterFilterList);
            m_relayMasterFilterList.Add(11265);
            m_relayMasterFilterList.Add(11266);
            m_relayMasterFilterList.Add(11267);
            m_relayMasterFilterList.Add(11264);
            m_relayMasterFilterList.Add(11269);
            m_relayMasterFilterList.Add(11270);
            m_relayMasterFilterList.Add(11271);
            m_relayMasterFilterList.Add(11268);

            m_ipMasterFilterListCANIO.AddRange(m_canNodeFilterList);
            m_ipMasterFilterListCANIO.Add(6151);
            m_ipMasterFilterListCANIO.Add(6153);
            m_ipMasterFilterListCANIO.Add(5122);
            m_ipMasterFilterListCANIO.Add(11);
            m_ipMasterFilterListCANIO.Add(14);
            m_ipMasterFilterListCANIO.Add(7176);
            m_ipMasterFilterListCANIO.Add(6149);

            for (UInt16 i = 7184; i <= 7199; i++)
            {
                m_ipMasterFilterListCANIO.Add(i);
            }
            // Line strings 1–16.
            for (UInt16 i = 7424; i <= 7439; i++)
            {
                m_ipMasterFilterListCANIO.Add(i);
            }
            // Counter status array 7680, followed by the 32 counter rules.
            m_ipMasterFilterListCANIO.Add(7680);
            for (UInt16 i = 7696; i <= 7727; i++)
            {
                m_ipMasterFilterListCANIO.Add(i);
            }
            // The three CANIO settings 14336–14338.
            m_ipMasterFilterListCANIO.Add(14336);
            m_ipMasterFilterListCANIO.Add(14337);
            m_ipMasterFilterListCANIO.Add(14338);

            // The CANIO CAN master copies the CANIO IP master list only after that list is
            // complete.
            m_canMasterFilterListCANIO.AddRange(m_ipMasterFilterListCANIO);

            // The CANIO relay master keeps relays 11280–11291 instead of the old relay IDs
            // 11264–11271.
            m_relayMasterFilterListCANIO.AddRange(m_ipMasterFilterListCANIO);
            m_relayMasterFilterListCANIO.Add(11280);
            m_relayMasterFilterListCANIO.Add(11281);
            for (UInt16 i = 11282; i <= 11291; i++)
            {
                m_relayMasterFilterListCANIO.Add(i);
            }

            // Count mode, the old count lines and the old relay settings. These are the IDs that
            // the two conversion methods filter out with Contains.
            m_oldFlashSettings.Add(7177);
            m_oldFlashSettings.Add(7168);
            m_oldFlashSettings.Add(7169);
            m_oldFlashSettings.Add(7170);
            m_oldFlashSettings.Add(7171);
            m_oldFlashSettings.Add(7172);
            m_oldFlashSettings.Add(7173);
            m_oldFlashSettings.Add(7174);
            m_oldFlashSettings.Add(7175);
            m_oldFlashSettings.Add(11265);
            m_oldFlashSettings.Add(11266);
            m_oldFlashSettings.Add(11267);
            m_oldFlashSettings.Add(11264);
            m_oldFlashSettings.Add(11269);
            m_oldFlashSettings.Add(11270);
            m_oldFlashSettings.Add(11271);
            m_oldFlashSettings.Add(11268);
        }

        /// <summary>
        /// Encrypts a string with AES and returns the ciphertext as BitConverter hex, with byte
        /// pairs separated by dashes. The key and the IV are each 16 bytes derived with
        /// Rfc2898DeriveBytes from fixed inputs. DecodeData must derive them in exactly the same
        /// way, or restored files will not decrypt.
        /// </summary>
        private String EncodeData(String dataIn)
        {
            MemoryStream encryptedStream = new MemoryStream();
            string encryptedText = string.Empty;

            using (var cryptoProvider = new AesManaged())
            {
                // The key and IV derivations swap the password and salt inputs between them.
                // Changing either input means files already written can no longer be read.
                Rfc2898DeriveBytes keyDeriverGen = new Rfc2898DeriveBytes("someRandomValue", Encoding.UTF8.GetBytes("AnotherRandomValue"));
                Rfc2898DeriveBytes IVDeriverGen = new Rfc2898DeriveBytes("AnotherRandomValue", Encoding.UTF8.GetBytes("someRandomValue"));

                cryptoProvider.Key = keyDeriverGen.GetBytes(16);
                cryptoProvider.IV = IVDeriverGen.GetBytes(16);

                // Plaintext goes through the StreamWriter into the CryptoStream, which writes
                // ciphertext into encryptedStream.
                using (CryptoStream cryptoStream = new CryptoStream(encryptedStream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    using (var encryptWriter = new StreamWriter(cryptoStream))
                    {
                        encryptWriter.Write(dataIn);
                        encryptWriter.Flush();
                        // FlushFinalBlock writes the last padded block. The ciphertext is read
                        // from the MemoryStream only after that, so it is complete.
                        cryptoStream.FlushFinalBlock();
                        // The output has the form "0A-FF" for the bytes 0x0A and 0xFF, which
                        // ExtractHexBytes turns back into bytes.
                        encryptedText = BitConverter.ToString(encryptedStream.ToArray());
                    }
                }
            }

            return encryptedText;
        }

        /// <summary>
        /// Reverses EncodeData: strips the dashes, decodes the hex pairs, decrypts them and reads
        /// the resulting text to the end. Nothing here catches a hex parse or decryption failure,
        /// so a damaged CDATA payload reaches the restore caller as an exception.
        /// </summary>
        private String DecodeData(String dataIn)
        {
            String decryptedData = string.Empty;

            byte[] decodeInput = ExtractHexBytes(dataIn);
            MemoryStream decryptedStream = new MemoryStream(decodeInput);

            using (var cryptoProvider = new AesManaged())
            {
                Rfc2898DeriveBytes keyDeriverGen = new Rfc2898DeriveBytes("someRandomValue", Encoding.UTF8.GetBytes("AnotherRandomValue"));
                Rfc2898DeriveBytes IVDeriverGen = new Rfc2898DeriveBytes("AnotherRandomValue", Encoding.UTF8.GetBytes("someRandomValue"));

                cryptoProvider.Key = keyDeriverGen.GetBytes(16);
                cryptoProvider.IV = IVDeriverGen.GetBytes(16);

                // The CryptoStream is opened in read mode over the ciphertext bytes, so the
                // StreamReader pulls plaintext through it on demand.
                using (CryptoStream cryptoStream = new CryptoStream(decryptedStream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var encryptReader = new StreamReader(cryptoStream))
                    {
                        decryptedData = encryptReader.ReadToEnd();
                    }
                }
            }

            return decryptedData;
            
        }

        /// <summary>
        /// Turns the pre-CANIO count mode (KeyID 7177) into text. The high byte picks immediate (1)
        /// or deferred (2), and a low byte of 0 adds the anti-dither or U-turn suffix after a dash.
        /// For example, 0x0100 gives the immediate text followed by the anti-dither text, 0x0201
        /// gives only the deferred text, and any other high byte gives an empty string.
        /// </summary>
        private String CreateOPModeSummary(Int16 mode)
        {
            StringBuilder sb = new StringBuilder();
            byte upper = (byte)((mode >> 8) & 0xFF);
            byte lower = (byte)(mode & 0xFF);

            if (upper == 1)
            {
                sb.Append(Resources.COUNT_MODE_IMMEDIATE);

                if (lower == 0)
                {
                    sb.Append("-" + Resources.COUNT_MODE_ANTI_DITHER);
                }
            }
            else if (upper == 2)
            {
                sb.Append(Resources.COUNT_MODE_DEFERRED);

                if (lower == 0)
                {
                    sb.Append("-" + Resources.COUNT_MODE_U_TURNS);
                }
            }

            // Null characters are removed because XmlWriter by default rejects them in element
            // text.
            return sb.ToString().Replace("\0", "").Trim();
        }

        /// <summary>
        /// Reads the time zone entry as an unsigned short, decodes it with
        /// IxtaRiaZone.FromFlashTable, and formats it as the zone display name followed by -DST-ON
        /// or -DST-OFF.
        /// </summary>
        internal String CreateTimezoneSummary(VirtualBlackfin vbf, BlackfinFlashEntry entry)
        {
            var data = vbf.FlashTable.getUShort(entry, string.Empty);
            IxtaRiaZone zone = IxtaRiaZone.FromFlashTable(data);

            StringBuilder sb = new StringBuilder();
            sb.Append(zone.DisplayName);
            sb.Append("-DST-");

            if (zone.ApplyDST == true)
            {
                sb.Append("ON");
            }
            else
            {
                sb.Append("OFF");
            }

            return sb.ToString().Replace("\0", "").Trim();
        }

        /// <summary>
        /// Writes one or two XML elements for a pre-CANIO relay setting, chosen by KeyID. The
        /// values come from the typed properties of vbf.FlashTable, not from entry.Data. Any KeyID
        /// outside 11264–11271 writes nothing, and the StringBuilder is used only by the
        /// pulse-width cases.
        /// </summary>
        internal void CreateRelaySummary(XmlWriter writer, VirtualBlackfin vbf, BlackfinFlashEntry entry)
        {
            StringBuilder sb = new StringBuilder();

            switch (entry.KeyID)
            {
                // A polarity of true is shown as normally closed and false as normally open.
                case 11264:
                    {
                        if (vbf.FlashTable.Relay1Polarity == true)
                        {
                            writer.WriteElementString("Relay1Polarity", "Normally-Closed");
                        }
                        else
                        {
                            writer.WriteElementString("Relay1Polarity", "Normally-Open");
                        }
                    }
                    break;
                
                case 11265:
                    {
                        // Only the first two count line pulse widths are listed, joined by spaces.
                        for (int i = 0; i < 2; i++)
                        {
                            sb.Append(vbf.FlashTable.Relay1CountlinePulseWidths[i] + " ");
                        }
                        writer.WriteElementString("Relay1CountlinePulseWidths", sb.ToString().Trim());
                    }
                    break;

                case 11266:
                    {
                        writer.WriteElementString("Relay1HeartBeatPeriod", vbf.FlashTable.Relay1HeartbeatPeriod.ToString());
                    }
                    break;

                // Bit 15 of the heartbeat pulse width is the enable flag and the low 15 bits are
                // the width. For example, 0x8032 gives enabled True and width 50, and 0x0032 gives
                // enabled False and width 50.
                case 11267:
                    {
                        if ((vbf.FlashTable.Relay1HeartbeatPulsewidth & 0x8000) == 0x8000)
                        {
                            writer.WriteElementString("Relay1HeartbeatEnabled", "True");
                        }
                        else
                        {
                            writer.WriteElementString("Relay1HeartbeatEnabled", "False");
                        }
                        writer.WriteElementString("Relay1HeartbeatPulseWidth", (vbf.FlashTable.Relay1HeartbeatPulsewidth & 0x7FFF).ToString() );
                    }
                    break;

                // Relay 2 uses the same layout as relay 1, with IDs 11268–11271 in place of
                // 11264–11267.
                case 11268:
                    {
                        if (vbf.FlashTable.Relay2Polarity == true)
                        {
                            writer.WriteElementString("Relay2Polarity", "Normally-Closed");
                        }
                        else
                        {
                            writer.WriteElementString("Relay2Polarity", "Normally-Open");
                        }
                    }
                    break;

                case 11269:
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            sb.Append(vbf.FlashTable.Relay2CountlinePulseWidths[i] + " ");
                        }
                        writer.WriteElementString("Relay2CountlinePulseWidths", sb.ToString().Trim());
                    }
                    break;

                case 11270:
                    {
                        writer.WriteElementString("Relay2HeartBeatPeriod", vbf.FlashTable.Relay2HeartbeatPeriod.ToString());
                    }
                    break;

                // Same split as for relay 1: bit 15 is the enable flag and bits 0–14 are the
                // width.
                case 11271:
                    {
                        if ((vbf.FlashTable.Relay2HeartbeatPulsewidth & 0x8000) == 0x8000)
                        {
                            writer.WriteElementString("Relay2HeartbeatEnabled", "True");
                        }
                        else
                        {
                            writer.WriteElementString("Relay2HeartbeatEnabled", "False");
                        }
                        writer.WriteElementString("Relay2HeartbeatPulseWidth", (vbf.FlashTable.Relay2HeartbeatPulsewidth & 0x7FFF).ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the CANIO-era relays found in the entry list. Relays 11280 and 11281 are written
        /// whenever they are present, as Relay1 and Relay2 with OnCANIO False. Relays 11282–11291
        /// are written only when their first ushort (the mode) is at least 1, and then with OnCANIO
        /// True.
        /// </summary>
        internal void CreateRelaySummaryCANIO(XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            BlackfinFlashEntry entry = entries.FindFlashEntry(11280);
            if (entry != null)
            {
                CreateRelaySummaryHelper(writer, entry, false, 1);
            }

            entry = entries.FindFlashEntry(11281);
            if (entry != null)
            {
                CreateRelaySummaryHelper(writer, entry, false, 2);
            }

            // The element number is i minus 11281, so 11282 becomes 1 and 11291 becomes 10.
            ushort startID = 11281;
            for (UInt16 i = 11282; i <= 11291; i++)
            {
                entry = entries.FindFlashEntry(i);
                if (entry != null)
                {
                    bool OnCANIO = false;
                    // Only the mode is read here to decide whether to write the relay.
                    // CreateRelaySummaryHelper then reads the whole entry again from the start.
                    using (MemoryStream ms = new MemoryStream(entry.Data))
                    {
                        BinaryReader reader = new BinaryReader(ms);
                        ushort TempMode = reader.ReadUInt16();
                        if (TempMode >= 1)
                        {
                            OnCANIO = true;
                        }
                    }

                    if (OnCANIO == true)
                    {
                        CreateRelaySummaryHelper(writer, entry, true, (ushort)(i - startID));
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one CANIO relay entry and writes it as a Relay&lt;n&gt; element with OnCANIO and
        /// Enabled attributes. The layout is a ushort mode; when the relay is enabled, it continues
        /// with a ushort heartbeat period, a ushort heartbeat pulse width, and (register, pulse
        /// width) ushort pairs up to the end of the data. The conversion methods write relays 11280
        /// and 11281 in this same layout.
        /// </summary>
        internal void CreateRelaySummaryHelper(XmlWriter writer, BlackfinFlashEntry entry, bool CANIO, ushort index)
        {
            writer.WriteStartElement("Relay" + index);

            writer.WriteAttributeString("OnCANIO", CANIO.ToString());

            using (MemoryStream ms = new MemoryStream(entry.Data))
            {
                BinaryReader reader = new BinaryReader(ms);

                ushort Mode = reader.ReadUInt16();
                bool Enabled = false, NC = false, Heartbeat = false;

                // Any mode of 1 or more counts as enabled. Mode 3 adds normally closed, 5 adds
                // heartbeat, and 7 adds both, matching the bit values 1, 2 and 4 that conversion
                // combines. Mode 1 is enabled with neither flag.
                if (Mode >= 1)
                {
                    Enabled = true;

                    if (Mode == 3)
                    {
                        NC = true;
                    }
                    else if (Mode == 5)
                    {
                        Heartbeat = true;
                    }
                    else if (Mode == 7)
                    {
                        NC = true;
                        Heartbeat = true;
                    }
                }

                writer.WriteAttributeString("Enabled", Enabled.ToString());
                writer.WriteElementString("Polarity", NC ? "NormallyClosed" : "Normally-Open");
                writer.WriteElementString("HeartbeatEnabled", Heartbeat.ToString());

                // A disabled relay stops after the mode, so its data may be only two bytes long.
                if (Enabled == true)
                {
                    ushort Period = reader.ReadUInt16();
                    ushort PW = reader.ReadUInt16();

                    writer.WriteElementString("HeartbeatPeriod", Period.ToString());
                    writer.WriteElementString("HeartbeatPulseWidth", PW.ToString());

                    writer.WriteStartElement("CountersOnRelay");

                    // Pairs are read until the stream ends. If a lone trailing ushort is left, the
                    // second ReadUInt16 throws EndOfStreamException.
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        ushort Reg = reader.ReadUInt16();
                        ushort Width = reader.ReadUInt16();

                        writer.WriteStartElement("Register");
                        // Registers are stored 0-based and shown 1-based, so a stored 0 is written
                        // as Number 1.
                        writer.WriteAttributeString("Number", (Reg + 1).ToString());
                        writer.WriteAttributeString("PulseWidth", Width.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a CountLine element numbered index + 1 for one of the eight pre-CANIO count
        /// lines, using the already parsed FlashCountlines[index]. Bit 0 of Status gives Enabled,
        /// bit 1 gives RelayEnabled, and the points become one space-separated list of x y pairs,
        /// for example "10 20 30 40" for two points.
        /// </summary>
        internal void CreateCountlineSummaryHelper(Int32 index, XmlWriter writer,
            VirtualBlackfin vbf, BlackfinFlashEntry entry)
        {
            writer.WriteStartElement("CountLine" + (index + 1));

            if ((vbf.FlashTable.FlashCountlines[index].Status & 0x1) == 0x1)
            {
                writer.WriteAttributeString("Enabled", "True");
            }
            else
            {
                writer.WriteAttributeString("Enabled", "False");
            }

            if ((vbf.FlashTable.FlashCountlines[index].Status & 0x2) == 0x2)
            {
                writer.WriteAttributeString("RelayEnabled", "True");
            }
            else
            {
                writer.WriteAttributeString("RelayEnabled", "False");
            }

            StringBuilder pointSB = new StringBuilder();

            foreach (DorlaTia.BlackfinCore.BlackfinPoint point in vbf.FlashTable.FlashCountlines[index].PointList)
            {
                pointSB.Append(point.ThePoint.X.ToString() + " " + point.ThePoint.Y.ToString() + " ");
            }
            writer.WriteElementString("Points", pointSB.ToString().Trim());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Maps KeyIDs 7168–7175 to count line indexes 0–7. Any other KeyID in the count line
        /// range, such as log interval 7176, writes nothing here.
        /// </summary>
        internal void CreateCountlineSummary(XmlWriter writer, VirtualBlackfin vbf, BlackfinFlashEntry entry)
        {
            switch (entry.KeyID)
            {
                case 7168:
                    {
                        CreateCountlineSummaryHelper(0, writer, vbf, entry);
                    }
                    break;

                case 7169:
                    {
                        CreateCountlineSummaryHelper(1, writer, vbf, entry);
                    }
                    break;

                case 7170:
                    {
                        CreateCountlineSummaryHelper(2, writer, vbf, entry);
                    }
                    break;

                case 7171:
                    {
                        CreateCountlineSummaryHelper(3, writer, vbf, entry);
                    }
                    break;

                case 7172:
                    {
                        CreateCountlineSummaryHelper(4, writer, vbf, entry);
                    }
                    break;

                case 7173:
                    {
                        CreateCountlineSummaryHelper(5, writer, vbf, entry);
                    }
                    break;

                case 7174:
                    {
                        CreateCountlineSummaryHelper(6, writer, vbf, entry);
                    }
                    break;

                case 7175:
                    {
                        CreateCountlineSummaryHelper(7, writer, vbf, entry);
                    }
                    break;
            }
        }

        internal void CreateCountlineSummaryCANIO(XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            UInt16 StringKeyID = 7424, CounterLineIndicator = 7183;

            for (UInt16 i = 7184; i <= 7199; i++, StringKeyID++)
            {
                UInt16 RealCountLine;
                BlackfinFlashEntry Entry = entries.FindFlashEntry(i);
                RealCountLine = (UInt16)(i - CounterLineIndicator);

                // A missing entry or missing data skips the line. Because continue still runs the
                // for increment, StringKeyID stays in step with i.
                if (Entry == null)
                {
                    continue;
                }
                if (Entry.Data == null)
                {
                    continue;
                }

                using (MemoryStream ms = new MemoryStream(Entry.Data))
                {
                    BinaryReader reader = new BinaryReader(ms);

                    bool CountLineEnabled;
                    byte CounterStatus = reader.ReadByte();

                    // A status of 0 skips the line. The continue inside the using block still
                    // disposes the stream and advances StringKeyID.
                    if (CounterStatus >= 1)
                    {
                        CountLineEnabled = true;
                    }
                    else
                    {
                        CountLineEnabled = false;
                        continue;
                    }

                    writer.WriteStartElement("CountLine" + (RealCountLine));

                    writer.WriteAttributeString("Enabled", CountLineEnabled.ToString());

                    // The count mode byte holds the mode in its high nibble and the option in its
                    // low nibble. Conversion writes the status ushort 0x1 | option << 8 | mode <<
                    // 12 in little-endian order, so mode 1 with option 0 is stored as bytes 0x01
                    // 0x10 and reads here as status 1, high nibble 1, low nibble 0.
                    byte CountMode = reader.ReadByte();
                    byte UpperCountMode = (byte)((CountMode >> 4) & 0x0F);
                    byte LowerCountMode = (byte)(CountMode & 0x0F);

                    StringBuilder sb = new StringBuilder();

                    // Mode 1 is immediate, with anti-dither added for option 0. Mode 2 is
                    // deferred, with the U-turns-only text for option 2 or the U-turns text for
                    // option 0. Any other mode leaves CountMode empty.
                    if (UpperCountMode == 1)
                    {
                        sb.Append(Resources.COUNT_MODE_IMMEDIATE);

                        if (LowerCountMode == 0)
                        {
                            sb.Append("-" + Resources.COUNT_MODE_ANTI_DITHER);
                        }
                    }
                    else if (UpperCountMode == 2)
                    {
                        sb.Append(Resources.COUNT_MODE_DEFERRED);

                        if (LowerCountMode == 2)
                        {
                            sb.Append(Resources.COUNT_MODE_U_TURNS_ONLY);
                        }
                        else if (LowerCountMode == 0)
                        {
                            sb.Append(Resources.COUNT_MODE_U_TURNS);
                        }
                    }

                    writer.WriteElementString("CountMode", sb.ToString());

                    if (CountLineEnabled)
                    {
                        StringBuilder pointSB = new StringBuilder();

                        // Each point is a pair of Int16 values, so every four remaining bytes give
                        // one point.
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                        {
                            short X = reader.ReadInt16();
                            short Y = reader.ReadInt16();

                            pointSB.Append(X.ToString() + " " + Y.ToString() + " ");
                        }

                        writer.WriteElementString("Points", pointSB.ToString().Trim());

                    }

                    // The line string is looked up with the KeyID kept in step with i.
                    writer.WriteElementString("LineString", FlashEntryHelpers.getString(entries.FindFlashEntry(StringKeyID)));

                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes Register1 to Register32 for the counter rules 7696–7727. The status of each
        /// counter comes from the byte array in entry 7680, indexed 0–31. The rule text comes from
        /// a CountersModel parsed from the same entries for the given build.
        /// </summary>
        internal void CreateCounterSummaryCANIO(XmlWriter writer, IList<BlackfinFlashEntry> entries, string buildVersion)
        {
            UInt16 CounterSubIndicator = 7695, RealCounter, statusIndex;
            List<Byte> CounterStatusList = new List<Byte>();

            // CountersModel parses all entries once up front. Each counter is then found by a
            // CounterFlashID equal to the entry's KeyID.
            CountersModel CM = new CountersModel();
            CM.ParseFlashEntries(entries, buildVersion);

            BlackfinFlashEntry StatusFlashEntry = entries.FindFlashEntry(7680);
            if (StatusFlashEntry != null)
            {
                CounterStatusList = FlashEntryHelpers.getByteList(StatusFlashEntry);
            }

            for (UInt16 i = 7696; i <= 7727; i++)
            {
                // 7696 gives Register1 with status index 0, and 7727 gives Register32 with index
                // 31.
                RealCounter = (UInt16)(i - CounterSubIndicator);
                statusIndex = (UInt16)(i - 7696);

                Byte tempFlashCounterStatus;
                // When a status byte exists: 0 skips the register, 3 marks relay output enabled,
                // and any other value marks it enabled without relay. When 7680 is missing or too
                // short, the register is still written but disabled.
                if (CounterStatusList.Count > statusIndex)
                {
                    tempFlashCounterStatus = CounterStatusList[statusIndex];
                    if (tempFlashCounterStatus <= 0)
                    {
                        continue;
                    }

                    writer.WriteStartElement("Register" + (RealCounter));
                    writer.WriteAttributeString("Enabled", "True");

                    if (tempFlashCounterStatus == 3)
                    {
                        writer.WriteAttributeString("RelayOutputEnabled", "True");
                    }
                    else
                    {
                        writer.WriteAttributeString("RelayOutputEnabled", "False");
                    }
                }
                else
                {
                    writer.WriteStartElement("Register" + (RealCounter));
                    writer.WriteAttributeString("Enabled", "False");
                    writer.WriteAttributeString("RelayOutputEnabled", "False");
                }

                // The Rule element is written only when the rule entry has data, and its text is
                // the matching counter's FriendlyName.
                BlackfinFlashEntry entry = entries.FindFlashEntry(i);
                if ((entry != null) && (entry.Data != null))
                {
                    IndividualCounterModel Counter = null;
                    foreach (var temp in CM.Counters)
                    {
                        if (temp.CounterFlashID == entry.KeyID)
                        {
                            Counter = temp;
                            break;
                        }
                    }
                    writer.WriteElementString("Rule", Counter.FriendlyName());
                }
                
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a CANIO element with the ID from entry 14336 and one Channel element for each
        /// byte of entry 14337 whose input or output flag is set. The flag values come from
        /// CANIOChannelModel. Bytes with neither flag produce no element.
        /// </summary>
        internal void CreateCANIOSummaryCANIO(XmlWriter writer, IList<BlackfinFlashEntry> entries)
        {
            writer.WriteStartElement("CANIO");
            byte CANIOID = FlashEntryHelpers.getByte(entries.FindFlashEntry(14336));

            writer.WriteAttributeString("ID", CANIOID.ToString());

            List<Byte> CANIOByteList = FlashEntryHelpers.getByteList(entries.FindFlashEntry(14337));
            UInt16 CANIOByteIndex = 0;
            foreach (Byte CANIOByte in CANIOByteList)
            {
                // We have an input output line
                if ((CANIOByte & (CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED | CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED))
                    == (CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED | CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED))
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", CANIOByteIndex.ToString());
                    writer.WriteAttributeString("State", "Input Output");
                }
                // We have an input line
                else if ((CANIOByte & (CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED))
                    == CANIOChannelModel.CHANNEL_FLAG_INPUT_ENABLED)
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", CANIOByteIndex.ToString());
                    writer.WriteAttributeString("State", "Input");
                }
                else if ((CANIOByte & (CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED))
                   == CANIOChannelModel.CHANNEL_FLAG_OUTPUT_ENABLED)
                {
                    writer.WriteStartElement("Channel");
                    writer.WriteAttributeString("Index", CANIOByteIndex.ToString());
                    writer.WriteAttributeString("State", "Output");
                }
                else
                {
                    continue;
                }

                // The pull-up and polarity attributes go on whichever Channel element was opened
                // above, before it is closed.
                if ((CANIOByte & (CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED))
                   == CANIOChannelModel.CHANNEL_FLAG_PULLUP_ENABLED)
                {
                    writer.WriteAttributeString("EnablePullUp", "True");
                }
                else
                {
                    writer.WriteAttributeString("EnablePullUp", "False");
                }

                if ((CANIOByte & (CANIOChannelModel.CHANNEL_FLAG_POLARITY))
                   == CANIOChannelModel.CHANNEL_FLAG_POLARITY)
                {
                    writer.WriteAttributeString("Polarity", "Normally-Closed");
                }
                else
                {
                    writer.WriteAttributeString("Polarity", "Normally-Open");
                }
                                
                // Each branch above opens exactly one Channel element, and this line closes it.
                writer.WriteEndElement();

                ++CANIOByteIndex;
            }
            writer.WriteEndElement();        
        }

        /// <summary>
        /// Version 3.0 makes the summary use the CANIO keep lists and the CANIO summary helpers.
        /// </summary>
        internal StringBuilder CreateV3BackupFile(VirtualBlackfinGroup vbg)
        {
            return CreateSummaryStyleBackupFile(vbg, "3.0");
        }

        /// <summary>
        /// Version 2.0 makes the summary use the pre-CANIO keep lists.
        /// </summary>
        internal StringBuilder CreateV2BackupFile(VirtualBlackfinGroup vbg)
        {
            return CreateSummaryStyleBackupFile(vbg, "2.0");
        }

        /// <summary>
        /// Builds a 2.0 or 3.0 file: a readable Summary of the filtered settings for each unit,
        /// then a Data element holding the full 1.0 XML, encrypted into CDATA with its CRC8 as an
        /// attribute. RestoreSummaryStyleBackupFile skips the Summary and reads only the Data part.
        /// </summary>
        private StringBuilder CreateSummaryStyleBackupFile(VirtualBlackfinGroup vbg, String version)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            // The 1.0 payload is built before any filtering, so the encrypted copy holds every
            // flash entry of every unit.
            StringBuilder data = CreateV1BackupFile(vbg);

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("PCSSettings");
                writer.WriteAttributeString("version", version);

                writer.WriteStartElement("Summary");

                // Each unit's entry list is copied before FilterCompareFileFlashSettings removes
                // entries, and it is put back after the Summary is written. The summary loop in
                // between reads the trimmed tables.
                List<List<BlackfinFlashEntry>> savedEntries = new List<List<BlackfinFlashEntry>>();
                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    savedEntries.Add(vbf.FlashTable.FlashEntries.ToList());
                    // The version string is parsed with the invariant culture, so "3.0" reads as 3
                    // whatever the machine's decimal separator. A value of 3.0 or higher selects
                    // the CANIO keep lists.
                    FilterCompareFileFlashSettings(vbf, (Double.Parse(version, NumberStyles.Float, CultureInfo.InvariantCulture) >= 3.0));
                }

                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    writer.WriteStartElement("Unit");
                    writer.WriteAttributeString("ID", vbf.CanID.ToString());

                    writer.WriteStartElement("Settings");

                    foreach (BlackfinFlashEntry entry in vbf.FlashTable.FlashEntries)
                    {
                        if ((entry.KeyID & 0x1C00) == 0x1C00)
                        {
                            // Countlines
                            if (!BuildVersionValidator.BuildRevisionGreaterThan(vbf, BuildVersionValidator.CANIOSupportMinBuildVersion))
                            {
                                // On older firmware the count mode is written as text, and every
                                // other ID in this range goes to CreateCountlineSummary, which
                                // handles only 7168–7175.
                                if (entry.KeyID == 7177)
                                {
                                    // Element names are the display names with spaces turned into
                                    // dashes and brackets removed, since XML names cannot contain
                                    // those characters.
                                    String elementString = FlashSettingToDisplayName(entry).Replace(" ", "-").Replace("(", "").Replace(")", "");
                                    String settingString = string.Empty;

                                    Int16 temp = vbf.FlashTable.getShort(entry, string.Empty);
                                    settingString = CreateOPModeSummary(temp);

                                    writer.WriteElementString(elementString, settingString);
                                }
                                else
                                {
                                    CreateCountlineSummary(writer, vbf, entry);
                                }
                            }
                        }
                        else if ((entry.KeyID & 0x2C00) == 0x2C00)
                        {
                            // Relays
                            if (!BuildVersionValidator.BuildRevisionGreaterThan(vbf, BuildVersionValidator.CANIOSupportMinBuildVersion))
                            {
                                CreateRelaySummary(writer, vbf, entry);
                            }
                        }
                        else if ((entry.KeyID == 6149) ||
                            (entry.KeyID == 0x3800) ||
                            (entry.KeyID == 0x3801) ||
                            (entry.KeyID == 0x3802))
                        {
                            //Nothing    
                        }
                        else
                        {
                            String elementString = FlashSettingToDisplayName(entry).Replace(" ", "-").Replace("(", "").Replace(")", "");
                            String settingString = string.Empty;

                            // Time zone 14 is decoded into a name with its DST flag instead of raw
                            // values.
                            if (entry.KeyID == 14)
                            {
                                settingString = CreateTimezoneSummary(vbf, entry);
                            }
                            else
                            {
                                StringBuilder sb1 = new StringBuilder();
                                // Other settings write every value from FlashTable.GetValue,
                                // joined by spaces, with null characters removed.
                                var datas = vbf.FlashTable.GetValue(entry);
                                foreach (var data1 in datas)
                                {
                                    sb1.Append(data1.ToString() + " ");
                                }
                                settingString = sb1.ToString().Replace("\0", "").Trim();
                            }
                            
                            writer.WriteElementString(elementString, settingString);
                        }
                    }

                    // Log interval 7176 is in the 0x1C00 range and so never gets a per-entry
                    // element above. Masters receive it here as a separate element.
                    if (vbf.WorldPosition.Master)
                    {
                        writer.WriteElementString("Log-Interval", vbf.FlashTable.LogInterval.ToString());
                    }

                    // The CANIO helpers run only for masters on CANIO firmware, and they read the
                    // entry list already trimmed to the keep list.
                    if (BuildVersionValidator.BuildRevisionGreaterThan(vbf, BuildVersionValidator.CANIOSupportMinBuildVersion))
                    {

                        if (vbf.WorldPosition.Master)
                        {
                            this.CreateCountlineSummaryCANIO(writer, vbf.FlashTable.FlashEntries);
                            this.CreateCounterSummaryCANIO(writer, vbf.FlashTable.FlashEntries, vbf.Build);
                            this.CreateRelaySummaryCANIO(writer, vbf.FlashTable.FlashEntries);
                            this.CreateCANIOSummaryCANIO(writer, vbf.FlashTable.FlashEntries);
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // The copies are restored by index. This depends on AllVirtualBlackfins keeping
                // the same order and count as in the loop that made them.
                for (int u = 0; u < vbg.AllVirtualBlackfins.Count; u++)
                {
                    vbg.AllVirtualBlackfins[u].FlashTable.FlashEntries.Clear();
                    foreach (BlackfinFlashEntry saved in savedEntries[u])
                    {
                        vbg.AllVirtualBlackfins[u].FlashTable.FlashEntries.Add(saved);
                    }
                }

                // The CRC8 is computed over the UTF-8 bytes of the plain 1.0 XML before
                // encryption. RestoreSummaryStyleBackupFile computes it again over the decrypted
                // text and compares the two.
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data.ToString()));
                CRC8 crc8 = new CRC8();

                for (int i = 0; i < ms.Length; i++)
                {
                    int temp = ms.ReadByte();
                    crc8.PutByte((byte)temp);
                }

                writer.WriteStartElement("Data");
                // The CRC is written as decimal text with ToString, and the reader parses it back
                // with byte.Parse.
                writer.WriteAttributeString("CRC", crc8.Done().ToString());
                writer.WriteCData(EncodeData(data.ToString()));
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }

            return sb;
        }

        /// <summary>
        /// Writes the flat 1.0 format. A WorldInfo element carries the unit count, and each unit
        /// gets a CounterSettings element (UnitType master or node, Board, Build) holding one
        /// FlashEntry per entry with KeyID, KeySize and Data as dashed hex. RestoreV1File accepts
        /// exactly these element and attribute names and fails on any other.
        /// </summary>
        internal StringBuilder CreateV1BackupFile(VirtualBlackfinGroup vbg)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("PCSSettings");
                writer.WriteAttributeString("version", "1.0");

                writer.WriteStartElement("WorldInfo");
                writer.WriteAttributeString("numCounters", vbg.AllVirtualBlackfins.Count.ToString("D"));

                foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                {
                    writer.WriteStartElement("CounterSettings");

                    // Only the master flag decides UnitType, and RestoreV1File fails on any value
                    // other than master or node.
                    if (vbf.WorldPosition.Master == true)
                    {
                        writer.WriteAttributeString("UnitType", "master");
                    }
                    else
                    {
                        writer.WriteAttributeString("UnitType", "node");
                    }

                    writer.WriteAttributeString("Board", vbf.Board);
                    writer.WriteAttributeString("Build", vbf.Build);

                    foreach (BlackfinFlashEntry entry in vbf.FlashTable.FlashEntries)
                    {
                        writer.WriteStartElement("FlashEntry");

                        writer.WriteAttributeString("KeyID", entry.KeyID.ToString("D"));
                        writer.WriteAttributeString("KeySize", entry.KeySize.ToString("D"));
                        // BitConverter.ToString gives pairs such as 01-A0, which ExtractHexBytes
                        // turns back into bytes on restore.
                        writer.WriteAttributeString("Data", BitConverter.ToString(entry.Data));

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }

            return sb;
        }

        /// <summary>
        /// Asks for an .irb path and writes a 3.0 file when the master's build passes
        /// BuildRevisionGreaterThan against the CANIO minimum, otherwise a 2.0 file. It returns
        /// false only when the dialog is cancelled; write errors propagate to the caller.
        /// </summary>
        internal bool BackupFile(VirtualBlackfinGroup vbg)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = "irb";
            dlg.Filter = "Counter backup files (*.irb)|*.irb";
            dlg.FilterIndex = 1;

            if (dlg.ShowDialog() == true)
            {
                using (Stream fileStream = dlg.OpenFile())
                {
                    using (TextWriter writer = new StreamWriter(fileStream))
                    {
                        // Only the master's build decides the version of the file.
                        if (BuildVersionValidator.BuildRevisionGreaterThan(vbg.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        {
                            writer.Write(CreateV3BackupFile(vbg).ToString());
                        }
                        else
                        {
                            writer.Write(CreateV2BackupFile(vbg).ToString());
                        }
                    }

                    fileStream.Close();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saves every unit's device log to an .iew XML file. Each unit gets a Counter element
        /// whose Entry elements give the log key as Code, the type as eight-digit hex, the
        /// converted timestamp and the data as dashed hex. It returns false only when the dialog is
        /// cancelled.
        /// </summary>
        internal Boolean BackupErrorAndWarningFile(VirtualBlackfinGroup vbg)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = "iew";
            dlg.Filter = "Counter Error and Warning file (*.iew)|*.iew";
            dlg.FilterIndex = 1;

            if (dlg.ShowDialog() == true)
            {
                using (Stream fileStream = dlg.OpenFile())
                {
                    XmlWriterSettings xmlSettings = new XmlWriterSettings();
                    xmlSettings.Indent = true;
                    
                    using (XmlWriter writer = XmlWriter.Create(fileStream, xmlSettings))
                    {
                        writer.WriteStartElement("WarningsAndErrors");

                        foreach (VirtualBlackfin vbf in vbg.AllVirtualBlackfins)
                        {
                            writer.WriteStartElement("Counter");
                            
                            writer.WriteAttributeString("UnitID", vbf.CanID.ToString());
                            
                            foreach (var log in vbf.DeviceLog.Entries)
                            {
                                // The timestamp is converted with IxtaRiaConversion and formatted
                                // with the current culture's short date and long time patterns, so
                                // the text depends on the machine's settings.
                                DateTime timeStamp = IxtaRiaConversion.IxtaRiaToDateTime(log.Value.TimeStamp);

                                writer.WriteStartElement("Entry");

                                writer.WriteAttributeString("Code",log.Key.ToString());
                                // The type is written in fixed width with a 0x prefix; a type of
                                // 26 is written as 0x0000001A.
                                writer.WriteAttributeString("Type", "0x" + log.Value.Type.ToString("X8"));
                                writer.WriteAttributeString("Timestamp", timeStamp.ToShortDateString() + " " + timeStamp.ToLongTimeString());
                                writer.WriteAttributeString("Data", BitConverter.ToString(log.Value.Data));

                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        writer.Flush();
                    }

                    fileStream.Close();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the 1.0 element stream from wherever the reader stands. It creates a
        /// VirtualBlackfin for each CounterSettings element and attaches each following FlashEntry
        /// to the most recent unit. An unknown element or attribute, a CounterSettings or
        /// FlashEntry without attributes, or a UnitType other than master or node returns FAIL at
        /// once; units already added stay in unitsInFile.
        /// </summary>
        internal RestoreInfo RestoreV1File(XmlReader reader, List<VirtualBlackfin> unitsInFile)
        {
            VirtualBlackfin vbf = null;
            BlackfinFlashEntry entry = null;
            RestoreInfo ri = new RestoreInfo();
            ri.Version = "1.0";

            while (reader.Read())
            {
                // Only Element nodes are examined, so end tags, whitespace and text pass through
                // the loop. A PCSSettings element read here would fail as unknown, so callers
                // leave the reader on or past the root start tag.
                XmlNodeType nodeType = reader.NodeType;
                
                // Read and ignore root element
                if ((nodeType == XmlNodeType.Element) && (reader.Name != "WorldInfo"))
                {
                    if (reader.Name == "CounterSettings")
                    {
                        vbf = new VirtualBlackfin();
                        // Build stays empty when the attribute is missing.
                        vbf.Build = string.Empty;

                        if (reader.HasAttributes)
                        {
                            // MoveToNextAttribute walks the attributes of the current element. The
                            // next Read on the outer loop returns to the node after that element.
                            while (reader.MoveToNextAttribute())
                            {
                                if(reader.Name == "UnitType")
                                {
                                    if(vbf != null)
                                    {
                                        if (reader.Value == "master")
                                        {
                                            vbf.WorldPosition.Master = true;
                                        }
                                        else if (reader.Value == "node")
                                        {
                                            vbf.WorldPosition.Master = false;
                                        }
                                        else
                                        {
                                            ri.Result = RestoreResult.FAIL;
                                            return ri;
                                        }
                                    }
                                }
                                else if(reader.Name == "Board")
                                {
                                    if(vbf != null)
                                    {
                                        vbf.Board = reader.Value;
                                    }
                                }
                                else if (reader.Name == "Build")
                                {
                                    if (vbf != null)
                                    {
                                        vbf.Build = reader.Value;
                                    }
                                }
                                else
                                {
                                    ri.Result = RestoreResult.FAIL;
                                    return ri;
                                }
                            }
                        }
                        else
                        {
                            ri.Result = RestoreResult.FAIL;
                            return ri;
                        }

                        // ValCam units are parsed but not returned. Their flash entries still
                        // attach to this unit object and so never reach the list.
                        if (vbf.Board != "ValCam")
                        {
                            unitsInFile.Add(vbf);
                        }
                    }
                    else if (reader.Name == "FlashEntry")
                    {
                        // A FlashEntry that comes before any CounterSettings is parsed but belongs
                        // to no unit.
                        entry = new BlackfinFlashEntry();

                        if (vbf != null)
                        {
                            vbf.FlashTable.FlashEntries.Add(entry);
                        }

                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "KeyID")
                                {
                                    // Convert.ToUInt16 throws on a value that is not a number or
                                    // does not fit in 0–65535, so such input ends in an exception
                                    // rather than FAIL.
                                    entry.KeyID = Convert.ToUInt16(reader.Value);
                                }
                                else if (reader.Name == "KeySize")
                                {
                                    entry.KeySize = Convert.ToUInt16(reader.Value);
                                }
                                else if (reader.Name == "Data")
                                {
                                    entry.Data = ExtractHexBytes(reader.Value);
                                }
                                else
                                {
                                    ri.Result = RestoreResult.FAIL;
                                    return ri;
                                }
                            }
                        }
                        else
                        {
                            ri.Result = RestoreResult.FAIL;
                            return ri;
                        }
                    }
                    else
                    {
                        ri.Result = RestoreResult.FAIL;
                        return ri;
                    }
                }
            }

            ri.Result = RestoreResult.PASS;
            return ri;
        }

        /// <summary>
        /// 2.0 and 3.0 files share one reader; only the version they report differs.
        /// </summary>
        internal RestoreInfo RestoreV2File(XmlReader reader, List<VirtualBlackfin> unitsInFile)
        {
            return RestoreSummaryStyleBackupFile(reader, unitsInFile, "2.0");
        }

        internal RestoreInfo RestoreV3File(XmlReader reader, List<VirtualBlackfin> unitsInFile)
        {
            return RestoreSummaryStyleBackupFile(reader, unitsInFile, "3.0");
        }

        /// <summary>
        /// Walks a 2.0 or 3.0 file after the root's version attribute. It skips the Summary
        /// subtree, takes the CRC from the Data element, decrypts the CDATA, and parses the
        /// decrypted XML with RestoreV1File only when its CRC8 matches. A CRC mismatch, an unknown
        /// element, or reaching the end without a valid payload returns FAIL.
        /// </summary>
        private RestoreInfo RestoreSummaryStyleBackupFile(XmlReader reader, List<VirtualBlackfin> unitsInFile, String version)
        {
            byte fileCrc = 0;
            RestoreInfo ri = new RestoreInfo();
            ri.Version = version;
            // When set, the next pass tests the node that Skip landed on instead of calling Read
            // again and stepping over it.
            bool skipped = false;

            while (skipped || reader.Read())
            {
                skipped = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Summary")
                        {
                            // Skip already leaves the reader on the next node (Data when the file is not indented)
                            reader.Skip();
                            skipped = true;
                        }
                        else if (reader.Name == "Data")
                        {
                            // byte.Parse throws if the CRC attribute is missing or is not a number
                            // from 0 to 255.
                            fileCrc = byte.Parse(reader.GetAttribute("CRC"));
                        }
                        else
                        {
                            ri.Result = RestoreResult.FAIL;
                            return ri;
                        }
                        break;

                    case XmlNodeType.CDATA:
                        {
                            // DecodeData turns the dashed hex ciphertext back into the plain 1.0
                            // XML text.
                            string innerXML = DecodeData(reader.Value);

                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(innerXML));
                            CRC8 crc8 = new CRC8();

                            // The CRC8 is computed over the same UTF-8 bytes as in
                            // CreateSummaryStyleBackupFile, so an unchanged payload gives the
                            // stored value.
                            for (int i = 0; i < ms.Length; i++)
                            {
                                int temp = ms.ReadByte();
                                crc8.PutByte((byte)temp);
                            }

                            // On a mismatch the case just breaks, the outer loop reads on to the
                            // end, and the method returns FAIL.
                            if (crc8.Done() == fileCrc)
                            {
                                using (TextReader tr = new StringReader(innerXML))
                                {
                                    using (XmlReader innerReader = XmlReader.Create(tr))
                                    {
                                        while (innerReader.Read())
                                        {
                                            XmlNodeType nodeType = innerReader.NodeType;

                                            if (nodeType == XmlNodeType.Element)
                                            {
                                                // The decrypted text is a complete 1.0 file. Its
                                                // PCSSettings root is consumed here, and
                                                // RestoreV1File reads on from the next node; the
                                                // inner version attribute is not checked.
                                                if (innerReader.Name == "PCSSettings")
                                                {
                                                    return RestoreV1File(innerReader, unitsInFile);
                                                }
                                                else
                                                {
                                                    ri.Result = RestoreResult.FAIL;
                                                    return ri;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            ri.Result = RestoreResult.FAIL;
            return ri;
        }

        /// <summary>
        /// Asks for an .irb file, finds the PCSSettings root, and dispatches on its version
        /// attribute to the 1.0, 2.0 or 3.0 reader, which fill unitsInFile. It returns USER_CANCEL
        /// when the dialog is dismissed and FAIL when there is no root or the version is unknown.
        /// On dispatch, Version is set to the version that was read.
        /// </summary>
        internal RestoreInfo RestoreFile(List<VirtualBlackfin> unitsInFile)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            RestoreInfo ri = new RestoreInfo();
            ri.Version = string.Empty;

            dlg.Filter = "Counter backup files (*.irb)|*.irb";
            dlg.FilterIndex = 1;
            dlg.Multiselect = false;

            if (dlg.ShowDialog() == true)
            {
                using (Stream fileStream = dlg.OpenFile())
                {
                    using (XmlReader reader = XmlReader.Create(fileStream))
                    {
                        Boolean done = false;

                        while (reader.Read() && !done)
                        {
                            XmlNodeType nodeType = reader.NodeType;

                            if (nodeType == XmlNodeType.Element)
                            {
                                if ((reader.Name == "PCSSettings") && (reader.HasAttributes))
                                {
                                    // The version reader is called while the reader is on the
                                    // version attribute. Its first Read moves to the node after
                                    // the root start tag.
                                    while(reader.MoveToNextAttribute())
                                    {
                                        if(reader.Name == "version")
                                        {
                                            if (reader.Value == "1.0")
                                            {
                                                RestoreInfo ri1 = RestoreV1File(reader, unitsInFile);
                                                ri1.Version = "1.0";
                                                return ri1;
                                            }
                                            else if (reader.Value == "2.0")
                                            {
                                                RestoreInfo ri2 = RestoreV2File(reader, unitsInFile);
                                                ri2.Version = "2.0";
                                                return ri2;
                                            }
                                            else if (reader.Value == "3.0")
                                            {
                                                RestoreInfo ri3 = RestoreV3File(reader, unitsInFile);
                                                ri3.Version = "3.0";
                                                return ri3;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                ri.Result = RestoreResult.FAIL;
                return ri;
            }
            else
            {
                ri.Result = RestoreResult.USER_CANCEL;
                return ri;
            }
        }
        #endregion Backup File Setup

        #region Compare Models
        #region Compare Result Models
        /// <summary>
        /// One compared setting: its display name and whether the file value matched the live unit,
        /// differed from it, or exists only in the file.
        /// </summary>
        public class FileCompareResultEntry
        {
            public enum MatchStatus
            {
                MATCH,
                NO_MATCH,
                FILE_ONLY
            }

            public String DisplayString { get;  set; }
            public MatchStatus EntriesMatchStatus { get; set; }
        }

        /// <summary>
        /// Results for one unit, identified by the FlashTable ID of the file unit.
        /// </summary>
        public class FileCompareIndividualUnit
        {
            public int CanID { get; set; }
            public List<FileCompareResultEntry> IndividualResults { get; set; }

            public FileCompareIndividualUnit()
            {
                IndividualResults = new List<FileCompareResultEntry>();
                CanID = 0;
            }
        }

        /// <summary>
        /// Outcome of a whole compare. Result starts at INIT, and Units is filled only when the
        /// file passes the unit and firmware checks.
        /// </summary>
        public class FileCompareCountingGroupWideResult
        {
            public enum GeneralResult
            {
                INIT,
                PASS,
                FAIL_UNIT_MIS_MATCH,
                FAIL_FILE_LOAD,
                USER_CANCEL,
                FIRMWARE_MISMATCH
            }

            public List<FileCompareIndividualUnit> Units { get;  set; }

            public GeneralResult Result { get; set; }

            public FileCompareCountingGroupWideResult()
            {
                Units = new List<FileCompareIndividualUnit>();
                Result = GeneralResult.INIT;
            }
        }

        /// <summary>
        /// Outcome of reading a backup file, with the version of the file format that was read.
        /// </summary>
        internal class RestoreInfo
        {
            internal RestoreResult Result { get; set; }
            internal String Version { get; set; }
        }

        public enum RestoreResult
        {
            PASS,
            FAIL,
            USER_CANCEL,
            FIRMWARE_FAIL
        }
        #endregion File Compare Settings

        /// <summary>
        /// Loads a backup into fresh VirtualBlackfin objects and compares it with the connected
        /// group. The file must hold as many units as the group has non-video units, and each file
        /// unit must match a group unit by ID, board and master flag. The file units are then
        /// converted and trimmed, and each file entry is reported as MATCH, NO_MATCH or FILE_ONLY;
        /// entries present only on the live units are not reported.
        /// </summary>
        internal FileCompareCountingGroupWideResult CompareUnitsToFile(VirtualBlackfinGroup vbfg)
        {
            FileCompareCountingGroupWideResult result = new FileCompareCountingGroupWideResult();

            List<VirtualBlackfin> unitsInFile = new List<VirtualBlackfin>();
            // Restoring into a local list leaves the connected units untouched until the
            // comparison itself.
            RestoreInfo ri = this.RestoreFile(unitsInFile);
            if (ri.Result == RestoreResult.PASS)
            {
               
                // For 3.0 files the file's master build is checked first. A CANIO file against
                // non-CANIO master firmware stops with FIRMWARE_MISMATCH before any unit checks.
                if(Double.Parse(ri.Version, NumberStyles.Float, CultureInfo.InvariantCulture) >= 3.0)
                {
                    VirtualBlackfin vbf = unitsInFile.Where(x => x.WorldPosition.Master == true).FirstOrDefault();

                    if (FirmwareMisMatch(vbf.Build, vbfg.Master.Build))
                    {
                        result.Result = FileCompareCountingGroupWideResult.GeneralResult.FIRMWARE_MISMATCH;

                        return result;
                    }
                }     

                 // Video units are subtracted from the live count before it is compared with the
                 // number of file units.
                 if (unitsInFile.Count != (vbfg.AllVirtualBlackfins.Count - vbfg.VideoUnits.Count))
                {
                    result.Result = FileCompareCountingGroupWideResult.GeneralResult.FAIL_UNIT_MIS_MATCH;
                }
                else
                {
                    // The query pairs each file unit with every live unit that has the same ID,
                    // board and master flag. A file unit with no partner drops out, so a count
                    // below unitsInFile.Count means at least one file unit has no match.
                    var query = from fileVbf in unitsInFile
                                from ceilingVbf in vbfg.AllVirtualBlackfins
                                where
                                    (fileVbf.FlashTable.ID == ceilingVbf.FlashTable.ID) &&
                                    (fileVbf.Board == ceilingVbf.Board) &&
                                    (fileVbf.WorldPosition.Master == ceilingVbf.WorldPosition.Master)
                                select fileVbf;

                    if(query.Count() != unitsInFile.Count)
                    {
                        result.Result = FileCompareCountingGroupWideResult.GeneralResult.FAIL_UNIT_MIS_MATCH;
                    }
                    else
                    {
                        result.Result = FileCompareCountingGroupWideResult.GeneralResult.PASS;

                        // If we are restoring a file with counting from before CANIO then upgrade it
                        //Ensure when going from <= 2.8 to 3.0 or higher that all nodes get updated.
                        if(Double.Parse(ri.Version, NumberStyles.Float, CultureInfo.InvariantCulture) >= 3.0)
                        {
                            // For 3.0 files each unit's firmware is also checked, pairing file
                            // units with live units by ID.
                            if(FirmwareMisMatchWithNodes(unitsInFile, vbfg.AllVirtualBlackfins))
                            {
                                result.Result = FileCompareCountingGroupWideResult.GeneralResult.FIRMWARE_MISMATCH;
                                return result;
                            }
                        }

                        // Converting and trimming change the file units in place, so the entry
                        // lists compared below hold only the settings each board keeps, in the
                        // layout the live firmware uses.
                        FilterAndConvertFlashSettings(unitsInFile, vbfg.AllVirtualBlackfins);

                        foreach (VirtualBlackfin fileVbf in unitsInFile)
                        {
                            FileCompareIndividualUnit fcu = new FileCompareIndividualUnit();
                            // The unit record is added before its entries are compared, so a file
                            // unit whose ID has no live partner still appears, with no results.
                            fcu.CanID = fileVbf.FlashTable.ID;
                            result.Units.Add(fcu);

                            foreach (VirtualBlackfin comVbf in vbfg.AllVirtualBlackfins)
                            {
                                if (fileVbf.FlashTable.ID == comVbf.FlashTable.ID)
                                {
                                    foreach (BlackfinFlashEntry fileEntry in fileVbf.FlashTable.FlashEntries)
                                    {
                                        Boolean entryMatch = false;

                                        // Entries are paired by KeyID, and only the first live
                                        // entry with that KeyID is used. AreEntriesTheSame then
                                        // decides the match from the live entry's ID, size and
                                        // data.
                                        foreach (BlackfinFlashEntry comEntry in comVbf.FlashTable.FlashEntries)
                                        {
                                            if (fileEntry.KeyID == comEntry.KeyID)
                                            {
                                                entryMatch = true;

                                                FileCompareResultEntry entry = new FileCompareResultEntry();
                                                entry.DisplayString = this.FlashSettingToDisplayName(fileEntry);

                                                if (fileEntry.AreEntriesTheSame(comEntry.KeyID, comEntry.KeySize, comEntry.Data))
                                                {
                                                    entry.EntriesMatchStatus = FileCompareResultEntry.MatchStatus.MATCH;
                                                }
                                                else
                                                {
                                                    entry.EntriesMatchStatus = FileCompareResultEntry.MatchStatus.NO_MATCH;
                                                }

                                                fcu.IndividualResults.Add(entry);

                                                break;
                                            }
                                        }

                                        // No live entry had this KeyID, so the setting exists only
                                        // in the file.
                                        if (entryMatch == false)
                                        {
                                            FileCompareResultEntry entry = new FileCompareResultEntry();
                                            entry.DisplayString = this.FlashSettingToDisplayName(fileEntry);
                                            entry.EntriesMatchStatus = FileCompareResultEntry.MatchStatus.FILE_ONLY;
                                            fcu.IndividualResults.Add(entry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (ri.Result == RestoreResult.FAIL)
            {
                result.Result = FileCompareCountingGroupWideResult.GeneralResult.FAIL_FILE_LOAD;
            }
            else if (ri.Result == RestoreResult.USER_CANCEL)
            {
                result.Result = FileCompareCountingGroupWideResult.GeneralResult.USER_CANCEL;
            }

            return result;
        }

        /// <summary>
        /// True only when the file build is above the CANIO minimum and the live build is not. An
        /// older file on newer firmware is not a mismatch, because FilterAndConvertFlashSettings
        /// converts that case.
        /// </summary>
        internal Boolean FirmwareMisMatch(String fileBuild, String ceilingBuild)
        {
            if (BuildVersionValidator.BuildRevisionGreaterThan(fileBuild, BuildVersionValidator.CANIOSupportMinBuildVersion))
            {
                if (!BuildVersionValidator.BuildRevisionGreaterThan(ceilingBuild, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same rule to every unit, pairing file units by FlashTable ID with live units
        /// by CanID. It returns true at the first mismatch.
        /// </summary>
        internal Boolean FirmwareMisMatchWithNodes(List<VirtualBlackfin> fileVBFS, List<VirtualBlackfin> ceilingVBFS)
        {
            foreach (VirtualBlackfin fileVbf in fileVBFS)
            {
                foreach (VirtualBlackfin vbf in ceilingVBFS)
                {
                    if ((fileVbf.FlashTable.ID == vbf.CanID) && BuildVersionValidator.BuildRevisionGreaterThan(fileVbf, BuildVersionValidator.CANIOSupportMinBuildVersion))
                    {
                        if (!BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
                        { 
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Trims a unit's flash table to the keep list for its board. CAN Master, IP and relay
        /// masters pick the CANIO or older list from the flag; CAN Node and relay nodes use the
        /// node lists. ValCam loses every entry, and any other board string leaves the table
        /// untouched.
        /// </summary>
        internal void FilterCompareFileFlashSettings(VirtualBlackfin vbf, Boolean CANIO)
        {
            switch(vbf.Board)
            {
                case "CAN Master":
                {
                    if(CANIO)
                    {
                        FilterCompareFileFlashSettingsSpecific(vbf, this.m_canMasterFilterListCANIO);
                    }
                    else
                    {
                        FilterCompareFileFlashSettingsSpecific(vbf, this.m_canMasterFilterList);
                    }
                }
                break;

                case "CAN Node":
                {
                    FilterCompareFileFlashSettingsSpecific(vbf, this.m_canNodeFilterList);
                }
                break;

                case "ValCam":
                {
                    vbf.FlashTable.FlashEntries.Clear();
                    
                }
                break;

                case "IP":
                {
                    if (CANIO)
                    {
                        FilterCompareFileFlashSettingsSpecific(vbf, this.m_ipMasterFilterListCANIO);
                    }
                    else
                    {
                        FilterCompareFileFlashSettingsSpecific(vbf, this.m_ipMasterFilterList);
                    }
                }
                break;

                case "Relay":
                {
                    if (vbf.WorldPosition.Master == true)
                    {
                        if (CANIO)
                        {
                            FilterCompareFileFlashSettingsSpecific(vbf, this.m_relayMasterFilterListCANIO);
                        }
                        else
                        {
                            FilterCompareFileFlashSettingsSpecific(vbf, this.m_relayMasterFilterList);
                        }
                    }
                    else
                    {
                        FilterCompareFileFlashSettingsSpecific(vbf, this.m_relayNodeFilterList);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Removes every entry whose KeyID is not in specificIDs, despite the list being named a
        /// filter. Removals are collected first and applied after the loop, because changing
        /// FlashEntries while enumerating it would throw.
        /// </summary>
        internal void FilterCompareFileFlashSettingsSpecific(VirtualBlackfin vbf, List<UInt16> specificIDs)
        {
            List<BlackfinFlashEntry> entryToRemove = new List<BlackfinFlashEntry>();

            foreach (BlackfinFlashEntry entry in vbf.FlashTable.FlashEntries)
            {
                Boolean removeSetting = false;

                foreach (UInt16 keyID in specificIDs)
                {
                    if (keyID == entry.KeyID)
                    {
                        removeSetting = true;
                        break;
                    }
                }

                if (removeSetting == false)
                {
                    entryToRemove.Add(entry);
                }
            }

            foreach (BlackfinFlashEntry remove in entryToRemove)
            {
                vbf.FlashTable.FlashEntries.Remove(remove);
            }
        }

        /// <summary>
        /// Dictionary keys are unique, so the query yields exactly one name for a mapped KeyID and
        /// none otherwise, which returns an empty string.
        /// </summary>
        internal String FlashSettingToDisplayName(BlackfinFlashEntry entry)
        {
            var query = from FilterFlashEntry in this.m_flashCompareIDToStringMapping
                        where
                            FilterFlashEntry.Key == entry.KeyID
                        select
                            FilterFlashEntry.Value;

            if (query.Count() == 1)
            {
                return query.First();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses dashed hex as produced by BitConverter.ToString. Dashes are dropped and each pair
        /// of characters becomes one byte, so "0A-FF" gives 0x0A, 0xFF and an empty string gives an
        /// empty array. An odd trailing character is ignored because size rounds down, and a pair
        /// that is not hex makes byte.Parse throw.
        /// </summary>
        private Byte[] ExtractHexBytes(string data)
        {
            StringBuilder sb = new StringBuilder();
            string justHexBytesString = string.Empty;

            foreach (char character in data)
            {
                if (character != '-')
                {
                    sb.Append(character);
                }
            }

            justHexBytesString = sb.ToString();

            int size = (justHexBytesString.Length / 2);

            byte[] outputBytes = new byte[size];

            int position = 0;

            for (int i = 0; i < size; i++)
            {
                string temp = justHexBytesString.Substring(position, 2);
                outputBytes[i] = byte.Parse(temp, NumberStyles.HexNumber);
                position = position + 2;

            }

            return outputBytes;
        }

        /// <summary>
        /// Upgrades each master in the list from the old count line and relay layout to the CANIO
        /// layout and returns the list; nodes pass through unchanged. tempVBF refers to the same
        /// object as vbf, so the master's own entry list is rewritten rather than a copy.
        /// </summary>
        internal List<VirtualBlackfin> ConvertPreCANIOToCANIOCapableSettings(List<VirtualBlackfin> unitsInFile)
        {
            List<VirtualBlackfin> vbfs = new List<VirtualBlackfin>();
            ObservableCollection<BlackfinFlashEntry> vbfEntries;

            foreach (VirtualBlackfin vbf in unitsInFile)
            {
                vbfEntries = new ObservableCollection<BlackfinFlashEntry>();

                if(vbf.WorldPosition.Master == true)
                {
                    Boolean relayEnabled = false;
                    UInt16 i;
                    byte[] ByteCounters = new byte[32];

                    // In count mode 7177, the low nibble of the high byte is the mode and the low
                    // nibble of the low byte is the option, the same split CreateOPModeSummary
                    // uses. For 0x0201 the mode is 2 and the option is 1.
                    Int16 CounterOperationModes = FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(7177));
                    Int16 Mode = (Int16)((CounterOperationModes >> 8) & 0x0F);
                    Int16 AntiDitherMode = (Int16)(CounterOperationModes & 0x0F);

                    for (UInt16 x = 7168; x <= 7175; x++)
                    {
                        i = (UInt16)(x - 7168);
                        BlackfinFlashEntry entry = (vbf.FlashTable.FlashEntries.FindFlashEntry(x));
                        if ((entry != null)&&(entry.Data != null))
                        {
                            using (MemoryStream ms = new MemoryStream(entry.Data))
                            {
                                BinaryReader reader = new BinaryReader(ms);

                                // An old count line starts with a ushort whose high byte is the
                                // number of points and whose low byte is the rule index, followed
                                // by that many Int16 x, y pairs. For 0x0203 that means two points
                                // and rule 3, and rule 3 also marks the relays as in use.
                                UInt16 Status = reader.ReadUInt16();
                                byte enabled = (byte)((Status >> 8) & 0xFF);
                                byte ruleIndex = (byte)(Status & 0xFF);

                                if (ruleIndex > 0)
                                {
                                    if (ruleIndex == 3)
                                    {
                                        relayEnabled = true;
                                    }

                                    // ByteCounters becomes counter status 7680, and it also
                                    // decides which counters are attached to the relays below.
                                    ByteCounters[i] = ruleIndex;

                                    var temp = new BlackfinFlashEntry();
                                    temp.KeyID = (UInt16)(7184 + i);

                                    // The new entry's buffer holds a 2-byte status and up to 16
                                    // points (64 bytes). A MemoryStream over a fixed array cannot
                                    // grow, so more points would throw. KeySize records only the
                                    // bytes written, 2 plus 4 per point, so two points give 10.
                                    temp.Data = new byte[(2 + 64)];

                                    using (MemoryStream ms1 = new MemoryStream(temp.Data))
                                    {
                                        BinaryWriter writer = new BinaryWriter(ms1);

                                        // New status layout: bit 0 is enabled, bits 8–11 the
                                        // option, bits 12–15 the mode. Mode 2 with option 1 gives
                                        // 0x2101, which CreateCountlineSummaryCANIO reads back as
                                        // status byte 0x01 and count mode byte 0x21.
                                        ushort newStatus = (ushort)(0x1 | (AntiDitherMode << 8) | (Mode << 12));

                                        writer.Write(newStatus);

                                        // The point count from the old status decides how many
                                        // pairs are copied unchanged into the new entry.
                                        for (byte k = 0; k < enabled; k++)
                                        {
                                            short a = reader.ReadInt16();
                                            short c = reader.ReadInt16();
                                            writer.Write(a);
                                            writer.Write(c);
                                        }

                                        temp.KeySize = (ushort)ms1.Position;
                                    }

                                    vbfEntries.Add(temp);
                                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7424 + i), "Line " + (i + 1).ToString()));
                                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7696 +i), "Line " + (i + 1).ToString() + "|L" + i.ToString() + ";"));
                                }
                                else
                                {
                                    // Unused lines still get zeroed entries, so every ID in the
                                    // new ranges exists after conversion.
                                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((UInt16)(7184 + i), 0));
                                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7424 + i), string.Empty));
                                    ByteCounters[i] = 0;
                                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7696 + i), string.Empty));
                                }
                            }
                        }
                    }

                    //Set remaining counters to be empty
                    for (UInt16 j = 8; j <= 31; j++)
                    {
                        ByteCounters[j] = 0;
                    }

                    // The 32-byte counter status array. Entries 0–7 hold the converted rule
                    // indexes and the rest are zero.
                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry(7680, ByteCounters));

                    //Set remaining count lines to be empty
                    for (UInt16 j = 7192; j <= 7199; j++)
                    {
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(j,0));
                    }

                    //Set remaining count line strings to be empty
                    for (UInt16 j = 7432; j <= 7439; j++)
                    {
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(j, string.Empty));
                    }

                    //Set remaining counter strings to be empty
                    for (UInt16 j = 7704; j <= 7727; j++)
                    {
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(j, string.Empty));
                    }

                    //Set remaining relays to be empty
                    for (UInt16 j = 11282; j <= 11291; j++)
                    {
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(j, 0));
                    }

                    //Set empty canio entries to CANIO_ID(off), 10x CANIO_CONFIG (normally open, disabled, no inputs/outputs), CANIO pullup disabled
                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry(14336, 0));

                    // Ten zero bytes give ten channels with no flags, which
                    // CreateCANIOSummaryCANIO writes as no Channel elements.
                    byte[] newCounterArray = new byte[10];

                    vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry(14337, newCounterArray));

                    // Only a rule-3 count line turns the two old relays into full CANIO relay
                    // entries 11280 and 11281. Otherwise both get a zero mode.
                    if (relayEnabled)
                    {
                        Byte relayPolarity1 = FlashEntryHelpers.getByte(vbf.FlashTable.FlashEntries.FindFlashEntry(11264));
                        // Bit 15 of the old heartbeat pulse width, the heartbeat flag
                        // CreateRelaySummary shows, becomes bit 2 of the new mode. The low 15 bits
                        // become the new pulse width.
                        Byte relayNC1 = (Byte)((FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11267)) >> 15) & 0x1);
                        UInt16 relayPeriod1 = FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11266));
                        UInt16 heartbeat1 = (UInt16)(FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11267)) & 0x7FFF);
                        List<Int16> countLine1 = FlashEntryHelpers.getShortList(vbf.FlashTable.FlashEntries.FindFlashEntry(11265));

                        BlackfinFlashEntry entry = new BlackfinFlashEntry();
                        
                        entry.KeyID = 11280;
                        // Buffer size: mode, period and pulse width take 6 bytes, plus room for up
                        // to 32 four-byte (counter, width) pairs. KeySize keeps only the written
                        // length.
                        entry.Data = new byte[(6 + 2 * 64)];

                        using (MemoryStream ms = new MemoryStream(entry.Data))
                        {
                            BinaryWriter writer = new BinaryWriter(ms);

                            // 1 sets it to enabled, 2 sets it to polarity, 4 sets it to heartbeat mode, to get NC on you want 3 or polarity + enabled
                            // 1 + 2 = 3
                            ushort newMode = (ushort)(0x1 | (relayPolarity1 << 1) | (relayNC1 << 2));

                            // With polarity 1 and the heartbeat flag set, the mode is 1 | 2 | 4 =
                            // 7, which CreateRelaySummaryHelper decodes as normally closed with
                            // heartbeat. With polarity 0 and no flag it is 1.
                            writer.Write(newMode);
                            writer.Write(relayPeriod1);
                            writer.Write(heartbeat1);

                            // The counter index is written 0-based, and CreateRelaySummaryHelper
                            // shows it 1-based. Only rule indexes above 1 with a nonzero old pulse
                            // width are attached.
                            for (UInt16 counterIndex = 0; counterIndex < countLine1.Count; counterIndex++)
                            {
                                // Add the counter to the relay if it has a rule
                                if ((ByteCounters[counterIndex] > 1) && (countLine1[counterIndex] != 0))
                                {
                                    writer.Write(counterIndex);
                                    writer.Write((UInt16)countLine1[counterIndex]);
                                }
                            }

                            entry.KeySize = (ushort)ms.Position;
                        }

                        vbfEntries.Add(entry);

                        // Relay 2 is built the same way from the old IDs 11268–11271 and placed in
                        // 11281.
                        relayPolarity1 = FlashEntryHelpers.getByte(vbf.FlashTable.FlashEntries.FindFlashEntry(11268));
                        relayNC1 = (Byte)((FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11271)) >> 15) & 0x1);
                        relayPeriod1 = FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11270));
                        heartbeat1 = (UInt16)(FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11271)) & 0x7FFF);
                        countLine1 = FlashEntryHelpers.getShortList(vbf.FlashTable.FlashEntries.FindFlashEntry(11269));

                        entry = new BlackfinFlashEntry();
                        
                        entry.KeyID = 11281;

                        entry.Data = new byte[(6 + 2 * 64)];

                        using (MemoryStream ms = new MemoryStream(entry.Data))
                        {
                            BinaryWriter writer = new BinaryWriter(ms);

                            // 1 sets it to enabled, 2 sets it to polarity, 4 sets it to heartbeat mode, to get NC on you want 3 or polarity + enabled
                            // 1 + 2 = 3
                            ushort newMode = (ushort)(0x1 | (relayPolarity1 << 1) | (relayNC1 << 2));

                            writer.Write(newMode);
                            writer.Write(relayPeriod1);
                            writer.Write(heartbeat1);

                            for (UInt16 counterIndex = 0; counterIndex < countLine1.Count; counterIndex++)
                            {
                                // Add the counter to the relay if it has a rule
                                if ((ByteCounters[counterIndex] > 1) && (countLine1[counterIndex] != 0))
                                {
                                    writer.Write(counterIndex);
                                    writer.Write((UInt16)countLine1[counterIndex]);
                                }
                            }

                            entry.KeySize = (ushort)ms.Position;
                        }

                        vbfEntries.Add(entry);
                    }
                    else
                    {
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(11280,0));
                        vbfEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(11281, 0));
                    }

                    VirtualBlackfin tempVBF = new VirtualBlackfin();
                    tempVBF = vbf;

                    // Entries with IDs in m_oldFlashSettings are dropped, and every other entry is
                    // kept alongside the new ones.
                    var query = tempVBF.FlashTable.FlashEntries.Where(x => !m_oldFlashSettings.Contains(x.KeyID)).ToList();

                    tempVBF.FlashTable.FlashEntries.Clear();

                    foreach (var flashEntry in query)
                    {
                        tempVBF.FlashTable.FlashEntries.Add(flashEntry);
                    }

                    foreach (BlackfinFlashEntry entry in vbfEntries)
                    {
                        tempVBF.FlashTable.FlashEntries.Add(entry);
                    }

                    List<BlackfinFlashEntry> tempEntrys = new List<BlackfinFlashEntry>();
                    // Entries are added back sorted by KeyID, so the table ends up in ascending ID
                    // order.
                    tempEntrys = tempVBF.FlashTable.FlashEntries.OrderBy(e => e.KeyID).ToList();
                    tempVBF.FlashTable.FlashEntries.Clear();

                    foreach (var flashEntry in tempEntrys)
                    {
                        tempVBF.FlashTable.FlashEntries.Add(flashEntry);
                    }

                    vbfs.Add(tempVBF);
                }
                else
                {
                    vbfs.Add(vbf);
                }
            }

            return vbfs;
        }

        /// <summary>
        /// For each live unit, finds the file unit with the same ID. When the live build is
        /// CANIO-capable, the file unit is converted first and then trimmed with the matching keep
        /// list. The order matters: the CANIO keep lists hold the new count line IDs, which only
        /// exist after conversion, so trimming first would discard the lines about to be converted.
        /// </summary>
        internal void FilterAndConvertFlashSettings(List<VirtualBlackfin> fileUnits,List<VirtualBlackfin> ceilingUnits)
        {
            foreach (VirtualBlackfin vbf in ceilingUnits)
            {
                Boolean CANIO = BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion);
                
                foreach (VirtualBlackfin fileVbf in fileUnits)
                {
                    if (fileVbf.FlashTable.ID == vbf.CanID)
                    {
                        if (CANIO)
                        {
                            this.ConvertPreCANIOVirtualBlackfin(fileVbf);
                        }
                        this.FilterCompareFileFlashSettings(fileVbf, CANIO);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites one unit's table in place from the old count line and relay layout to the CANIO
        /// layout, in the same way as ConvertPreCANIOToCANIOCapableSettings but for any board. Only
        /// Relay boards keep their rule index; every other board turns each used line into rule 1.
        /// </summary>
        internal void ConvertPreCANIOVirtualBlackfin(VirtualBlackfin vbf)
        {
            var modeentry = vbf.FlashTable.FlashEntries.FindFlashEntry(7177);

            // Without a count mode entry there is nothing to convert, and the table is left as it
            // is.
            if (modeentry == null)
            {
                return;
            }

            ObservableCollection<BlackfinFlashEntry> tempEntries = new ObservableCollection<BlackfinFlashEntry>();

            UInt16 i;
            Boolean relayEnabled = false;
            byte[] newByteCounterArray = new byte[32];

            Int16 CounterOperationModes = FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(7177));
            Int16 Mode = (Int16)((CounterOperationModes >> 8) & 0x0F);
            Int16 AntiDitherMode = (Int16)(CounterOperationModes & 0x0F);

            for (UInt16 x = 7168; x <= 7175; x++)
            {
                i = (UInt16)(x - 7168);
                BlackfinFlashEntry entry = (vbf.FlashTable.FlashEntries.FindFlashEntry(x));
                if ((entry != null) && (entry.Data != null))
                {
                    using (MemoryStream ms = new MemoryStream(entry.Data))
                    {
                        BinaryReader reader = new BinaryReader(ms);

                        UInt16 Status = reader.ReadUInt16();
                        byte enabled = (byte)((Status >> 8) & 0xFF);
                        byte ruleIndex = (byte)(Status & 0xFF);

                        if (ruleIndex > 0)
                        {
                            // This will convert Single Tripwires (1) and U-Turns (2) to counting rules
                            if (vbf.Board == "Relay")
                            {
                                if (ruleIndex == 3)
                                {
                                    relayEnabled = true;
                                }

                                newByteCounterArray[i] = ruleIndex;
                            }
                            else //Any other unit type eg: IP or CAN node gets a convert single tripwires (1) to counting rule 1 (in)
                            {
                                // Non-Relay boards never set relayEnabled, so they always get the
                                // zeroed relay entries 11280 and 11281.
                                newByteCounterArray[i] = 1;
                            }

                            var temp = new BlackfinFlashEntry();
                            temp.KeyID = (UInt16)(7184 + i);

                            // Same 66-byte buffer as in the master conversion: a 2-byte status and
                            // up to 16 points, with KeySize set to the bytes actually written.
                            temp.Data = new byte[(2 + 64)];

                            using (MemoryStream ms1 = new MemoryStream(temp.Data))
                            {
                                BinaryWriter writer = new BinaryWriter(ms1);

                                // Same status layout: mode 1 with option 0 gives 0x1001.
                                ushort newStatus = (ushort)(0x1 | (AntiDitherMode << 8) | (Mode << 12));

                                writer.Write(newStatus);

                                for (byte k = 0; k < enabled; k++)
                                {
                                    short a = reader.ReadInt16();
                                    short c = reader.ReadInt16();
                                    writer.Write(a);
                                    writer.Write(c);
                                }

                                temp.KeySize = (ushort)ms1.Position;
                            }

                            tempEntries.Add(temp);
                            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7424 + i), "Line " + (i + 1).ToString()));
                            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7696 + i), "Line " + (i + 1).ToString() + "|L" + i.ToString() + ";"));
                        }
                        else
                        {
                            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((UInt16)(7184 + i), 0));
                            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7424 + i), string.Empty));
                            newByteCounterArray[i] = 0;
                            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry((UInt16)(7696 + i), string.Empty));
                        }
                    }
                }
            }

            //Set remaining counters to be empty
            for (UInt16 j = 8; j <= 31; j++)
            {
                newByteCounterArray[j] = 0;
            }

            // The counter status array. Relay boards keep the old rule index, and other boards get
            // 1 for every used line.
            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry(7680, newByteCounterArray));

            //Set remaining count lines to be empty
            for (UInt16 j = 7192; j <= 7199; j++)
            {
                tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(j, 0));
            }

            //Set remaining count line strings to be empty
            for (UInt16 j = 7432; j <= 7439; j++)
            {
                tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(j, string.Empty));
            }

            //Set remaining counter strings to be empty
            for (UInt16 j = 7704; j <= 7727; j++)
            {
                tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateStringFlashEntry(j, string.Empty));
            }

            //Set remaining relays to be empty
            for (UInt16 j = 11282; j <= 11291; j++)
            {
                tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(j, 0));
            }

            //Set empty canio entries to CANIO_ID(off), 10x CANIO_CONFIG (normally open, disabled, no inputs/outputs), CANIO pullup disabled
            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteFlashEntry(14336, 0));

            byte[] newCounterArray = new byte[10];

            tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateByteArrayFlashEntry(14337, newCounterArray));

            
                    // Reached only for Relay boards with a rule-3 line. It builds relays 11280 and
                    // 11281 from the old relay IDs exactly as the master conversion does.
                    if (relayEnabled)
                    {
                        Byte relayPolarity1 = FlashEntryHelpers.getByte(vbf.FlashTable.FlashEntries.FindFlashEntry(11264));
                        Byte relayNC1 = (Byte)((FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11267)) >> 15) & 0x1);
                        UInt16 relayPeriod1 = FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11266));
                        UInt16 heartbeat1 = (UInt16)(FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11267)) & 0x7FFF);
                        List<Int16> countLine1 = FlashEntryHelpers.getShortList(vbf.FlashTable.FlashEntries.FindFlashEntry(11265));

                        BlackfinFlashEntry entry = new BlackfinFlashEntry();

                        entry.KeyID = 11280;
                        entry.Data = new byte[(6 + 2 * 64)];

                        using (MemoryStream ms = new MemoryStream(entry.Data))
                        {
                            BinaryWriter writer = new BinaryWriter(ms);

                            // 1 sets it to enabled, 2 sets it to polarity, 4 sets it to heartbeat mode, to get NC on you want 3 or polarity + enabled
                            // 1 + 2 = 3
                            ushort newMode = (ushort)(0x1 | (relayPolarity1 << 1) | (relayNC1 << 2));

                            writer.Write(newMode);
                            writer.Write(relayPeriod1);
                            writer.Write(heartbeat1);

                            for (UInt16 counterIndex = 0; counterIndex < countLine1.Count; counterIndex++)
                            {
                                // Add the counter to the relay if it has a rule
                                if ((newByteCounterArray[counterIndex] > 1) && (countLine1[counterIndex] != 0))
                                {
                                    writer.Write(counterIndex);
                                    writer.Write((UInt16)countLine1[counterIndex]);
                                }
                            }

                            entry.KeySize = (ushort)ms.Position;
                        }

                        tempEntries.Add(entry);

                        relayPolarity1 = FlashEntryHelpers.getByte(vbf.FlashTable.FlashEntries.FindFlashEntry(11268));
                        relayNC1 = (Byte)((FlashEntryHelpers.getShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11271)) >> 15) & 0x1);
                        relayPeriod1 = FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11270));
                        heartbeat1 = (UInt16)(FlashEntryHelpers.getUShort(vbf.FlashTable.FlashEntries.FindFlashEntry(11271)) & 0x7FFF);
                        countLine1 = FlashEntryHelpers.getShortList(vbf.FlashTable.FlashEntries.FindFlashEntry(11269));

                        entry = new BlackfinFlashEntry();

                        entry.KeyID = 11281;

                        entry.Data = new byte[(6 + 2 * 64)];

                        using (MemoryStream ms = new MemoryStream(entry.Data))
                        {
                            BinaryWriter writer = new BinaryWriter(ms);

                            // 1 sets it to enabled, 2 sets it to polarity, 4 sets it to heartbeat mode, to get NC on you want 3 or polarity + enabled
                            // 1 + 2 = 3
                            ushort newMode = (ushort)(0x1 | (relayPolarity1 << 1) | (relayNC1 << 2));

                            writer.Write(newMode);
                            writer.Write(relayPeriod1);
                            writer.Write(heartbeat1);

                            for (UInt16 counterIndex = 0; counterIndex < countLine1.Count; counterIndex++)
                            {
                                // Add the counter to the relay if it has a rule
                                if ((newByteCounterArray[counterIndex] > 1) && (countLine1[counterIndex] != 0))
                                {
                                    writer.Write(counterIndex);
                                    writer.Write((UInt16)countLine1[counterIndex]);
                                }
                            }

                            entry.KeySize = (ushort)ms.Position;
                        }

                        tempEntries.Add(entry);
                    }
                    else
                    {
                        tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(11280, 0));
                        tempEntries.Add(PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry(11281, 0));
                    }

                    // Old-format entries are dropped, and the rest are merged into tempEntries
                    // before sorting, so the rewritten table holds the kept old entries and the
                    // new ones in ascending KeyID order.
                    var query = vbf.FlashTable.FlashEntries.Where(x => !m_oldFlashSettings.Contains(x.KeyID)).ToList();

                    foreach (var entry in query)
                    {
                        tempEntries.Add(entry);
                    }

                    List<BlackfinFlashEntry> tempEntries2 = tempEntries.OrderBy(e => e.KeyID).ToList();

                    // The unit's table is cleared only after every value has been read from it,
                    // because the relay conversion above still reads the old IDs.
                    vbf.FlashTable.FlashEntries.Clear();

                    foreach (var entry1 in tempEntries2)
                    {
                        vbf.FlashTable.FlashEntries.Add(entry1);
                    }
        }

        /// <summary>
        /// For every non-master unit, cuts the table down to the CAN node keep list plus the 6147
        /// entry; masters pass through. tempVBF is the same object as vbf, so the units passed in
        /// are changed in place.
        /// </summary>
        internal List<VirtualBlackfin> RemoveFirmwareSpecificNodeValues(List<VirtualBlackfin> nodes)
        {
            List<VirtualBlackfin> vbfs = new List<VirtualBlackfin>();

            foreach (VirtualBlackfin vbf in nodes)
            {
                VirtualBlackfin tempVBF = new VirtualBlackfin();

                tempVBF = vbf;

                if (!vbf.WorldPosition.Master)
                {
                    var filteredFlashEntries = vbf.FlashTable.FlashEntries.Where(x => m_canNodeFilterList.Contains(x.KeyID)).ToList();
                    // 6147 is not in m_canNodeFilterList, so it is added to the kept entries
                    // separately.
                    filteredFlashEntries.Add(vbf.FlashTable.FlashEntries.FindFlashEntry(6147));
                    tempVBF.FlashTable.FlashEntries.Clear();

                    foreach (var entry in filteredFlashEntries)
                    {
                        tempVBF.FlashTable.FlashEntries.Add(entry);
                    }
                }

                vbfs.Add(tempVBF);
            }

            return vbfs;
        }
        #endregion Compare Models
    }
}
