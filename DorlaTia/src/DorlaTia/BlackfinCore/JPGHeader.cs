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
		/// The standard tables of ITU-T T.81 Annex K. Each entry packs the code length less one in
		/// the bits above the low byte, which is all the marker writers read (entry &gt;&gt; 8),
		/// and the code's low byte. The table is laid out as AC luma from 0, AC chroma from
		/// 176, DC luma from 352 and DC chroma from 368.
		/// </summary>
		static uint[] HuffmanTable = new uint[] {
			0x100, 0x101, 0x204, 0x30B, 0x41A, 0x678, 0x7F8, 0x9F6,
			0xF82, 0xF83, 0x30C, 0x41B, 0x679, 0x8F6, 0xAF6, 0xF84,
			0xF85, 0xF86, 0xF87, 0xF88, 0x41C, 0x7F9, 0x9F7, 0xBF4,
			0xF89, 0xF8A, 0xF8B, 0xF8C, 0xF8D, 0xF8E, 0x53A, 0x8F7,
			0xBF5, 0xF8F, 0xF90, 0xF91, 0xF92, 0xF93, 0xF94, 0xF95,
			0x53B, 0x9F8, 0xF96, 0xF97, 0xF98, 0xF99, 0xF9A, 0xF9B,
			0xF9C, 0xF9D, 0x67A, 0xAF7, 0xF9E, 0xF9F, 0xFA0, 0xFA1,
			0xFA2, 0xFA3, 0xFA4, 0xFA5, 0x67B, 0xBF6, 0xFA6, 0xFA7,
			0xFA8, 0xFA9, 0xFAA, 0xFAB, 0xFAC, 0xFAD, 0x7FA, 0xBF7,
			0xFAE, 0xFAF, 0xFB0, 0xFB1, 0xFB2, 0xFB3, 0xFB4, 0xFB5,
			0x8F8, 0xEC0, 0xFB6, 0xFB7, 0xFB8, 0xFB9, 0xFBA, 0xFBB,
			0xFBC, 0xFBD, 0x8F9, 0xFBE, 0xFBF, 0xFC0, 0xFC1, 0xFC2,
			0xFC3, 0xFC4, 0xFC5, 0xFC6, 0x8FA, 0xFC7, 0xFC8, 0xFC9,
			0xFCA, 0xFCB, 0xFCC, 0xFCD, 0xFCE, 0xFCF, 0x9F9, 0xFD0,
			0xFD1, 0xFD2, 0xFD3, 0xFD4, 0xFD5, 0xFD6, 0xFD7, 0xFD8,
			0x9FA, 0xFD9, 0xFDA, 0xFDB, 0xFDC, 0xFDD, 0xFDE, 0xFDF,
			0xFE0, 0xFE1, 0xAF8, 0xFE2, 0xFE3, 0xFE4, 0xFE5, 0xFE6,
			0xFE7, 0xFE8, 0xFE9, 0xFEA, 0xFEB, 0xFEC, 0xFED, 0xFEE,
			0xFEF, 0xFF0, 0xFF1, 0xFF2, 0xFF3, 0xFF4, 0xFF5, 0xFF6,
			0xFF7, 0xFF8, 0xFF9, 0xFFA, 0xFFB, 0xFFC, 0xFFD, 0xFFE,
			0x30A, 0xAF9, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000,
			0x000, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000,
			0x101, 0x204, 0x30A, 0x418, 0x419, 0x538, 0x678, 0x8F4,
			0x9F6, 0xBF4, 0x30B, 0x539, 0x7F6, 0x8F5, 0xAF6, 0xBF5,
			0xF88, 0xF89, 0xF8A, 0xF8B, 0x41A, 0x7F7, 0x9F7, 0xBF6,
			0xEC2, 0xF8C, 0xF8D, 0xF8E, 0xF8F, 0xF90, 0x41B, 0x7F8,
			0x9F8, 0xBF7, 0xF91, 0xF92, 0xF93, 0xF94, 0xF95, 0xF96,
			0x53A, 0x8F6, 0xF97, 0xF98, 0xF99, 0xF9A, 0xF9B, 0xF9C,
			0xF9D, 0xF9E, 0x53B, 0x9F9, 0xF9F, 0xFA0, 0xFA1, 0xFA2,
			0xFA3, 0xFA4, 0xFA5, 0xFA6, 0x679, 0xAF7, 0xFA7, 0xFA8,
			0xFA9, 0xFAA, 0xFAB, 0xFAC, 0xFAD, 0xFAE, 0x67A, 0xAF8,
			0xFAF, 0xFB0, 0xFB1, 0xFB2, 0xFB3, 0xFB4, 0xFB5, 0xFB6,
			0x7F9, 0xFB7, 0xFB8, 0xFB9, 0xFBA, 0xFBB, 0xFBC, 0xFBD,
			0xFBE, 0xFBF, 0x8F7, 0xFC0, 0xFC1, 0xFC2, 0xFC3, 0xFC4,
			0xFC5, 0xFC6, 0xFC7, 0xFC8, 0x8F8, 0xFC9, 0xFCA, 0xFCB,
			0xFCC, 0xFCD, 0xFCE, 0xFCF, 0xFD0, 0xFD1, 0x8F9, 0xFD2,
			0xFD3, 0xFD4, 0xFD5, 0xFD6, 0xFD7, 0xFD8, 0xFD9, 0xFDA,
			0x8FA, 0xFDB, 0xFDC, 0xFDD, 0xFDE, 0xFDF, 0xFE0, 0xFE1,
			0xFE2, 0xFE3, 0xAF9, 0xFE4, 0xFE5, 0xFE6, 0xFE7, 0xFE8,
			0xFE9, 0xFEA, 0xFEB, 0xFEC, 0xDE0, 0xFED, 0xFEE, 0xFEF,
			0xFF0, 0xFF1, 0xFF2, 0xFF3, 0xFF4, 0xFF5, 0xEC3, 0xFF6,
			0xFF7, 0xFF8, 0xFF9, 0xFFA, 0xFFB, 0xFFC, 0xFFD, 0xFFE,
			0x100, 0x9FA, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000,
			0x000, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000, 0x000,
			0x100, 0x202, 0x203, 0x204, 0x205, 0x206, 0x30E, 0x41E,
			0x53E, 0x67E, 0x7FE, 0x8FE, 0x000, 0x000, 0x000, 0x000,
			0x100, 0x101, 0x102, 0x206, 0x30E, 0x41E, 0x53E, 0x67E,
			0x7FE, 0x8FE, 0x9FE, 0xAFE, 0x000, 0x000, 0x000, 0x000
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
