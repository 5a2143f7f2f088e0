/*
 * Turns one or more path maps into a display image and a set of traced region outlines.
 * CombineMaps pastes every input map into one grid that covers their joint extent, scaling each
 * cell to 0–255 by its own map's maximum. ProcessMap then smooths and brightens that grid's
 * PathMap and turns its InitNMap into a cleaned 0/255 mask. RegionLabelling labels the mask into
 * connected regions, and BorderTracing walks the edge of each region and hole, returning the
 * outlines as lists of cell coordinates (X column, Y row). The helpers take a row-major byte array
 * with explicit width and height, and several overwrite that array in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorlaTia.BlackfinCore;

namespace JaldeRix.Utilities
{
    static class PathMapFunctions
    {
        /// <summary>
        /// Option values for RegionLabelling and BorderTracing.
        /// </summary>
        public const int Connect4 = 1;
        /// <summary>
        /// Connect4 compares only the edge-sharing neighbours; Connect8 compares the diagonal ones
        /// as well. RegionLabelling leaves the data untouched for any other value.
        /// </summary>
        public const int Connect8 = 2;

        /// <summary>
        /// Runs the image pipeline on a combined map, modifying its arrays in place and replacing
        /// InitNMap with a new array. Returns null when the map or its InitNMap is null, even
        /// though PathMap is still processed in the second case; otherwise returns the outlines
        /// found in InitNMap.
        /// </summary>
        public static List<List<Point>> ProcessMap(PathMapData m_combinedMap)
        {
            if (m_combinedMap == null)
                return null;
            if (m_combinedMap.PathMap != null)
            {
                // Blurring copies its input before writing, so the same array can serve as input
                // and output. The result is rescaled so its brightest cell is 255.
                Blurring(m_combinedMap.PathMap, m_combinedMap.PathMap, m_combinedMap.Width, m_combinedMap.Height);
                // A gamma of 2.3 maps each value v to 255·(v/255)^(1/2.3), which lifts dim cells
                // and leaves 0 and 255 unchanged; for example, 64 becomes 140.
                EnhanceContrast(m_combinedMap.PathMap, 2.3);
            }

            if (m_combinedMap.InitNMap != null)
            {
                Blurring(m_combinedMap.InitNMap, m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);
                // Picks the level below which the darkest cells hold about 10 % of the total
                // intensity, so the faint tail of the blurred map is dropped.
                byte thresh = GetThreshold(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height, 10.0);
                // With the last argument true, cells above the level keep their blurred value
                // rather than becoming 255; cells at or below it become 0.
                Threshold(m_combinedMap.InitNMap, thresh, true);
                // Clears lone cells that have no nonzero 8-neighbour, so they do not each become a
                // tiny region.
                RemoveIsolatedPixel(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);
                // Dilate8 only ever writes 255 into its output, so it needs a fresh zero array.
                // The result is a strict 0/255 mask, which RegionLabelling relies on because it
                // treats 255 as foreground not yet labelled.
                byte[] pOutData = new byte[m_combinedMap.InitNMap.Length];
                Dilate8(m_combinedMap.InitNMap, pOutData, m_combinedMap.Width, m_combinedMap.Height);
                m_combinedMap.InitNMap = pOutData;
                // Fills single zero cells surrounded by foreground, which would otherwise be
                // traced as tiny holes.
                RemoveSinglePixelHole(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);

                // Replaces the 255 of every foreground cell with one label per 4-connected region.
                RegionLabelling(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height, Connect4);
                byte[] curOut = new byte[m_combinedMap.InitNMap.Length];
                // Tracing with 8-connectivity can take diagonal steps inside each 4-connected
                // region. pOut must start at zero because it records the cells already used by a
                // traced border.
                return BorderTracing(m_combinedMap.InitNMap, curOut, m_combinedMap.Width, m_combinedMap.Height, Connect8);
            }
            return null;
        }

        /// <summary>
        /// Merges maps placed in world units into one grid in which each cell spans 10 units in X
        /// and Y. Throws on a null list and returns null on an empty one. The combined X is the
        /// smallest map X, but the combined Y is the largest top edge (Y + Height × 10), while rows
        /// are still placed counting from the smallest map Y. Where maps overlap, the later map in
        /// the list overwrites earlier cells.
        /// </summary>
        public static PathMapData CombineMaps(List<PathMapData> m_maps)
        {
            if (m_maps.Count == 0)
                return null;
            PathMapData combinedMap = new PathMapData(m_maps[0].ID);
            // The extent starts at the first map's corner and grows to cover every map; the right
            // and top edges come from Width × 10 and Height × 10.
            short _xmin = m_maps[0].X;
            short _xmax = m_maps[0].X;
            short _ymin = m_maps[0].Y;
            short _ymax = m_maps[0].Y;
            foreach (PathMapData map in m_maps)
            {
                if (map.X + map.Width * 10 > _xmax)
                    _xmax = (short)(map.X + map.Width * 10);

                if (map.Y + map.Height * 10 > _ymax)
                    _ymax = (short)(map.Y + map.Height * 10);

                if (map.X < _xmin)
                    _xmin = map.X;

                if (map.Y < _ymin)
                    _ymin = map.Y;
            }
            // Example: a map at X = 0 with Width 5 and one at X = 30 with Width 4 give _xmin 0 and
            // _xmax max(50, 70) = 70, so the combined Width is 7 and the second map starts at
            // column 3.
            combinedMap.Width = (short)((_xmax - _xmin) / 10);
            combinedMap.Height = (short)((_ymax - _ymin) / 10);
            combinedMap.X = _xmin;
            // Y holds the top edge, not the bottom; PathMapModel.Update uses -Y as the vertical
            // coordinate of its Origin.
            combinedMap.Y = _ymax;
            // Both grids start at zero, so cells that no map covers stay 0.
            combinedMap.PathMap = new byte[combinedMap.Width * combinedMap.Height];
            combinedMap.InitNMap = new byte[combinedMap.Width * combinedMap.Height];

            byte[] pData;
            byte[] pData_init;
            byte[] pOut = combinedMap.PathMap;
            byte[] pOut_init = combinedMap.InitNMap;
            foreach (PathMapData map in m_maps)
            {
                pData = map.PathMap;
                pData_init = map.InitNMap;
                // Offsets are in cells and never negative, because every map.X and map.Y is at
                // least the minimum. Row j of the map lands on combined row j + offsetY, counting
                // up from the smallest Y.
                int offsetY = Math.Abs(_ymin - map.Y) / 10;
                int offsetX = Math.Abs(_xmin - map.X) / 10;
                int xSize = map.Width;
                int height = map.Height;
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < xSize; i++)
                    {
                        if (map.PathMap != null)
                        {
                            byte outValue = pData[j * xSize + i];
                            // Each value is scaled so that the map's own maximum becomes 255; for
                            // example, 40 with PathFmax 80 gives 255·40/80 = 127.5, truncated to
                            // 127. A zero maximum writes 0 instead of dividing by zero.
                            if (map.PathFmax == 0) 
                                outValue = 0;
                            else 
                                outValue = (byte)(255.0 * outValue / map.PathFmax);
                            pOut[(j + offsetY) * combinedMap.Width + i + offsetX] = outValue;
                        }
                        if (map.InitNMap != null)
                        {
                            // InitNMap is scaled the same way, using its own maximum InitNFmax.
                            byte outValue = pData_init[j * xSize + i];
                            if (map.InitNFmax == 0) 
                                outValue = 0;
                            else 
                                outValue = (byte)(255.0 * outValue / map.InitNFmax);
                            pOut_init[(j + offsetY) * combinedMap.Width + i + offsetX] = outValue;
                        }
                    }
                }
            }

            return combinedMap;
        }

        /// <summary>
        /// Applies a power curve in place; Convert.ToByte rounds to the nearest integer rather than
        /// truncating. A gamma above 1 brightens mid tones and a gamma below 1 darkens them.
        /// </summary>
        public static void EnhanceContrast(byte[] data, double gamma)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(Math.Pow((float)data[i] / 255, 1.0 / gamma) * 255);
        }

        /// <summary>
        /// Smooths with the 3×3 kernel [1 2 1; 2 4 2; 1 2 1]/16, then stretches the result so its
        /// maximum is 255. The input is copied into a padded double buffer first, so pInData and
        /// pOutData may be the same array. A nonzero constant image comes out as all 255, while an
        /// all-zero image stays zero.
        /// </summary>
        public static void Blurring(byte[] pInData, byte[] pOutData, int width, int height)
        {
            // The buffer has one extra row and column on each side, so every kernel position has 9
            // neighbours without bounds checks.
            double[] pdExtended = new double[(width+2)*(height+2)];
            for (int i = 1; i < height+1; i++)
                for (int j = 1; j < width+1; j++)
                    pdExtended[i*(width+2)+j] = pInData[(i-1)*width+j-1];
            // Edge replication: the top pad row copies the first real row and the bottom pad row
            // copies the last. The column pass after this also fills the corners, because it reads
            // from the already filled pad rows.
            for (int i = 0; i < width+2; i++)
            {
                pdExtended[i] = pdExtended[i+width+2];
                pdExtended[i+(height+1)*(width+2)] = pdExtended[i+height*(width+2)];
            }
            for (int i = 0; i < height+2; i++)
            {
                pdExtended[i*(width+2)] = pdExtended[i*(width+2)+1];
                pdExtended[(i+1)*(width+2)-1] = pdExtended[(i+1)*(width+2)-2];
            }
            byte maxData = 0;
            byte tempValue = 0;
            for (int i = 1; i < height+1; i++)
            {
                for (int j = 1; j < width+1; j++)
                {
                    // The weights sum to 16, so the weighted sum divided by 16 never exceeds 255
                    // and the byte cast only drops the fraction.
                    double rvalue, rhs;
                    rvalue = pdExtended[(i-1)*(width+2)+j-1];
                    rhs = 2 * pdExtended[(i-1)*(width+2)+j];
                    rvalue = rvalue + rhs;
                    rvalue = rvalue + pdExtended[(i-1)*(width+2)+j+1];
                    rhs = 2 * pdExtended[i*(width+2)+j-1];
                    rvalue = rvalue + rhs;
                    rhs = 4 * pdExtended[i*(width+2)+j];
                    rvalue = rvalue + rhs;
                    rhs = 2 * pdExtended[i*(width+2)+j+1];
                    rvalue = rvalue + rhs;
                    rvalue = rvalue + pdExtended[(i+1)*(width+2)+j-1];
                    rhs = 2 * pdExtended[(i+1)*(width+2)+j];
                    rvalue = rvalue + rhs;
                    rvalue = rvalue + pdExtended[(i+1)*(width+2)+j+1];
                    tempValue = (byte)(rvalue / 16);
                    pOutData[(i-1)*width+j-1] = tempValue;
                    if (maxData < tempValue)
                        maxData = tempValue;
                }
            }
            // Stretching keeps relative levels: a blurred maximum of 128 maps to 255, and 64 maps
            // to 127.
            if (maxData > 0)
            {
                for (int i = 0; i < width * height; i++)
                    pOutData[i] = (byte)((double)pOutData[i] / (double)maxData * 255);
            }
        }

        /// <summary>
        /// Returns the grey level at which the running intensity sum (level × count, from level 0
        /// up) first passes m_nThreRejectRate percent of the total intensity. Only the first xSize
        /// × ySize bytes are counted. If every counted value is 0, the ratio test is never true and
        /// 0 is returned.
        /// </summary>
        public static byte GetThreshold(byte[] pData, int xSize, int ySize, double m_nThreRejectRate)
        {
            int[] histogram = new int[256];
            byte thresh = 0;

            long totalPixelValue = 0;
            for (int i = 0; i < xSize * ySize; i++)
            {
                byte value = pData[i];
                histogram[value]++;
                totalPixelValue += value;
            }

            int acc = 0;
            // Level 0 adds nothing to the running sum, so the crossing is found at level 1 or
            // above and i − 1 never goes below 0.
            for (int i = 0; i < histogram.Length; i++)
            {
                acc += histogram[i] * i;
                if ((double)acc / totalPixelValue > m_nThreRejectRate / 100.0)
                {
                    // Chooses between this level and the one below by testing whether the midpoint
                    // of this bin's share, (sum before + sum after) / 2, lies above the target.
                    // Example: two cells of 50 and four of 200 give a total of 900 and a target of
                    // 90. At level 50 the sum is 100 > 90, and 100 + 100 − 100 = 100 is not above
                    // 180, so the level is 50 and Threshold keeps only the 200s.
                    if (acc + acc - i * histogram[i] > 2 * (int)(m_nThreRejectRate / 100 * totalPixelValue))
                    {
                        thresh = (byte)(i - 1);
                    }
                    else
                    {
                        thresh = (byte)i;
                    }
                    break;
                }
            }
            return thresh;
        }

        /// <summary>
        /// Cells at or below value become 0. Cells above it keep their value when binary is true
        /// and become 255 when it is false.
        /// </summary>
        public static void Threshold(byte[] data, byte value, bool binary)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] <= value ? (byte)0 : binary ? data[i] : (byte)255;
        }

        /// <summary>
        /// Zeroes each nonzero cell whose 8 neighbours inside the grid are all 0; neighbours beyond
        /// the edge are ignored. Working in place in scan order gives the same result as a separate
        /// output: a cleared cell had only zero neighbours, so clearing it cannot change the test
        /// for any nonzero cell.
        /// </summary>
        public static void RemoveIsolatedPixel(byte[] pData, int xSize, int ySize)
        {
            for (int j = 0; j < ySize; j++)
                for (int i = 0; i < xSize; i++)
                    if (pData[j * xSize + i] != 0)
                    {
                        // tt collects the neighbours with bitwise OR, which is nonzero exactly
                        // when at least one neighbour is nonzero.
                        byte tt = 0;
                        if (j > 0)
                        {
                            if (i < xSize - 1)
                                tt |= pData[(j - 1) * xSize + i + 1];
                            tt |= pData[(j - 1) * xSize + i];
                            if (i > 0)
                                tt |= pData[(j - 1) * xSize + i - 1];
                        }
                        if (i < xSize - 1)
                            tt |= pData[(j) * xSize + i + 1];
                        if (i > 0)
                            tt |= pData[(j) * xSize + i - 1];
                        if (j < ySize - 1)
                        {
                            if (i < xSize - 1)
                                tt |= pData[(j + 1) * xSize + i + 1];
                            tt |= pData[(j + 1) * xSize + i];
                            if (i > 0)
                                tt |= pData[(j + 1) * xSize + i - 1];
                        }
                        if (tt == 0)
                            pData[j * xSize + i] = 0;
                    }
        }

        /// <summary>
        /// Sets each nonzero cell of pData, and each of its 8 neighbours that lies inside the grid,
        /// to 255 in pOutData. Writing to a separate array keeps the growth from spreading across
        /// the whole grid in one scan. Cells not reached keep whatever pOutData held, so a zeroed
        /// array gives a clean 0/255 result.
        /// </summary>
        public static void Dilate8(byte[] pData, byte[] pOutData, int xSize, int ySize)
        {
            for (int j = 0; j < ySize; j++)
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j * xSize + i] != 0)
                    {
                        if (j > 0)
                        {
                            if (i < xSize - 1)
                                pOutData[(j - 1) * xSize + i + 1] = 255;
                            pOutData[(j - 1) * xSize + i] = 255;
                            if (i > 0)
                                pOutData[(j - 1) * xSize + i - 1] = 255;
                        }
                        if (i < xSize - 1)
                            pOutData[(j) * xSize + i + 1] = 255;
                        pOutData[(j) * xSize + i] = 255;
                        if (i > 0)
                            pOutData[(j) * xSize + i - 1] = 255;
                        if (j < ySize - 1)
                        {
                            if (i < xSize - 1)
                                pOutData[(j + 1) * xSize + i + 1] = 255;
                            pOutData[(j + 1) * xSize + i] = 255;
                            if (i > 0)
                                pOutData[(j + 1) * xSize + i - 1] = 255;
                        }
                    }
                }
        }

        /// <summary>
        /// Sets to 255 each zero cell whose 4 edge neighbours inside the grid combine to nonzero
        /// under bitwise AND. On a 0/255 mask this means all of them are 255; at the edge, missing
        /// neighbours are skipped, so a zero corner between two 255 cells is filled too. With other
        /// values the AND can be 0 even when every neighbour is nonzero, as with 1 &amp; 2. Filling
        /// in place cannot cascade, because a filled cell's right and lower neighbours were already
        /// nonzero.
        /// </summary>
        public static void RemoveSinglePixelHole(byte[] pData, int xSize, int ySize)
        {
            for (int j = 0; j < ySize; j++)
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j * xSize + i] == 0)
                    {
                        byte tt = 255;
                        if (j > 0)
                            tt &= pData[(j - 1) * xSize + i];
                        if (i < xSize - 1)
                            tt &= pData[(j) * xSize + i + 1];
                        if (i > 0)
                            tt &= pData[(j) * xSize + i - 1];
                        if (j < ySize - 1)
                            tt &= pData[(j + 1) * xSize + i];
                        if (tt != 0)
                            pData[j * xSize + i] = 255;
                    }
                }
        }

        /// <summary>
        /// Labels connected foreground regions in place in two passes. The first pass gives each
        /// nonzero cell a label copied from an already visited neighbour (above and left for
        /// Connect4, plus above-left and above-right for Connect8), or a new label when none has
        /// one, and records every pair of different labels that meet. The second pass groups those
        /// pairs into sets and rewrites every cell of a set to the set's smallest label. Values 0
        /// and 255 are never taken as labels, so 255 marks foreground still to be labelled.
        /// </summary>
        public static void RegionLabelling(byte[] pData, int xSize, int ySize, int option)
        {
            List<KeyValuePair<int, int>> table = new List<KeyValuePair<int, int>> { };
            List<Dictionary<int, object>> markTable = new List<Dictionary<int, object>> { };
            // New labels are 60, 70, 80 and so on, because mark is raised by place before use;
            // this gives 20 labels up to 250. The byte cast wraps later ones, so the 21st is 260 −
            // 256 = 4.
            int mark = 50;
            int place = 10;
            int left, right, upper;
            byte[] para;
            Dictionary<int, object> number;
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j * xSize + i] != 0)
                    {
                        left = (j > 0) ? j - 1 : 0;
                        right = (i > 0) ? i - 1 : 0;
                        upper = (i < xSize - 1) ? i + 1 : xSize;
                        switch (option)
                        {
                            case Connect4:
                                para = new byte[2];
                                para[0] = (j > 0) ? pData[left * xSize + i] : (byte)0;
                                para[1] = (i > 0) ? pData[j * xSize + right] : (byte)0;

                                number = new Dictionary<int, object> { };
                                // number is used as a set of the distinct labels seen. When
                                // neighbours carry different labels, the cell keeps the last one
                                // in para order, and the pairs recorded below join the others to
                                // it.
                                for (int k = 0; k < 2; k++)
                                    if (para[k] != 0 && 255 != para[k])
                                    {
                                        pData[j * xSize + i] = para[k];
                                        if (!number.ContainsKey(para[k])) { number.Add(para[k], null); }
                                    }
                                // No labelled neighbour means this cell starts a new region, so it
                                // gets the next label.
                                if (number.Count == 0)
                                {
                                    mark = mark + place;
                                    pData[j * xSize + i] = (byte)mark;
                                }
                                else if (number.Count > 1)
                                {
                                    // Every pair of distinct labels met here is stored with the
                                    // smaller one first. Repeated pairs from other cells are kept,
                                    // but later they fall into the same-set case and change
                                    // nothing.
                                    foreach (int first in number.Keys)
                                        foreach (int second in number.Keys)
                                            if (second > first)
                                                table.Add(new KeyValuePair<int, int>(first, second));
                                }
                                break;
                            // Same as Connect4, but the cells above-left and above-right are
                            // included; all four have already been visited in scan order.
                            case Connect8:
                                para = new byte[4];
                                para[0] = (j > 0) ? pData[left * xSize + i] : (byte)0;
                                para[1] = (j > 0 && i > 0) ? pData[left * xSize + right] : (byte)0;
                                para[2] = (i > 0) ? pData[j * xSize + right] : (byte)0;
                                para[3] = (j > 0 && i < xSize - 1) ? pData[left * xSize + upper] : (byte)0;
                                number = new Dictionary<int, object> { };
                                for (int l = 0; l < 4; l++)
                                    if (para[l] != 0 && 255 != para[l])
                                    {
                                        pData[j * xSize + i] = para[l];
                                        if (!number.ContainsKey(para[l])) { number.Add(para[l], null); }
                                    }
                                if (number.Count == 0)
                                {
                                    mark = mark + place;
                                    pData[j * xSize + i] = (byte)mark;
                                }
                                else if (number.Count > 1)
                                {
                                    foreach (int first in number.Keys)
                                        foreach (int second in number.Keys)
                                            if (second > first)
                                                table.Add(new KeyValuePair<int, int>(first, second));
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else { continue; }
                }

            }
            // markTable is a list of label sets. For each pair, the loop finds the sets holding
            // each label, and only the first match is used.
            foreach (var m in table)
            {
                int key = m.Key;
                int value = m.Value;
                List<int> small = new List<int> { };
                List<int> big = new List<int> { };
                for (byte k = 0; k < markTable.Count; k++)
                {
                    Dictionary<int, object> tempTable = markTable[k];
                    if (tempTable.ContainsKey(key))
                        small.Add(k);
                    if (tempTable.ContainsKey(value))
                        big.Add(k);
                }
                if (small.Count == 0)
                {
                    // Neither label is grouped yet, so a new set is started with both.
                    if (big.Count == 0)
                    {
                        Dictionary<int, object> newTable = new Dictionary<int, object> { };
                        newTable.Add(key, null);
                        newTable.Add(value, null);
                        markTable.Add(newTable);
                    }
                    else
                    {
                        // Only the larger label is grouped, so the smaller one is added to its
                        // set.
                        Dictionary<int, object> newTable = markTable[big[0]];
                        if (!newTable.ContainsKey(key))
                            newTable.Add(key, null);
                        if (!newTable.ContainsKey(value))
                            newTable.Add(value, null);
                    }
                }
                else if (big.Count == 0)
                {
                    // Only the smaller label is grouped, so the larger one is added to its set.
                    Dictionary<int, object> newTable = markTable[small[0]];
                    if (!newTable.ContainsKey(key))
                        newTable.Add(key, null);
                    if (!newTable.ContainsKey(value))
                        newTable.Add(value, null);
                }
                else if (small.Count > 0 && big.Count > 0 && small[0] != big[0])
                {
                    // The labels are in two different sets, so the second set is copied into the
                    // first and dropped. When both are already in the same set, nothing changes.
                    Dictionary<int, object> oldTable1 = markTable[small[0]];
                    Dictionary<int, object> oldTable2 = markTable[big[0]];
                    foreach (int k in oldTable2.Keys)
                    {
                        if (!oldTable1.ContainsKey(k))
                            oldTable1.Add(k, null);
                    }
                    markTable.Remove(oldTable2);
                }
            }
            // Each set is applied by rewriting every cell whose value is in it to the set's
            // smallest label, then removed; each set costs a full grid scan. Example: pairs (60,
            // 70) and (70, 90) form the set {60, 70, 90}, so cells labelled 70 and 90 become 60.
            while (markTable.Count > 0)
            {
                Dictionary<int, object> table_temp = markTable[markTable.Count - 1];
                List<int> table_keys = new List<int> { };
                table_keys.AddRange(table_temp.Keys);
                table_keys.Sort();
                for (int j = 0; j < ySize; j++)
                {
                    for (int i = 0; i < xSize; i++)
                    {
                        int value = pData[j * xSize + i];
                        if (table_temp.ContainsKey(value))
                            pData[j * xSize + i] = (byte)(table_keys[0]);
                    }
                }
                markTable.RemoveAt(markTable.Count - 1);
            }
        }

        /// <summary>
        /// Follows the border of every labelled region and of every hole inside one, and returns
        /// each border as a list of cell coordinates (X column, Y row) in the order walked. pOut
        /// must start at zero: traced border cells are marked 255 in it. A region's outer border
        /// starts at its first cell in scan order; any other cell not yet marked with a 0 among its
        /// 4 edge neighbours starts an inner border. Connect8 direction codes are 0 right, 1
        /// up-right, 2 up, 3 up-left, 4 left, 5 down-left, 6 down, 7 down-right, with up meaning
        /// the previous row.
        /// </summary>
        public static List<List<Point>> BorderTracing(byte[] pData, byte[] pOut, int xSize, int ySize, int option)
        {
            List<Point> temp_bd = new List<Point> { };
            List<List<Point>> new_bd = new List<List<Point>> { };
            List<int> Border_num = new List<int> { };
            int tag = 0;
            Point So = new Point(0, 0);
            Point current = new Point(0, 0);
            Point currentpoint = new Point(0, 0);
            // fstep holds the direction of the last move, and the search for the next move starts
            // from a direction derived from it.
            int fstep = (option == Connect4) ? 3 : 7;
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    byte temp_value = pData[j * xSize + i];
                    if (temp_value != 0)
                    {
                        // Border_num holds the labels whose outer border has been traced, so the
                        // first cell met with a new label is the region's top-left-most cell.
                        if (!Border_num.Contains(temp_value))
                        {
                            currentpoint = new Point(i, j);
                            So = current = currentpoint;
                            temp_bd.Clear();
                            temp_bd.Add(So);
                            tag = temp_value;
                            // With the default of 7, the Connect8 search starts at (7 + 6) % 8 =
                            // 5, down-left. Cells in the row above and to the left cannot belong
                            // to the region at this point.
                            fstep = (option == Connect4) ? 3 : 7;//the default step 
                        }
                        else
                        {
                            // Cells already on a traced border are skipped.
                            if (pOut[j * xSize + i] != 0) continue;
                            byte[] neighbours = new byte[4];
                            // Neighbours outside the grid count as 255, so the grid's edge never
                            // starts an inner border; only a 0 inside the grid does.
                            neighbours[0] = (i < xSize - 1) ? pData[j * xSize + i + 1] : (byte)255;
                            neighbours[1] = (j > 0) ? pData[(j - 1) * xSize + i] : (byte)255;
                            neighbours[2] = (i > 0) ? pData[j * xSize + i - 1] : (byte)255;
                            neighbours[3] = (j < ySize - 1) ? pData[(j + 1) * xSize + i] : (byte)255;
                            bool NeighABG_0 = false;
                            for (int k = 0; k < 4; k++)
                            {
                                if (neighbours[k] == 0)
                                {
                                    NeighABG_0 = true;
                                    // The first zero neighbour found (right, up, left, down, in
                                    // that order) sets the last direction to 2, 4, 6 or 0. The
                                    // Connect8 search then starts at the diagonal just
                                    // counter-clockwise of that zero; for example, a zero on the
                                    // right gives 2 and a start at 1, up-right.
                                    switch (k)
                                    {
                                        case 0:
                                            fstep = 2;
                                            break;
                                        case 1:
                                            fstep = 4;
                                            break;
                                        case 2:
                                            fstep = 6;
                                            break;
                                        case 3:
                                            fstep = 0;
                                            break;
                                        default:
                                            break;
                                    }
                                    So = currentpoint = current = (new Point(i, j));
                                    temp_bd.Clear();
                                    temp_bd.Add(So);
                                    tag = temp_value;
                                    break;
                                }
                            }
                            if (!NeighABG_0)
                                continue;
                        }
                        // Each pass moves from current to currentpoint and appends the new cell.
                        // It stops when no neighbour has the label or when the walk repeats its
                        // first step.
                        bool stopTag;
                        do
                        {
                            current = currentpoint;
                            int curXm1, curYm1, curXp1, curYp1;
                            int curX = (int)current.X;
                            int curY = (int)current.Y;
                            curXm1 = (curX > 0) ? curX - 1 : 0;
                            curYm1 = (curY > 0) ? curY - 1 : 0;
                            curXp1 = (curX < xSize - 1) ? curX + 1 : xSize;
                            curYp1 = (curY < ySize - 1) ? curY + 1 : ySize;
                            switch (option)
                            {
                                case Connect4:
                                    byte[] neighbours4 = new byte[4];
                                    neighbours4[0] = (curX < xSize - 1) ? pData[curY * xSize + curXp1] : (byte)0;
                                    neighbours4[1] = (curY > 0) ? pData[(curYm1) * xSize + curX] : (byte)0;
                                    neighbours4[2] = (curX > 0) ? pData[curY * xSize + curXm1] : (byte)0;
                                    neighbours4[3] = (curY < ySize - 1) ? pData[(curYp1) * xSize + curX] : (byte)0;
                                    bool nextbyNT_4 = false;
                                    // Connect4 codes are 0 right, 1 up, 2 left, 3 down. The search
                                    // starts at (fstep + 3) % 4, one direction clockwise of the
                                    // last move, and proceeds counter-clockwise.
                                    int beginTag4 = (fstep + 3) % 4;
                                    for (int k4 = 0; k4 < 4; k4++)
                                    {
                                        beginTag4 %= 4;
                                        if (neighbours4[beginTag4] == tag)
                                        {
                                            nextbyNT_4 = true;
                                            switch (beginTag4)
                                            {
                                                case 0:
                                                    temp_bd.Add(new Point(curXp1, curY)); break;
                                                case 1:
                                                    temp_bd.Add(new Point(curX, curYm1)); break;
                                                case 2:
                                                    temp_bd.Add(new Point(curXm1, curY)); break;
                                                case 3:
                                                    temp_bd.Add(new Point(curX, curYp1)); break;
                                                default:
                                                    break;
                                            }
                                            currentpoint = temp_bd[temp_bd.Count - 1];
                                            fstep = beginTag4;
                                            break;
                                        }
                                        beginTag4++;
                                    }
                                    if (!nextbyNT_4)
                                        stopTag = true;
                                    else { stopTag = false; }
                                    break;
                                case Connect8:
                                    // Neighbours outside the grid read as 0, so they never match
                                    // the label.
                                    byte[] neighbours8 = new byte[8];
                                    neighbours8[0] = (curX < xSize - 1) ? pData[curY * xSize + curXp1] : (byte)0;
                                    neighbours8[1] = (curX < xSize - 1 && curY > 0) ? pData[(curYm1) * xSize + curXp1] : (byte)0;
                                    neighbours8[2] = (curY > 0) ? pData[(curYm1) * xSize + curX] : (byte)0;
                                    neighbours8[3] = (curX > 0 && curY > 0) ? pData[(curYm1) * xSize + curXm1] : (byte)0;
                                    neighbours8[4] = (curX > 0) ? pData[curY * xSize + curXm1] : (byte)0;
                                    neighbours8[5] = (curX > 0 && curY < ySize - 1) ? pData[(curYp1) * xSize + curXm1] : (byte)0;
                                    neighbours8[6] = (curY < ySize - 1) ? pData[(curYp1) * xSize + curX] : (byte)0;
                                    neighbours8[7] = (curX < xSize - 1 && curY < ySize - 1) ? pData[(curYp1) * xSize + curXp1] : (byte)0;
                                    // After an odd (diagonal) move the search begins at fstep + 6,
                                    // after an even one at fstep + 7, modulo 8; it then tries the
                                    // 8 directions counter-clockwise. Example: after moving up (2)
                                    // the search begins at 1, up-right; after moving up-right (1)
                                    // it begins at 7, down-right.
                                    int beginTag8 = (fstep % 2 != 0) ? (fstep + 6) % 8 : (fstep + 7) % 8;
                                    bool nextbyNT_8 = false;
                                    for (int k8 = 0; k8 < 8; k8++)
                                    {
                                        beginTag8 %= 8;
                                        // The first neighbour holding the same label becomes the
                                        // next border cell, and its direction becomes the new
                                        // fstep.
                                        if (neighbours8[beginTag8] == tag)
                                        {
                                            nextbyNT_8 = true;
                                            switch (beginTag8)
                                            {
                                                case 0:
                                                    temp_bd.Add(new Point(curXp1, curY)); break;
                                                case 1:
                                                    temp_bd.Add(new Point(curXp1, curYm1)); break;
                                                case 2:
                                                    temp_bd.Add(new Point(curX, curYm1)); break;
                                                case 3:
                                                    temp_bd.Add(new Point(curXm1, curYm1)); break;
                                                case 4:
                                                    temp_bd.Add(new Point(curXm1, curY)); break;
                                                case 5:
                                                    temp_bd.Add(new Point(curXm1, curYp1)); break;
                                                case 6:
                                                    temp_bd.Add(new Point(curX, curYp1)); break;
                                                case 7:
                                                    temp_bd.Add(new Point(curXp1, curYp1)); break;
                                                default:
                                                    break;
                                            }
                                            currentpoint = temp_bd[temp_bd.Count - 1];
                                            fstep = beginTag8;
                                            break;
                                        }
                                        beginTag8++;
                                    }
                                    // No neighbour with the label means the region is a single
                                    // cell, so the walk stops at once.
                                    if (!nextbyNT_8)
                                        stopTag = true;
                                    else { stopTag = false; }
                                    break;
                                default:
                                    stopTag = false;
                                    break;
                            }
                        } while (!stopTag && ((temp_bd.Count < 3) || ((current != temp_bd[0]) || (currentpoint != temp_bd[1]))));
                        // The last cell repeats the second one and is dropped. A closed walk then
                        // ends with the start cell again, which CreatePath in PathMapModel uses
                        // when it wraps the curve; a one-cell region leaves an empty list.
                        temp_bd.RemoveAt(temp_bd.Count - 1);
                        // A copy is stored because temp_bd is cleared and reused for the next
                        // border.
                        List<Point> copyList = new List<Point> { };
                        copyList.AddRange(temp_bd);
                        new_bd.Add(copyList);

                        // Marking the border cells in pOut stops later cells on this border from
                        // starting an inner trace.
                        for (int k = 0; k < temp_bd.Count; k++)
                        {
                            int TempPosX = (int)temp_bd[k].X;
                            int TempPosY = (int)temp_bd[k].Y;
                            pOut[TempPosY * xSize + TempPosX] = 255;
                        }
                        // Recording the label marks the region's outer border as done, so later
                        // cells of the region can only start inner borders.
                        Border_num.Add(tag);
                        currentpoint = new Point(0, 0);
                    }
                }
            }
            return new_bd;
        }
    }
}
