using System;
using System.Collections.Generic;
using System.Linq;

namespace DorlaTia.BlackfinCore
{
	internal static class JPGHeader
	{
		const int QTABLE_SIZE = 64;
		const int HUFFTABLE_SIZE = 384;

		//The luma and chroma quantisation tables (from ITU-T Rec. T.81 (1992 E))
		static uint[] std_luma_quant_tbl = new uint[] {
			(uint)16,11,10,16, 24, 40, 51, 61, 
			(uint)12,12,14, 19, 26, 58, 60, 55, 
			(uint)14,13,16, 24, 40, 57, 69, 56, 
			(uint)14,17,22, 29, 51, 87, 80 ,62, 
			(uint)18,22,37, 56, 68, 109 , 103, 77, 
			(uint)24, 35, 55, 64, 81, 104, 113,  92, 
			(uint)49, 64, 78, 87, 103, 121,  120, 101,
			(uint)72, 92, 95,98, 112, 100,103,99
		};

		static uint[] std_chroma_quant_tbl = new uint[] {
			(uint)17,18,24, 47, 99,99,99,99, 
			(uint)18,21, 26,  66,99,99,99,99, 
			(uint)24,26, 56, 99,99,99,99,99, 
			(uint)47,66, 99, 99,99,99,99,99, 
			(uint)99, 99, 99, 99, 99, 99, 99, 99, 
			(uint)99, 99,99,99,99,99,99,99,
			(uint)99, 99, 99,99, 99,99,99,99,
			(uint)99, 99,99,99, 99, 99, 99, 99 
		};

		/// <summary>
		/// Each entry packs a code length in the bits above the low byte, which is all the marker
		/// writers read (entry &gt;&gt; 8). The table is laid out as AC luma from 0, AC chroma from
		/// 176, DC luma from 352 and DC chroma from 368.
		/// </summary>
		static uint[] HuffmanTable = new uint[] {
			0x000, 0x201, 0x302, 0x403, 0x504, 0x605, 0x706, 0x807, 
			0x908, 0xA09, 0xB0A, 0x1000, 0x200B, 0x201, 0x302, 0x403, 
			0x504, 0x605, 0x706, 0x807, 0x908, 0xA09, 0xB0A, 0xC0B, 
			0xD0C, 0xE0D, 0xF0E, 0x1000, 0x100, 0x200, 0x303, 0x404, 
			0x600, 0x705, 0x810, 0x1F11, 0x1211, 
			0x1312, 0x1413, 
			0x1524, 0x1714, 0x1615, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1825, 
			0x1000, 0x1000, 0x2633, 
			0x1000, 0x1000, 0x1000, 0x2734, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x2935, 
			0x1000, 0x1000, 0x1000, 0x2417, 0x2336, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x1000, 
			0x1000, 0x1000, 0x1000, 0x2A44, 
			0x1000, 0x1000, 0x1000, 0x2A43, 0x1000, 0x2C45, 
			0x1000, 0x1000, 0x1000, 0x2B54, 
			0x1000, 0x1000, 0x2000, 0x1000, 
			0x2718, 0x2519, 0x2A64, 0x2943, 
			0x2846, 0x2E46, 0x3255, 0x2D44, 
			0x2A55, 0x3265, 0x3476, 0x3375, 
			0x2C35, 0x3176, 0x3084, 
			0x2B47, 0x3386, 0x3246, 
			0x2817, 0x2519, 0x2A56, 0x2C35, 
			0x2944, 0x2A64, 0x3076, 0x2B47, 0x3076, 
			0x3166, 0x2D36, 0x2F27, 0x2E21, 
			0x3367, 0x1000, 0x3496, 0x2338, 
			0x2C45, 0x3377, 0x2C36, 0x3285, 
			0x2634, 0x3387, 0x3597, 0x2F17, 
			0x3498, 0x2F18, 0x3387, 0x3076, 
			0x2E17, 0x2746, 0x2C25, 0x3267, 
			0x3076, 0x2B36, 0x3167, 0x2B37, 
			0x3074, 0x2B25, 0x2422, 0x2E18, 
			0x3085, 0x2F28, 0x1000, 0x2522, 
			0x2B35, 0x3188, 0x2F27, 0x3598, 
			0x1128, 0x1219, 0x241A, 0x251B, 
			0x261C, 0x261B, 0x271D, 0x281C, 
			0x281D, 0x271C, 0x291E, 0x2A1E, 
			0x2A2D, 0x3098, 0x3087, 0x1000, 
			0x291D, 0x2D27, 0x2F38, 0x2C26, 
			0x2B2C, 0x2D37, 0x2E28, 0x3199, 
			0x2E29, 0x3647, 0x2934, 0x3599, 
			0x2E37, 0x2D27, 0x2E1A, 0x291F, 
			0x2F39, 0x2F2A, 0x3456, 0x3076, 
			0x3386, 0x3496, 0x3599, 0x3698, 0x1000 
		};

		/*****************************************************************************
		 *
		 * Function:	DefineHuffmanTableMarkerDC
		 * Purpose:		Defines a huffman table structure and inserts it in the image
		 * Parameters:	buffer  = list of bytes that the image will be created on top of
		 *              htable  = huffman table to be used
		 *              start_hash = start of DC section in table
		 *              class_id = class and destination identifier of the huffman table
		 */

		static void DefineHuffmanTableMarkerDC(List<byte> buffer, uint[] htable, int start_hash, byte class_id)
		{
			// The segment length is not known until the symbols are counted, so a placeholder is
			// written and patched at the end.
			int bits = 0, huffpos = 0, length = 0, store;
			byte count;

			buffer.Add(0xFF);
			buffer.Add(0xC4);

			// This records the index of the two length bytes so they can be overwritten once the
			// symbol count is known.
			store = buffer.Count;

			buffer.Add(0x00);
			buffer.Add(0x00);

			buffer.Add(class_id);

			/* JFIF spec says there should be 16 bits of length, followed by */
			/* the actual BITS data.  Problem is, there's no room in the huffman */
			/* table to hold "bits," so we have to go through the table and count it. */
			for (bits = 0; bits < 16; bits++)
			{
				count = 0;
				// A DC table holds 12 categories, so only 12 entries are scanned from start_hash.
				for (huffpos = 0; huffpos < 12; huffpos++)
				{
					if (htable[huffpos + start_hash] >> 8 == bits)
						count++;
				}
				buffer.Add(count);
			}

			// The 19 counts the 2 length bytes, the class id byte and the 16 BITS counts. Each
			// symbol written below adds one, so 12 symbols give 31.
			length = 19;	/* length bytes, class id and 16 bytes of bits */
			for (bits = 0; bits < 16; bits++)
			{
				for (huffpos = 0; huffpos < 12; huffpos++)
				{
					if (htable[huffpos + start_hash] >> 8 == bits)
					{
						buffer.Add((byte)huffpos);
						length++;
					}
				}
			}

			// The length is patched big-endian into the placeholder, for example 31 becomes 0x00
			// 0x1F.
			buffer[store++] = (byte)(length >> 8);
			buffer[store] = (byte)(length & 0xFF);
		}

		/*****************************************************************************
		 *
		 * Function:	DefineHuffmanTableMarkerAC
		 * Purpose:		Defines a huffman table structure and inserts it in the image
		 * Parameters:	buffer  = list of bytes that the image will be created on top of
		 *              htable  = huffman table to be used
		 *              start_hash = start of AC section in table
		 *              class_id = class and destination identifier of the huffman table
		 */

		static void DefineHuffmanTableMarkerAC(List<byte> buffer, uint[] htable, int start_hash, byte class_id)
		{
			int bits = 0, huffpos = 0, length = 0, store;
			byte count;
			int huffrunlength, huffval, huffzero;

			buffer.Add(0xFF);
			buffer.Add(0xC4);

			store = buffer.Count;
			buffer.Add(0x00);
			buffer.Add(0x00);

			buffer.Add(class_id);

			/* JFIF spec says there should be 16 bits of length, followed by */
			/* the actual BITS data.  Problem is, there's no room in the huffman */
			/* table to hold "bits," so we have to go through the table and count it. */
			for (bits = 0; bits < 16; bits++)
			{
				count = 0;
				// An AC table spans 162 entries: 150 run/size codes, end of block at 160, ZRL at
				// 161 and runs 15 at 150..159.
				for (huffpos = 0; huffpos < 162; huffpos++)
				{
					if (htable[huffpos + start_hash] >> 8 == bits)
						count++;
				}
				buffer.Add(count);
			}

			length = 19;	/* length bytes, class id and 16 bytes of bits */

			// Within each code length the symbols must come in the same order the decoder assigns
			// codes. That is why EOB, runs 0..14, ZRL and run 15 are emitted in this fixed order,
			// and reordering them changes the decoded codes.
			for (bits = 0; bits < 16; bits++)
			{
				/* End of block */
				if (htable[160 + start_hash] >> 8 == bits)
				{
					buffer.Add(0x00);
					length++;
				}

				for (huffpos = 0; huffpos < 150; huffpos++)
				{
					if (htable[huffpos + start_hash] >> 8 == bits)
					{
						// Entry index maps to run = index / 10 and size = index % 10 + 1. Index 23
						// gives run 2, size 4, so the symbol byte is 0x24.
						huffrunlength = huffpos / 10;
						huffzero = huffpos % 10;
						huffval = huffrunlength << 4 | huffzero + 1;
						buffer.Add((byte)huffval);
						length++;
					}
				}

				/* Zero run of 16 */
				if (htable[161 + start_hash] >> 8 == bits)
				{
					buffer.Add(0xF0);
					length++;
				}

				for (huffpos = 150; huffpos < 160; huffpos++)
				{
					if (htable[huffpos + start_hash] >> 8 == bits)
					{
						huffrunlength = huffpos / 10;
						huffzero = huffpos % 10;
						huffval = huffrunlength << 4 | huffzero + 1;
						buffer.Add((byte)huffval);
						length++;
					}
				}
			}

			buffer[store++] = (byte)(length >> 8);
			buffer[store] = (byte)(length & 0xFF);
		}

		/// <summary>
		/// This builds everything from SOI up to the end of SOS; the caller appends scan data and
		/// then CreateJPGFooter. The w and h values are written big-endian. The restart_interval is
		/// truncated to its low 16 bits.
		/// </summary>
		public static byte[] CreateJPGHeader(ushort w, ushort h, int qscale, int restart_interval)
		{
			int compid, huffid, qid;
			uint newqvalue;

			List<byte> buffer = new List<byte>(1024);

			//Start Of Image(0xFFD8), APP0 Marker(0xFFE0) and Length(0x0010)
			buffer.Add(0xFF);
			buffer.Add(0xD8);
			buffer.Add(0xFF);
			buffer.Add(0xE0);
			buffer.Add(0x00);

			//ID Length == 16 (0x10)
			buffer.Add(0x10);

			buffer.Add(0x4A);	/* ID String = "JFIF" */
			buffer.Add(0x46);
			buffer.Add(0x49);
			buffer.Add(0x46);
			buffer.Add(0x00);	/* Terminate the ID String */
			buffer.Add(0x01);	/* JFIF Major Revision = 1 */
			buffer.Add(0x02);	/* JFIF Minor Revision = 2 */
			buffer.Add(0x00);	/* Units = none */
			buffer.Add(0x00);	/* Xdensity = 1 */
			buffer.Add(0x01);
			buffer.Add(0x00);	/* Ydensity = 1 */
			buffer.Add(0x01);
			buffer.Add(0x00);	/* Xthumbnail = 0 */
			buffer.Add(0x00);	/* Ythumbnail = 0 */

			/* Define quantization tables section of header */
			buffer.Add(0xFF);
			buffer.Add(0xDB);
			buffer.Add(0x00);	/* Length */
			// 0x84 = 132 = 2 length bytes plus two tables of 1 selector byte and 64 values each.
			buffer.Add(0x84);
			buffer.Add(0x00);	/* QTable 0 */

			//Set the Luma Quantisation Table values
			for (qid = 0; qid < QTABLE_SIZE; qid++)
			{
				// This scales by qscale / 32 with rounding: 16 * 64 + 16 = 1040 >> 5 = 32. The
				// long cast keeps large qscale from overflowing before the clamp.
				newqvalue = (uint)(((long)std_luma_quant_tbl[qid] * (long)qscale + 16) >> 5);
				// Baseline 8-bit tables need values 1..255. A zero step would be invalid, so small
				// or negative qscale values are clamped to 1.
				if (newqvalue > 255)
					newqvalue = 255;
				else if (newqvalue < 1)
					newqvalue = 1;
				buffer.Add((byte)newqvalue);
			}

			buffer.Add(0x01);	/* QTable 1 */

			//set the Chroma Quantisation Table Values
			for (qid = 0; qid < QTABLE_SIZE; qid++)
			{
				newqvalue = (uint)(((long)std_chroma_quant_tbl[qid] * (long)qscale + 16) >> 5);
				if (newqvalue > 255)
					newqvalue = 255;
				else if (newqvalue < 1)
					newqvalue = 1;
				buffer.Add((byte)newqvalue);
			}

			//Create the Huffman Table for the image
			DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 352, 0x00);
			// The class id's high nibble is 0 for DC or 1 for AC, and its low nibble is the
			// destination. The SOS selectors 0x00 and 0x11 pick these.
			DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 0, 0x10);
			DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 368, 0x01);
			DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 176, 0x11);

			/* Restart interval */
			buffer.Add(0xFF);
			buffer.Add(0xDD);
			buffer.Add(0x00);
			buffer.Add(0x04);
			buffer.Add((byte)((restart_interval >> 8) & 0xFF)); /* (MSB) */
			buffer.Add((byte)(restart_interval & 0xFF));  /* (LSB) */

			/* Start the Start of Frame Marker */
			buffer.Add(0xFF); /* SOF Marker */
			// 0x11 = 17 = 8 fixed bytes plus 3 bytes for each of the 3 components.
			buffer.Add(0xC0); /* Baseline DCT Huffman */
			buffer.Add(0x00);	/* length=17 bytes */
			buffer.Add(0x11);
			buffer.Add(0x08); 	/* Precision */
			buffer.Add((byte)((h >> 8) & 0xFF)); /* Height (MSB) */
			buffer.Add((byte)(h & 0xFF)); /* Height (LSB) */
			buffer.Add((byte)((w >> 8) & 0xFF)); /* Width (MSB) */
			buffer.Add((byte)(w & 0xFF)); /* Width (LSB) */
			buffer.Add(0x03); /* Num Components */

			/* Component id, sampling factors and quantization table for Y, U, V */
			for (compid = 0; compid < 3; compid++)
			{
				/* Component id */
				buffer.Add((byte)compid);

				/* Sampling factors */
				if (compid == 0)
					buffer.Add(0x21);
				else
					buffer.Add(0x11);

				/* Quantization table selector */
				if (compid == 0)
					buffer.Add(0x00);
				else
					buffer.Add(0x01);
			}

			/* Start the Start of Scan Marker (SOS) */
			buffer.Add(0xFF);	/* SOS Marker */
			buffer.Add(0xDA);
			buffer.Add(0x00);	/* Length */
			// 0x0C = 12 = 2 length bytes, a count byte, 3 components of 2 bytes each, and 3
			// spectral bytes.
			buffer.Add(0x0C);
			buffer.Add(0x03); /* Num Components */

			for (huffid = 0; huffid < 3; huffid++)
			{
				/* id (y, u and v) */
				buffer.Add((byte)huffid);

				/* Huffman DC and AC table selector for Y and UV chrominance */
				if (huffid == 0)
					buffer.Add(0x00);
				else
					buffer.Add(0x11);
			}

			// Spectral selection runs 0..63 with successive approximation 0, as a baseline
			// sequential scan requires.
			buffer.Add(0x00);
			buffer.Add(0x3F);
			buffer.Add(0x00);

			return buffer.ToArray();
		}

		/// <summary>
		/// This matches CreateJPGHeader except that the APP0 identifier is "AVI1" instead of
		/// "JFIF". Any change to one builder must be mirrored in the other.
		/// </summary>
		public static byte[] CreateMJPGHeader(ushort w, ushort h, int qscale, int restart_interval)
		{
			int compid, huffid, qid;
			uint newqvalue;

			List<byte> buffer = new List<byte>(1024);

			//Start Of Image(0xFFD8), APP0 Marker(0xFFE0) and Length(0x0010)
			buffer.Add(0xFF);
			buffer.Add(0xD8);
			buffer.Add(0xFF);
			buffer.Add(0xE0);
			buffer.Add(0x00);

			//ID Length == 16 (0x10)
			buffer.Add(0x10);

			buffer.Add(0x41);	/* ID String = "AVI1" */
			buffer.Add(0x56);
			buffer.Add(0x49);
			buffer.Add(0x31);
			buffer.Add(0x00);	/* Terminate the ID String */
			buffer.Add(0x01);	/* JFIF Major Revision = 1 */
			buffer.Add(0x02);	/* JFIF Minor Revision = 2 */
			buffer.Add(0x00);	/* Units = none */
			buffer.Add(0x00);	/* Xdensity = 1 */
			buffer.Add(0x01);
			buffer.Add(0x00);	/* Ydensity = 1 */
			buffer.Add(0x01);
			buffer.Add(0x00);	/* Xthumbnail = 0 */
			buffer.Add(0x00);	/* Ythumbnail = 0 */

			/* Define quantization tables section of header */
			buffer.Add(0xFF);
			buffer.Add(0xDB);
			buffer.Add(0x00);	/* Length */
			buffer.Add(0x84);
			buffer.Add(0x00);	/* QTable 0 */

			for (qid = 0; qid < QTABLE_SIZE; qid++)
			{
				newqvalue = (uint)(((long)std_luma_quant_tbl[qid] * (long)qscale + 16) >> 5);
				if (newqvalue > 255)
					newqvalue = 255;
				else if (newqvalue < 1)
					newqvalue = 1;
				buffer.Add((byte)newqvalue);
			}

			buffer.Add(0x01);	/* QTable 1 */

			for (qid = 0; qid < QTABLE_SIZE; qid++)
			{
				newqvalue = (uint)(((long)std_chroma_quant_tbl[qid] * (long)qscale + 16) >> 5);
				if (newqvalue > 255)
					newqvalue = 255;
				else if (newqvalue < 1)
					newqvalue = 1;
				buffer.Add((byte)newqvalue);
			}

			DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 352, 0x00);
			DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 0, 0x10);
			DefineHuffmanTableMarkerDC(buffer, HuffmanTable, 368, 0x01);
			DefineHuffmanTableMarkerAC(buffer, HuffmanTable, 176, 0x11);

			/* Restart interval */
			buffer.Add(0xFF);
			buffer.Add(0xDD);
			buffer.Add(0x00);
			buffer.Add(0x04);
			buffer.Add((byte)((restart_interval >> 8) & 0xFF)); /* (MSB) */
			buffer.Add((byte)(restart_interval & 0xFF));  /* (LSB) */

			/* Start the Start of Frame Marker */
			buffer.Add(0xFF);	/* SOF Marker */
			buffer.Add(0xC0);	/* Baseline DCT Huffman */
			buffer.Add(0x00);	/* length=17 bytes */
			buffer.Add(0x11);
			buffer.Add(0x08); 	/* Precision */
			buffer.Add((byte)((h >> 8) & 0xFF)); /* Height (MSB) */
			buffer.Add((byte)(h & 0xFF)); /* Height (LSB) */
			buffer.Add((byte)((w >> 8) & 0xFF)); /* Width (MSB) */
			buffer.Add((byte)(w & 0xFF)); /* Width (LSB) */
			buffer.Add(0x03); /* Num Components */

			/* Component id, sampling factors and quantization table for Y, U, V */
			for (compid = 0; compid < 3; compid++)
			{
				/* Component id */
				buffer.Add((byte)compid);

				/* Sampling factors */
				if (compid == 0)
					buffer.Add(0x21);
				else
					buffer.Add(0x11);

				/* Quantization table selector */
				if (compid == 0)
					buffer.Add(0x00);
				else
					buffer.Add(0x01);
			}

			/* Start the Start of Scan Marker (SOS) */
			buffer.Add(0xFF);	/* SOS Marker */
			buffer.Add(0xDA);
			buffer.Add(0x00);	/* Length */
			buffer.Add(0x0C);
			buffer.Add(0x03); /* Num Components */

			for (huffid = 0; huffid < 3; huffid++)
			{
				/* id (y, u and v) */
				buffer.Add((byte)huffid);

				/* Huffman DC and AC table selector for Y and UV chrominance */
				if (huffid == 0)
					buffer.Add(0x00);
				else
					buffer.Add(0x11);
			}

			buffer.Add(0x00);
			buffer.Add(0x3F);
			buffer.Add(0x00);

			return buffer.ToArray();
		}

		/// <summary>
		/// This gives the EOI marker that closes a frame after the scan data.
		/// </summary>
		public static byte[] CreateJPGFooter()
		{
			List<byte> buffer = new List<byte>(2);

			buffer.Add(0xFF);
			buffer.Add(0xD9);

			return buffer.ToArray();
		}
	}
}
