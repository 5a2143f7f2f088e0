/*
 * Builds, once per type load, the static table that maps each flash identifier number to a data
 * type and a name. The static constructor fills a local list with 216 BlackfinIds records and then
 * publishes it through the static field blackfinIds. Each record pairs an integer identify value
 * with one Flash_Data_Types member (STRING, SHORT, LONG, FLOAT or BYTE) and a name obtained from a
 * call on BlackfinEngine with an integer argument. The identify values cluster in runs that start
 * at multiples of 1024, range from 0 to 14339, and none appears twice. The runtime runs this
 * constructor before any static member or instance of BlackfinFlashTable is first used, so other
 * parts of the partial class can read blackfinIds without calling anything here first.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
namespace DorlaTia.BlackfinCore
{
    internal partial class BlackfinFlashTable : INotifyPropertyChanged
    {
        /// <summary>
        /// The runtime runs this static constructor at most once, before the first access to a
        /// static member or the creation of the first instance. If any statement here throws, the
        /// type fails to initialize, and every later use of BlackfinFlashTable raises
        /// TypeInitializationException instead of seeing a partial table.
        /// </summary>
        static BlackfinFlashTable()
        {
            // The list is built in a local so that blackfinIds is assigned only once, after every
            // entry is added. List order is exactly the order of the Add calls below, which is not
            // always numeric order of identify. No identify repeats in this list, so a lookup by
            // identify finds at most one record; a duplicate added here would break that.
            List<BlackfinIds> config = new List<BlackfinIds>();
            // The identifiers fall into runs whose start is a multiple of 1024: identify / 1024
            // gives the run and identify % 1024 the position in it. This first run covers 0
            // through 17, positions 0–17 of run 0.
            config.Add(new BlackfinIds { identify = 0, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592323) });
            // Each name is set from a call on BlackfinEngine with an integer argument. These calls
            // all happen now, during type initialization, so their cost and any exception they
            // raise fall on the first use of BlackfinFlashTable.
            config.Add(new BlackfinIds { identify = 1, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549267) });
            config.Add(new BlackfinIds { identify = 2, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055971) });
            config.Add(new BlackfinIds { identify = 3, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647783) });
            config.Add(new BlackfinIds { identify = 4, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055970) });
            config.Add(new BlackfinIds { identify = 5, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549266) });
            // Identify 6 is the only LONG in run 0. LONG appears elsewhere only at 7176, 10258 and
            // 10265–10267.
            config.Add(new BlackfinIds { identify = 6, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.Ⴍ(272501189) });
            config.Add(new BlackfinIds { identify = 7, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647777) });
            config.Add(new BlackfinIds { identify = 8, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055969) });
            // Identify 9 is the first FLOAT entry. The other FLOAT entries are 6148, 6152,
            // 9218–9223, 10249, 10255, 10259, 10260 and 10278–10280.
            config.Add(new BlackfinIds { identify = 9, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501210) });
            config.Add(new BlackfinIds { identify = 10, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549269) });
            config.Add(new BlackfinIds { identify = 11, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647778) });
            config.Add(new BlackfinIds { identify = 12, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592321) });
            config.Add(new BlackfinIds { identify = 13, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055968) });
            config.Add(new BlackfinIds { identify = 14, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501211) });
            config.Add(new BlackfinIds { identify = 15, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549268) });
            config.Add(new BlackfinIds { identify = 16, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴄ(325647779) });
            config.Add(new BlackfinIds { identify = 17, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592320) });
            // Run 1 starts here: 1024 = 1 × 1024 = 0x400, and 1024 through 1029 are positions 0–5,
            // all BYTE. Identifiers 18–1023 are not listed, so a lookup by any of them finds no
            // record in this table.
            config.Add(new BlackfinIds { identify = 1024, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549271) });
            config.Add(new BlackfinIds { identify = 1025, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055983) });
            config.Add(new BlackfinIds { identify = 1026, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴄ(325647788) });
            config.Add(new BlackfinIds { identify = 1027, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501208) });
            config.Add(new BlackfinIds { identify = 1028, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592335) });
            config.Add(new BlackfinIds { identify = 1029, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549270) });
            // Run 2: 2048 = 2 × 1024 = 0x800, positions 0–2, all BYTE.
            config.Add(new BlackfinIds { identify = 2048, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055982) });
            config.Add(new BlackfinIds { identify = 2049, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴄ(325647789) });
            config.Add(new BlackfinIds { identify = 2050, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501209) });
            // Run 3 starts at 3072 = 3 × 1024 = 0xC00 and holds four SHORT entries at positions
            // 0–3.
            config.Add(new BlackfinIds { identify = 3072, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592334) });
            config.Add(new BlackfinIds { identify = 3073, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549273) });
            config.Add(new BlackfinIds { identify = 3074, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055981) });
            config.Add(new BlackfinIds { identify = 3075, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647790) });
            // Run 4 starts at 4096 = 0x1000 and holds three SHORT entries, 4096–4098.
            config.Add(new BlackfinIds { identify = 4096, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501214) });
            config.Add(new BlackfinIds { identify = 4097, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592333) });
            config.Add(new BlackfinIds { identify = 4098, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549272) });
            // Run 5 starts at 5120 = 0x1400 and holds three BYTE entries, 5120–5122.
            config.Add(new BlackfinIds { identify = 5120, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055980) });
            config.Add(new BlackfinIds { identify = 5121, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴄ(325647791) });
            config.Add(new BlackfinIds { identify = 5122, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501215) });
            // Run 6 starts at 6144 = 0x1800 and is the first to mix types inside a run. Positions
            // 0–2 are SHORT, 3 BYTE, 4 FLOAT, 5–7 BYTE, 8 FLOAT and 9 SHORT, ending at 6153 = 6144
            // + 9.
            config.Add(new BlackfinIds { identify = 6144, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592332) });
            config.Add(new BlackfinIds { identify = 6145, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549275) });
            config.Add(new BlackfinIds { identify = 6146, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055979) });
            config.Add(new BlackfinIds { identify = 6147, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴄ(325647784) });
            config.Add(new BlackfinIds { identify = 6148, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501212) });
            config.Add(new BlackfinIds { identify = 6149, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592331) });
            config.Add(new BlackfinIds { identify = 6150, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549274) });
            config.Add(new BlackfinIds { identify = 6151, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055978) });
            config.Add(new BlackfinIds { identify = 6152, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴄ(325647785) });
            config.Add(new BlackfinIds { identify = 6153, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501213) });
            // Run 7 starts at 7168 = 7 × 1024 = 0x1C00 and is split into sub-runs at positions
            // 0–9, 16–31, 256–271, 512 and 528–559. The positions between those sub-runs have no
            // records.
            config.Add(new BlackfinIds { identify = 7168, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592330) });
            config.Add(new BlackfinIds { identify = 7169, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549277) });
            config.Add(new BlackfinIds { identify = 7170, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055977) });
            config.Add(new BlackfinIds { identify = 7171, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647786) });
            config.Add(new BlackfinIds { identify = 7172, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501202) });
            config.Add(new BlackfinIds { identify = 7173, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592329) });
            config.Add(new BlackfinIds { identify = 7174, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549276) });
            config.Add(new BlackfinIds { identify = 7175, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055976) });
            // 7176, at position 8, is LONG, while every other entry from 7168 to 7177 is SHORT.
            config.Add(new BlackfinIds { identify = 7176, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.Ⴄ(325647787) });
            config.Add(new BlackfinIds { identify = 7177, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501203) });
            // The second sub-run of run 7 begins at 7184 = 7168 + 16 = 0x1C10, skipping 7178–7183.
            // It holds sixteen SHORT entries, 7184 through 7199.
            config.Add(new BlackfinIds { identify = 7184, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592328) });
            config.Add(new BlackfinIds { identify = 7185, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549279) });
            config.Add(new BlackfinIds { identify = 7186, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055991) });
            config.Add(new BlackfinIds { identify = 7187, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647796) });
            config.Add(new BlackfinIds { identify = 7188, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501200) });
            config.Add(new BlackfinIds { identify = 7189, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592343) });
            config.Add(new BlackfinIds { identify = 7190, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549278) });
            config.Add(new BlackfinIds { identify = 7191, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055990) });
            config.Add(new BlackfinIds { identify = 7192, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647797) });
            config.Add(new BlackfinIds { identify = 7193, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501201) });
            config.Add(new BlackfinIds { identify = 7194, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592342) });
            config.Add(new BlackfinIds { identify = 7195, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549249) });
            config.Add(new BlackfinIds { identify = 7196, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055989) });
            config.Add(new BlackfinIds { identify = 7197, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647798) });
            config.Add(new BlackfinIds { identify = 7198, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501206) });
            config.Add(new BlackfinIds { identify = 7199, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592341) });
            // The third sub-run begins at 7424 = 7168 + 256 = 0x1D00. It holds sixteen STRING
            // entries through 7439 = 0x1D0F.
            config.Add(new BlackfinIds { identify = 7424, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549248) });
            config.Add(new BlackfinIds { identify = 7425, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055988) });
            config.Add(new BlackfinIds { identify = 7426, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647799) });
            config.Add(new BlackfinIds { identify = 7427, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501207) });
            config.Add(new BlackfinIds { identify = 7428, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592340) });
            config.Add(new BlackfinIds { identify = 7429, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549251) });
            config.Add(new BlackfinIds { identify = 7430, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055987) });
            config.Add(new BlackfinIds { identify = 7431, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647792) });
            config.Add(new BlackfinIds { identify = 7432, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501204) });
            config.Add(new BlackfinIds { identify = 7433, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592339) });
            config.Add(new BlackfinIds { identify = 7434, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549250) });
            config.Add(new BlackfinIds { identify = 7435, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055986) });
            config.Add(new BlackfinIds { identify = 7436, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647793) });
            config.Add(new BlackfinIds { identify = 7437, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501205) });
            config.Add(new BlackfinIds { identify = 7438, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592338) });
            config.Add(new BlackfinIds { identify = 7439, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549253) });
            // 7680 = 7168 + 512 = 0x1E00 stands alone as a single BYTE entry.
            config.Add(new BlackfinIds { identify = 7680, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055985) });
            // 7696 = 7680 + 16 = 0x1E10 opens the longest stretch of one type: 32 STRING entries
            // up to 7727 = 0x1E2F (7727 − 7696 + 1 = 32).
            config.Add(new BlackfinIds { identify = 7696, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647794) });
            config.Add(new BlackfinIds { identify = 7697, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501226) });
            config.Add(new BlackfinIds { identify = 7698, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592337) });
            config.Add(new BlackfinIds { identify = 7699, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549252) });
            config.Add(new BlackfinIds { identify = 7700, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055984) });
            config.Add(new BlackfinIds { identify = 7701, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647795) });
            config.Add(new BlackfinIds { identify = 7702, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501227) });
            config.Add(new BlackfinIds { identify = 7703, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592336) });
            config.Add(new BlackfinIds { identify = 7704, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549255) });
            config.Add(new BlackfinIds { identify = 7705, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055999) });
            config.Add(new BlackfinIds { identify = 7706, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647804) });
            config.Add(new BlackfinIds { identify = 7707, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501224) });
            config.Add(new BlackfinIds { identify = 7708, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592351) });
            config.Add(new BlackfinIds { identify = 7709, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549254) });
            config.Add(new BlackfinIds { identify = 7710, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055998) });
            config.Add(new BlackfinIds { identify = 7711, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647805) });
            config.Add(new BlackfinIds { identify = 7712, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501225) });
            config.Add(new BlackfinIds { identify = 7713, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592350) });
            config.Add(new BlackfinIds { identify = 7714, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549257) });
            config.Add(new BlackfinIds { identify = 7715, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055997) });
            config.Add(new BlackfinIds { identify = 7716, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647806) });
            config.Add(new BlackfinIds { identify = 7717, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501230) });
            config.Add(new BlackfinIds { identify = 7718, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592349) });
            config.Add(new BlackfinIds { identify = 7719, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549256) });
            config.Add(new BlackfinIds { identify = 7720, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055996) });
            config.Add(new BlackfinIds { identify = 7721, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647807) });
            config.Add(new BlackfinIds { identify = 7722, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501231) });
            config.Add(new BlackfinIds { identify = 7723, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴐ(1203592348) });
            config.Add(new BlackfinIds { identify = 7724, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.ႷႠ(223549259) });
            config.Add(new BlackfinIds { identify = 7725, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴜ(1729055995) });
            config.Add(new BlackfinIds { identify = 7726, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴄ(325647800) });
            config.Add(new BlackfinIds { identify = 7727, dataType = Flash_Data_Types.STRING, name = BlackfinEngine.Ⴍ(272501228) });
            // Run 8 starts at 8192 = 8 × 1024 = 0x2000 and holds four SHORT entries.
            config.Add(new BlackfinIds { identify = 8192, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592347) });
            config.Add(new BlackfinIds { identify = 8193, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549258) });
            config.Add(new BlackfinIds { identify = 8194, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055994) });
            config.Add(new BlackfinIds { identify = 8195, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647801) });
            // Run 9 starts at 9216 = 0x2400 and has ten entries ending at 9225. Position 0 is
            // BYTE, 1 is SHORT, 2–7 are FLOAT and 8–9 are SHORT.
            config.Add(new BlackfinIds { identify = 9216, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501229) });
            config.Add(new BlackfinIds { identify = 9217, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592346) });
            // 9218–9223 is the longest run of FLOAT entries, six in a row (9223 − 9218 + 1 = 6).
            config.Add(new BlackfinIds { identify = 9218, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.ႷႠ(223549261) });
            config.Add(new BlackfinIds { identify = 9219, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴜ(1729055993) });
            config.Add(new BlackfinIds { identify = 9220, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴄ(325647802) });
            config.Add(new BlackfinIds { identify = 9221, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501218) });
            config.Add(new BlackfinIds { identify = 9222, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴐ(1203592345) });
            config.Add(new BlackfinIds { identify = 9223, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.ႷႠ(223549260) });
            config.Add(new BlackfinIds { identify = 9224, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055992) });
            config.Add(new BlackfinIds { identify = 9225, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647803) });
            // Run 10 starts at 10240 = 0x2800 and is the largest run. It covers positions 0–45
            // (10285 = 10240 + 45) with no gaps and mixes SHORT, BYTE, FLOAT and LONG.
            config.Add(new BlackfinIds { identify = 10240, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501219) });
            config.Add(new BlackfinIds { identify = 10241, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592344) });
            config.Add(new BlackfinIds { identify = 10242, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549263) });
            config.Add(new BlackfinIds { identify = 10243, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055943) });
            config.Add(new BlackfinIds { identify = 10244, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647748) });
            config.Add(new BlackfinIds { identify = 10245, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501216) });
            config.Add(new BlackfinIds { identify = 10246, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592359) });
            // 10247 and 10248, positions 7 and 8, are BYTE inside a mostly SHORT run. The other
            // BYTE positions in run 10 are 12, 16, 21, 30, 36, 37 and 41.
            config.Add(new BlackfinIds { identify = 10247, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549262) });
            config.Add(new BlackfinIds { identify = 10248, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴜ(1729055942) });
            config.Add(new BlackfinIds { identify = 10249, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴄ(325647749) });
            config.Add(new BlackfinIds { identify = 10250, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501217) });
            config.Add(new BlackfinIds { identify = 10251, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592358) });
            config.Add(new BlackfinIds { identify = 10252, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549297) });
            config.Add(new BlackfinIds { identify = 10253, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055941) });
            config.Add(new BlackfinIds { identify = 10254, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647750) });
            config.Add(new BlackfinIds { identify = 10255, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501222) });
            config.Add(new BlackfinIds { identify = 10256, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592357) });
            config.Add(new BlackfinIds { identify = 10257, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549296) });
            // 10258, position 18, is LONG. The next two lines add 10260 before 10259, one of the
            // places where list order is not ascending; a scan for either value still finds
            // exactly one record.
            config.Add(new BlackfinIds { identify = 10258, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.Ⴜ(1729055940) });
            // Both 10260 and 10259 are FLOAT, so swapping these two lines would change only their
            // positions in the list, not any record's contents.
            config.Add(new BlackfinIds { identify = 10260, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴄ(325647751) });
            config.Add(new BlackfinIds { identify = 10259, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501223) });
            config.Add(new BlackfinIds { identify = 10261, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592356) });
            config.Add(new BlackfinIds { identify = 10262, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549299) });
            config.Add(new BlackfinIds { identify = 10263, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055939) });
            config.Add(new BlackfinIds { identify = 10264, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647744) });
            // 10265, 10266 and 10267 are the only consecutive LONG entries in the table.
            config.Add(new BlackfinIds { identify = 10265, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.Ⴍ(272501220) });
            config.Add(new BlackfinIds { identify = 10266, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.Ⴐ(1203592355) });
            config.Add(new BlackfinIds { identify = 10267, dataType = Flash_Data_Types.LONG, name = BlackfinEngine.ႷႠ(223549298) });
            config.Add(new BlackfinIds { identify = 10268, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055938) });
            config.Add(new BlackfinIds { identify = 10269, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647745) });
            config.Add(new BlackfinIds { identify = 10270, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501221) });
            config.Add(new BlackfinIds { identify = 10271, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592354) });
            config.Add(new BlackfinIds { identify = 10272, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549301) });
            config.Add(new BlackfinIds { identify = 10273, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055937) });
            config.Add(new BlackfinIds { identify = 10274, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647746) });
            config.Add(new BlackfinIds { identify = 10275, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501242) });
            config.Add(new BlackfinIds { identify = 10276, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592353) });
            config.Add(new BlackfinIds { identify = 10277, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549300) });
            // Positions 38–40 of run 10 (10278–10280) are FLOAT. They are the last FLOAT entries
            // added.
            config.Add(new BlackfinIds { identify = 10278, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴜ(1729055936) });
            config.Add(new BlackfinIds { identify = 10279, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴄ(325647747) });
            config.Add(new BlackfinIds { identify = 10280, dataType = Flash_Data_Types.FLOAT, name = BlackfinEngine.Ⴍ(272501243) });
            config.Add(new BlackfinIds { identify = 10281, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592352) });
            // 10282–10285 are SHORT and close run 10. The next identifier, 11264, skips
            // 10286–11263 entirely.
            config.Add(new BlackfinIds { identify = 10282, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549303) });
            config.Add(new BlackfinIds { identify = 10283, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055951) });
            config.Add(new BlackfinIds { identify = 10284, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647756) });
            config.Add(new BlackfinIds { identify = 10285, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501240) });
            // Run 11 starts at 11264 = 0x2C00 and has sub-runs at positions 0–7 and 16–27.
            // Positions 0 and 4 are BYTE, and every other entry in the run is SHORT.
            config.Add(new BlackfinIds { identify = 11264, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592367) });
            config.Add(new BlackfinIds { identify = 11265, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549302) });
            config.Add(new BlackfinIds { identify = 11266, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055950) });
            config.Add(new BlackfinIds { identify = 11267, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647757) });
            config.Add(new BlackfinIds { identify = 11268, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501241) });
            config.Add(new BlackfinIds { identify = 11269, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592366) });
            config.Add(new BlackfinIds { identify = 11270, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549305) });
            config.Add(new BlackfinIds { identify = 11271, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055949) });
            // 11280 = 11264 + 16 = 0x2C10, the same +16 step seen at 7184 and 7696. 11272–11279
            // are absent.
            config.Add(new BlackfinIds { identify = 11280, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647758) });
            config.Add(new BlackfinIds { identify = 11281, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501246) });
            config.Add(new BlackfinIds { identify = 11282, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592365) });
            config.Add(new BlackfinIds { identify = 11283, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549304) });
            config.Add(new BlackfinIds { identify = 11284, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055948) });
            config.Add(new BlackfinIds { identify = 11285, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647759) });
            config.Add(new BlackfinIds { identify = 11286, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501247) });
            config.Add(new BlackfinIds { identify = 11287, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴐ(1203592364) });
            config.Add(new BlackfinIds { identify = 11288, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549307) });
            config.Add(new BlackfinIds { identify = 11289, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055947) });
            config.Add(new BlackfinIds { identify = 11290, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647752) });
            config.Add(new BlackfinIds { identify = 11291, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501244) });
            // Run 12 starts at 12288 = 0x3000, and its entries are added out of order: 12291 and
            // 12292 first, then 12289, 12290 and 12288, then 12296–12298. 12293–12295 are never
            // listed. Code that depends on list position sees this order, so the run's lowest
            // identifier is the fifth of its entries added.
            config.Add(new BlackfinIds { identify = 12291, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592363) });
            config.Add(new BlackfinIds { identify = 12292, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.ႷႠ(223549306) });
            config.Add(new BlackfinIds { identify = 12289, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055946) });
            config.Add(new BlackfinIds { identify = 12290, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647753) });
            config.Add(new BlackfinIds { identify = 12288, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴍ(272501245) });
            // 12296 = 12288 + 8 opens the second stretch of run 12: two BYTE entries, then a SHORT
            // at 12298 = 12288 + 10.
            config.Add(new BlackfinIds { identify = 12296, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592362) });
            config.Add(new BlackfinIds { identify = 12297, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549309) });
            config.Add(new BlackfinIds { identify = 12298, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055945) });
            // Run 13 starts at 13312 = 0x3400 and holds just two SHORT entries.
            config.Add(new BlackfinIds { identify = 13312, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647754) });
            config.Add(new BlackfinIds { identify = 13313, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴍ(272501234) });
            // Run 14 starts at 14336 = 0x3800 and closes the table: BYTE at 14336 and 14337, SHORT
            // at 14338 and 14339. That makes 14339 the highest identify present.
            config.Add(new BlackfinIds { identify = 14336, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.Ⴐ(1203592361) });
            config.Add(new BlackfinIds { identify = 14337, dataType = Flash_Data_Types.BYTE, name = BlackfinEngine.ႷႠ(223549308) });
            config.Add(new BlackfinIds { identify = 14338, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴜ(1729055944) });
            config.Add(new BlackfinIds { identify = 14339, dataType = Flash_Data_Types.SHORT, name = BlackfinEngine.Ⴄ(325647755) });
            // Publishing the finished list in one assignment means blackfinIds never refers to a
            // partly filled list. A static constructor has no instance, so blackfinIds must be a
            // static field shared by every BlackfinFlashTable. The field refers to the same List
            // object built here, so any later change made through blackfinIds alters the table for
            // all readers.
            blackfinIds = config;
        }
    }
}
