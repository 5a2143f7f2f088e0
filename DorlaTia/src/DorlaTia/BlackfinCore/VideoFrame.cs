/*
 * Converts binary video frame packets to and from an object model, and rebuilds a JPEG image from
 * the frame's compressed body. The byte-array constructor reads a bit mask and then the optional
 * sections (counts, targets, image body, extended data) in a fixed order. Serialize writes the
 * same sections in the same order, so its output parses back through that constructor.
 * InitializeTables reads width, height and quality from the first five image bytes, then reuses or
 * rebuilds a header and footer cached in static fields under a shared lock. It wraps them with the
 * body in a read-only JPGStream that JPGData and Image read from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace DorlaTia.BlackfinCore
{
   /// <summary>
   /// Holds one decoded frame. Each optional section property stays null when its mask bit is
   /// absent, and Serialize uses those nulls to decide which sections to emit.
   /// </summary>
   internal class VideoFrame
   {
      /// <summary>
      /// Filled from mask bit 0x02. On the wire a 16-bit count comes first, then 7 bytes per
      /// target: a status byte and 16-bit ID, X and Y.
      /// </summary>
      public List<VideoTarget> Targets { get; set; }

      /// <summary>
      /// Filled from mask bit 0x01. An 8-bit count comes first, then 4 bytes per value, so at most
      /// 255 entries round-trip.
      /// </summary>
      public List<UInt32> Counts { get; set; }

      /// <summary>
      /// Filled from mask bit 0x08. Its own second mask byte selects which sub-sections follow.
      /// </summary>
      public VideoExtendedData ExtendedData { get; set; }

      /// <summary>
      /// Raw body as received: bytes 0–1 are the width, 2–3 the height, 4 the quality, then the
      /// compressed data. The 16-bit length prefix on the wire limits it to 65535 bytes.
      /// </summary>
      public byte[] ImageData { get; set; }

      /// <summary>
      /// Only three bytes go on the wire, so values above 0xFFFFFF lose their top byte when
      /// serialized.
      /// </summary>
      public UInt32 Frame { get; set; }

      public byte SessionID { get; private set; }
      public UInt32 Time { get; private set; }

      /// <summary>
      /// Builds an empty frame for sending: every optional section is null and Frame stays 0 until
      /// set.
      /// </summary>
      public VideoFrame( byte session_id, UInt32 time )
      {
         SessionID = session_id;
         Time = time;
      }

      /// <summary>
      /// Guards the static table cache below, which all instances share.
      /// </summary>
      private static Object m_frameLock = new Object();

      /// <summary>
      /// Width, height and scale factor of the cached header. A frame whose three values all match
      /// reuses the header and footer instead of rebuilding them.
      /// </summary>
      private static Int32 width = 0;
      private static Int32 height = 0;
      private static Int32 quality = 0;

      /// <summary>
      /// Last generated JPEG header and footer. JPGData also reads them directly to size its
      /// output.
      /// </summary>
      private static Byte[] header;
      private static Byte[] footer;

      /// <summary>
      /// Returns a complete JPEG file made of the header, the image body minus its five-byte
      /// prefix, and the footer, or null when there is no image.
      /// </summary>
      public byte[] JPGData
      {
         get
         {
            if ( ImageData == null )
               return null;

            // Must run before the length below is computed, because it refreshes the static header
            // and footer this frame uses.
            JPGStream header = InitializeTables();

            // Same total as JPGStream.Length. For example, a 600-byte header, a 1005-byte body and
            // a 2-byte footer give 600 + 1000 + 2 = 1602 bytes.
            byte[] tmp = new byte[ ImageData.Length + footer.Length + VideoFrame.header.Length - 5 ];

            // The new stream starts at position 0, so one read copies the whole assembled file.
            header.Read( tmp, 0, tmp.Length );

            return tmp;
         }
      }

      /// <summary>
      /// Decodes the assembled JPEG with the WPF decoder and returns its first frame, or null when
      /// the frame carries no image.
      /// </summary>
      public BitmapSource Image
      {
         get
         {
            if ( ImageData == null )
               return null;

            JPGStream header = InitializeTables();
            // PreservePixelFormat keeps the pixel format as stored instead of converting it.
            JpegBitmapDecoder decoder = new JpegBitmapDecoder( header, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default );
            BitmapSource m_image = decoder.Frames[ 0 ];

            return m_image;
         }
      }

      /// <summary>
      /// Reads the image parameters from the body prefix and derives the scale factor. It returns a
      /// stream that joins the matching header, the body and the footer.
      /// </summary>
      private JPGStream InitializeTables()
      {
         // The first four body bytes are two 16-bit dimensions.
         UInt16 imageWidth = BitConverter.ToUInt16( ImageData, 0 );
         UInt16 imageHeight = BitConverter.ToUInt16( ImageData, 2 );

         // Byte 4 is the quality setting, 0 to 255 as stored.
         byte tmp = ImageData[ 4 ];
         float imageQuality = (float)tmp;

         short scale_factor;

         // Maps quality to a scale factor clamped to 0–127. Quality 0 gives 127; 25 gives 1600/25
         // + 0.5 = 64; 75 gives 16*25/25 + 0.5 = 16; 10 gives 160, clamped to 127; 100 gives 0.5,
         // truncated to 0.
         if ( imageQuality < 1 )
            scale_factor = 127;
         else if ( imageQuality < 50 )
            scale_factor = (Int16)((1600f / imageQuality) + 0.5f);
         else
            scale_factor = (Int16)((16f * (100f - imageQuality) / 25f) + 0.5f);

         // Qualities above 100 make the second formula negative. For example, 255 gives -98, which
         // the lower clamp turns into 0.
         if ( scale_factor > 127 )
            scale_factor = 127;

         if ( scale_factor < 0 )
            scale_factor = 0;

         // The cache is read under the lock so the five static fields are compared as one
         // consistent set.
         bool cached = false;
         JPGStream stream = new JPGStream();

         lock ( m_frameLock )
         {
            if ( header != null && footer != null && width == imageWidth && height == imageHeight && quality == scale_factor )
            {
               stream.header = header;
               stream.footer = footer;
               cached = true;
            }
         }

         if ( !cached )
         {
            // Cache miss: builds fresh tables for these dimensions and this scale factor.
            header = JPGHeader.CreateJPGHeader( imageWidth, imageHeight, scale_factor, 0 );
            footer = JPGHeader.CreateJPGFooter();

            // Records the parameters of the new tables so the next frame with the same size and
            // quality takes the cached path.
            lock ( m_frameLock )
            {
               width = imageWidth;
               height = imageHeight;
               quality = scale_factor;
               stream.header = header;
               stream.footer = footer;
            }
         }

         // The whole body, prefix included, is handed over; JPGStream skips those five bytes
         // itself.
         stream.body = ImageData;

         return stream;
      }

      /// <summary>
      /// Parses a received packet: a mask byte, the session ID, a 24-bit frame number and a 32-bit
      /// time, then each section whose mask bit is set. Sections have no markers, so they must be
      /// read strictly in bit order 0x01, 0x02, 0x04, 0x08; a skipped read would misalign
      /// everything after it.
      /// </summary>
      public VideoFrame( byte[] data )
      {
         Stream m_ms = new MemoryStream( data );

         // Bit 0x01 means counts, 0x02 targets, 0x04 image and 0x08 extended data; no other bit is
         // tested here.
         byte mask = GetByte( m_ms );
         SessionID = GetByte( m_ms );
         Frame = GetUInt24( m_ms );
         Time = GetUInt( m_ms );

         if ( (mask & 0x01) != 0 )
         {
            // Each value is rebuilt from four bytes in BitConverter's platform byte order,
            // matching how Serialize writes them.
            byte count = GetByte( m_ms );
            Counts = new List<uint>();
            for ( int i = 0; i < count; i++ )
            {
               byte[] tmp = new byte[ 4 ];
               for ( int j = 0; j < 4; j++ )
               {
                  tmp[ j ] = GetByte( m_ms );
               }
               Counts.Add( BitConverter.ToUInt32( tmp, 0 ) );
            }
         }

         if ( (mask & 0x02) != 0 )
         {
            // The count is read as a signed short and reinterpreted, so up to 65535 targets are
            // accepted.
            UInt16 count = (UInt16)GetShort( m_ms );
            Targets = new List<VideoTarget>();
            for ( int i = 0; i < count; i++ )
            {
               // Each target is read as status, ID, X, Y: seven bytes in total.
               byte status = GetByte( m_ms );
               UInt16 id = (UInt16)GetShort( m_ms );
               Int16 x = GetShort( m_ms );
               Int16 y = GetShort( m_ms );
               Targets.Add( new VideoTarget( status, id, x, y ) );
            }
         }

         if ( (mask & 0x04) != 0 )
         {
            // The length covers the whole image body, prefix included. Stream.Read may return
            // fewer bytes when the data runs out, which leaves the rest of the array zero.
            UInt16 length = (UInt16)GetShort( m_ms );

            ImageData = new byte[ length ];

            m_ms.Read( ImageData, 0, length );
         }

         if ( (mask & 0x08) != 0 )
         {
            // A second mask byte selects the sub-sections. They are read in bit order: 0x01 and
            // 0x02 together, then 0x04, 0x08, 0x10, 0x20 and 0x40.
            ExtendedData = new VideoExtendedData();

            byte errors = GetByte( m_ms );

            // Bits 0x01 (path map) and 0x02 (init map) share one header: ID, X, Y and a single
            // size byte.
            if ( (errors & 0x01) != 0 || (errors & 0x02) != 0 )
            {
               byte id = GetByte( m_ms );
               PathMapData map = new PathMapData( id );
               map.X = GetShort( m_ms );
               map.Y = GetShort( m_ms );
               map.Width = GetByte( m_ms );
               // Maps are square, so only one dimension is sent; a width of 20 means 400 bytes per
               // map.
               map.Height = map.Width;

               // Both max values come before both map arrays, so the reads must stay in this
               // order.
               if ( (errors & 0x01) != 0 )
                  map.PathFmax = GetByte( m_ms );

               if ( (errors & 0x02) != 0 )
                  map.InitNFmax = GetByte( m_ms );

               if ( (errors & 0x01) != 0 )
               {
                  byte[] newMap = new byte[ map.Width * map.Height ];
                  for ( int i = 0; i < newMap.Length; i++ )
                  {
                     newMap[ i ] = GetByte( m_ms );
                  }
                  map.PathMap = newMap;
               }

               if ( (errors & 0x02) != 0 )
               {
                  byte[] newMap = new byte[ map.Width * map.Height ];
                  for ( int i = 0; i < newMap.Length; i++ )
                  {
                     newMap[ i ] = GetByte( m_ms );
                  }
                  map.InitNMap = newMap;
               }

               ExtendedData.PathMap = map;
            }
            // A unit information block followed by a flash table, read in the same order Serialize
            // writes them.
            if ( (errors & 0x04) != 0 )
            {
               byte id = GetByte( m_ms );
               // Only 0x01 counts as master; Serialize writes 1 or 2.
               bool master = GetByte( m_ms ) == 0x01;
               Int16 x = GetShort( m_ms );
               Int16 y = GetShort( m_ms );
               Int16 max = GetShort( m_ms );
               Int16 typ = GetShort( m_ms );

               String build = ((UInt16)GetShort( m_ms )).ToString();
               build += ".";
               build += GetByte( m_ms ).ToString();
               build += ".";
               build += GetUShort( m_ms ).ToString();

               build += ".";
               build += GetUShort( m_ms ).ToString();

               byte board = GetByte( m_ms );
               UInt16 hardware = GetUShort( m_ms );

               // The safe image version has three fields: two bytes and a 16-bit value.
               String safe = "";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetUShort( m_ms ).ToString();

               byte dsp = GetByte( m_ms );

               ExtendedData.UnitInfo = new VideoExtendedData.UnitInformation( id, master, x, y, max, typ, build, safe, board, hardware, dsp );

               // This is the byte length of the entry list that follows, not an entry count.
               UInt16 count = GetUShort( m_ms );

               // The table is created only once, so when both 0x04 and 0x40 are present their
               // entries merge into the same table.
               if ( ExtendedData.FlashTable == null )
                  ExtendedData.FlashTable = new BlackfinFlashTable();

               int read = 0;
               // Each entry costs 4 header bytes plus its data. With a length of 10, a first entry
               // of size 2 consumes 6 bytes, and a second of size 0 brings read to 10, which ends
               // the loop.
               while ( read < count )
               {
                  UInt16 keyid = GetUShort( m_ms );
                  UInt16 keysize = GetUShort( m_ms );

                  byte[] keydata = new byte[ keysize ];
                  m_ms.Read( keydata, 0, keysize );

                  ExtendedData.FlashTable.UpdateEntry( keyid, keysize, keydata );

                  read += keysize + 4;
               }

               // When the table lacks key 0x0001, adds it with the unit ID as a two-byte value,
               // the size that entry declares.
               if ( ExtendedData.FlashTable.FindFlashEntry( 0x0001 ) == null )
               {
                  byte[] tmp = new byte[ 2 ];

                  tmp = BitConverter.GetBytes( id );

                  ExtendedData.FlashTable.AddEntry( 0x0001, 0x0002, tmp );
               }
            }
            // Error block: a unit ID followed by a 32-bit state.
            if ( (errors & 0x08) != 0 )
            {
               byte id = GetByte( m_ms );
               UInt32 state = GetUInt( m_ms );

               ExtendedData.Errors = new VideoExtendedData.ErrorInfo( id, state );
            }
            // The offset travels as signed minutes: 60 becomes one hour and -300 becomes minus
            // five hours.
            if ( (errors & 0x10) != 0 )
            {
               Int16 utc = GetShort( m_ms );
               ExtendedData.UtcOffset = new TimeSpan( 0, utc, 0 );
            }
            // Calibration values arrive as a byte count followed by that many shorts. Only the
            // first two are kept, and only when at least two arrive.
            if ( (errors & 0x20) != 0 )
            {
               List<Int16> calib = new List<Int16>();
               byte count = GetByte( m_ms );
               for ( int i = 0; i < count; i++ )
               {
                  calib.Add( GetShort( m_ms ) );
               }

               String build = ((UInt16)GetShort( m_ms )).ToString();
               build += ".";
               build += GetByte( m_ms ).ToString();
               build += ".";
               build += GetUShort( m_ms ).ToString();

               build += ".";
               build += GetUShort( m_ms ).ToString();

               byte board = GetByte( m_ms );
               UInt16 hardware = GetUShort( m_ms );
               String safe = "";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetUShort( m_ms ).ToString();

               // UnitInfo built here carries only the version, board and hardware; ID, position
               // and coverage are zero. When bit 0x04 was also set, this replaces the UnitInfo
               // read there.
               ExtendedData.UnitInfo = new VideoExtendedData.UnitInformation( 0x00, false, 0, 0, 0, 0, build, safe, board, hardware, 0x00 );

               if ( calib.Count >= 2 )
                  ExtendedData.CalibrationParameters = new VideoExtendedData.ValidationCameraCalibrationParameters( calib[ 0 ], calib[ 1 ] );
            }
            // A unit version block plus a flash table. Calibration is then taken from the table's
            // video offsets rather than from the packet.
            if ( (errors & 0x40) != 0 )
            {
               String build = ((UInt16)GetShort( m_ms )).ToString();
               build += ".";
               build += GetByte( m_ms ).ToString();
               build += ".";
               build += GetUShort( m_ms ).ToString();

               build += ".";
               build += GetUShort( m_ms ).ToString();

               byte board = GetByte( m_ms );
               UInt16 hardware = GetUShort( m_ms );

               String safe = "";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetByte( m_ms ).ToString();
               safe += ".";
               safe += GetUShort( m_ms ).ToString();

               ExtendedData.UnitInfo = new VideoExtendedData.UnitInformation( 0x00, false, 0, 0, 0, 0, build, safe, board, hardware, 0x00 );

               UInt16 length = GetUShort( m_ms );
               int read = 0;

               if ( ExtendedData.FlashTable == null )
                  ExtendedData.FlashTable = new BlackfinFlashTable();

               // Same entry layout and length accounting as the 0x04 table.
               while ( read < length )
               {
                  BlackfinFlashEntry tmp = new BlackfinFlashEntry();
                  tmp.KeyID = GetUShort( m_ms );
                  tmp.KeySize = GetUShort( m_ms );
                  tmp.Data = new byte[ tmp.KeySize ];
                  m_ms.Read( tmp.Data, 0, tmp.KeySize );
                  read += 4 + tmp.KeySize;

                  ExtendedData.FlashTable.UpdateEntry( tmp.KeyID, tmp.KeySize, tmp.Data );
               }

               // Runs after all entries are merged, so the offsets reflect this packet's entries.
               ExtendedData.CalibrationParameters = new VideoExtendedData.ValidationCameraCalibrationParameters( ExtendedData.FlashTable.VideoOffsetX, ExtendedData.FlashTable.VideoOffsetY );
            }
         }
      }

      /// <summary>
      /// Returns the first dot-separated field of a build string as a number. A non-numeric first
      /// field makes UInt16.Parse throw.
      /// </summary>
      private UInt16 GetBuildType( String val )
      {
         String[] tmp = val.Split( '.' );
         return UInt16.Parse( tmp[ 0 ] );
      }

      /// <summary>
      /// Writes the frame in the layout the byte-array constructor reads: the fixed fields, then
      /// each non-null section in mask-bit order.
      /// </summary>
      public byte[] Serialize()
      {
         List<byte> m_serial = new List<byte>();
         // Starts with 0x10 already set; the constructor tests only bits 0x01 to 0x08.
         byte mask = 0x10;

         if ( Counts != null )
            mask |= 0x01;

         if ( Targets != null )
            mask |= 0x02;

         if ( ImageData != null )
            mask |= 0x04;

         if ( ExtendedData != null )
            mask |= 0x08;

         m_serial.Add( mask );
         m_serial.Add( SessionID );
         // Only the low three bytes of Frame are written, matching the 24-bit read.
         m_serial.Add( BitConverter.GetBytes( Frame )[ 0 ] );
         m_serial.Add( BitConverter.GetBytes( Frame )[ 1 ] );
         m_serial.Add( BitConverter.GetBytes( Frame )[ 2 ] );
         m_serial.Add( BitConverter.GetBytes( Time )[ 0 ] );
         m_serial.Add( BitConverter.GetBytes( Time )[ 1 ] );
         m_serial.Add( BitConverter.GetBytes( Time )[ 2 ] );
         m_serial.Add( BitConverter.GetBytes( Time )[ 3 ] );

         if ( Counts != null )
         {
            // The count is cast to a byte, so only the low 8 bits of the list size are written.
            m_serial.Add( (byte)Counts.Count );
            foreach ( uint ui in Counts )
            {
               for ( int i = 0; i < 4; i++ )
               {
                  m_serial.Add( BitConverter.GetBytes( ui )[ i ] );
               }
            }
         }

         if ( Targets != null )
         {
            m_serial.Add( BitConverter.GetBytes( (UInt16)Targets.Count )[ 0 ] );
            m_serial.Add( BitConverter.GetBytes( (UInt16)Targets.Count )[ 1 ] );
            foreach ( VideoTarget vt in Targets )
            {
               m_serial.Add( vt.Status );
               m_serial.AddRange( BitConverter.GetBytes( vt.ID ) );
               m_serial.AddRange( BitConverter.GetBytes( vt.X ) );
               m_serial.AddRange( BitConverter.GetBytes( vt.Y ) );
            }
         }

         if ( ImageData != null )
         {
            // A 16-bit length prefix followed by the raw body, prefix bytes included.
            m_serial.Add( BitConverter.GetBytes( (UInt16)ImageData.Length )[ 0 ] );
            m_serial.Add( BitConverter.GetBytes( (UInt16)ImageData.Length )[ 1 ] );
            m_serial.AddRange( ImageData );
         }

         if ( ExtendedData != null )
         {
            // These bits mirror the constructor's extended-data reads; each bit selects the block
            // the reader will expect.
            byte mask2 = 0x00;

            if ( ExtendedData.PathMap != null && ExtendedData.PathMap.PathMap != null )
               mask2 |= 0x01;

            if ( ExtendedData.PathMap != null && ExtendedData.PathMap.InitNMap != null )
               mask2 |= 0x02;

            if ( ExtendedData.Errors != null )
               mask2 |= 0x08;

            if ( ExtendedData.UnitInfo != null )
            {
               // Unit info and the flash table go out under 0x04 only when the build's first field
               // is not 47.
               if ( ExtendedData.FlashTable != null && GetBuildType( ExtendedData.UnitInfo.Build ) != 47 )
                  mask2 |= 0x04;
            }

            if ( ExtendedData.UtcOffset != null )
               mask2 |= 0x10;

            // Bits 0x20 and 0x40 exclude each other: a table with VideoAOI selects 0x40, otherwise
            // 0x20 is used.
            if ( ExtendedData.CalibrationParameters != null && (ExtendedData.FlashTable == null || ExtendedData.FlashTable.VideoAOI == null) )
               mask2 |= 0x20;

            if ( ExtendedData.CalibrationParameters != null && ExtendedData.FlashTable != null && ExtendedData.FlashTable.VideoAOI != null )
               mask2 |= 0x40;

            m_serial.Add( mask2 );

            // Path map fields follow the constructor's order: header, max values, then map arrays.
            if ( ExtendedData.PathMap != null )
            {
               m_serial.Add( ExtendedData.PathMap.ID );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.PathMap.X ) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.PathMap.Y ) );
               // Only the width is sent; the reader sets the height equal to it.
               m_serial.Add( (byte)ExtendedData.PathMap.Width );

               if ( ExtendedData.PathMap.PathMap != null )
                  m_serial.Add( ExtendedData.PathMap.PathFmax );

               if ( ExtendedData.PathMap.InitNMap != null )
                  m_serial.Add( ExtendedData.PathMap.InitNFmax );

               if ( ExtendedData.PathMap.PathMap != null )
                  m_serial.AddRange( ExtendedData.PathMap.PathMap );

               if ( ExtendedData.PathMap.InitNMap != null )
                  m_serial.AddRange( ExtendedData.PathMap.InitNMap );
            }
            if ( ExtendedData.UnitInfo != null && ExtendedData.FlashTable != null && GetBuildType( ExtendedData.UnitInfo.Build ) != 47 )
            {
               m_serial.Add( ExtendedData.UnitInfo.ID );
               // Master is written as 1 and non-master as 2; the reader treats only 1 as master.
               m_serial.Add( (byte)(ExtendedData.UnitInfo.Master ? 1 : 2) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.X ) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.Y ) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.MaxCoverage ) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.TypCoverage ) );
               String[] tmp = ExtendedData.UnitInfo.Build.Split( '.' );

               // A four-part build string produces seven bytes (16, 8, 16 and 16 bits). Any other
               // shape sends seven zero bytes so the layout stays aligned.
               if ( tmp.Length == 4 )
               {
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 0 ] ) ) );
                  m_serial.Add( Byte.Parse( tmp[ 1 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 2 ] ) ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 3 ] ) ) );
               }
               else
                  m_serial.AddRange( new byte[ 7 ] );

               m_serial.Add( ExtendedData.UnitInfo.Board );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.Hardware ) );

               String[] tmp2 = ExtendedData.UnitInfo.SafeImage.Split( '.' );

               // Three- and four-part safe strings both work because only the last three parts are
               // used. Any other shape sends four zero bytes to keep the length fixed.
               if ( tmp2.Length == 3 || tmp2.Length == 4 )
               {
                  m_serial.Add( Byte.Parse( tmp2[ tmp2.Length - 3 ] ) );
                  m_serial.Add( Byte.Parse( tmp2[ tmp2.Length - 2 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp2[ tmp2.Length - 1 ] ) ) );
               }
               else m_serial.AddRange( new byte[ 4 ] );

               m_serial.Add( ExtendedData.UnitInfo.DSP );

               // Reserves two bytes for the table's byte length and back-fills them once the
               // entries are written.
               int sizepos = m_serial.Count;
               m_serial.AddRange( BitConverter.GetBytes( (UInt16)0 ) );

               UInt16 read = 0;
               foreach ( BlackfinFlashEntry bfe in ExtendedData.FlashTable.FlashEntries )
               {
                  m_serial.AddRange( BitConverter.GetBytes( bfe.KeyID ) );
                  m_serial.AddRange( BitConverter.GetBytes( bfe.KeySize ) );
                  for ( int i = 0; i < bfe.KeySize; i++ )
                  {
                     m_serial.Add( bfe.Data[ i ] );
                  }
                  // Adds 4 header bytes plus the data per entry, the same sum the reader compares
                  // against.
                  read += (UInt16)(4 + bfe.KeySize);
               }

               m_serial[ sizepos ] = BitConverter.GetBytes( read )[ 0 ];
               m_serial[ sizepos + 1 ] = BitConverter.GetBytes( read )[ 1 ];
            }
            if ( ExtendedData.Errors != null )
            {
               m_serial.Add( ExtendedData.Errors.ID );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.Errors.ErrorState ) );
            }
            if ( ExtendedData.UtcOffset != null )
            {
               m_serial.AddRange( BitConverter.GetBytes( (Int16)ExtendedData.UtcOffset.Value.TotalMinutes ) );
            }
            if ( ExtendedData.CalibrationParameters != null && (ExtendedData.FlashTable == null || ExtendedData.FlashTable.VideoAOI == null) )
            {
               // A fixed count of two calibration values, which satisfies the reader's
               // at-least-two check.
               m_serial.Add( 0x02 );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.CalibrationParameters.X ) );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.CalibrationParameters.Y ) );

               // Requires UnitInfo whenever calibration is present, since its version fields
               // follow the calibration values.
               String[] tmp = ExtendedData.UnitInfo.Build.Split( '.' );

               if ( tmp.Length == 4 )
               {
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 0 ] ) ) );
                  m_serial.Add( Byte.Parse( tmp[ 1 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 2 ] ) ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 3 ] ) ) );
               }
               else
                  m_serial.AddRange( new byte[ 7 ] );

               m_serial.Add( ExtendedData.UnitInfo.Board );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.Hardware ) );

               tmp = ExtendedData.UnitInfo.SafeImage.Split( '.' );

               if ( tmp.Length == 3 || tmp.Length == 4 )
               {
                  m_serial.Add( Byte.Parse( tmp[ tmp.Length - 3 ] ) );
                  m_serial.Add( Byte.Parse( tmp[ tmp.Length - 2 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ tmp.Length - 1 ] ) ) );
               }
               else m_serial.AddRange( new byte[ 4 ] );
            }
            if ( ExtendedData.CalibrationParameters != null && ExtendedData.FlashTable != null && ExtendedData.FlashTable.VideoAOI != null )
            {
               // Writes the version block and then the flash table, the layout the 0x40 reader
               // expects. Calibration itself is not sent, because the reader derives it from the
               // table.
               String[] tmp = ExtendedData.UnitInfo.Build.Split( '.' );

               if ( tmp.Length == 4 )
               {
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 0 ] ) ) );
                  m_serial.Add( Byte.Parse( tmp[ 1 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 2 ] ) ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ 3 ] ) ) );
               }
               else
                  m_serial.AddRange( new byte[ 7 ] );

               m_serial.Add( ExtendedData.UnitInfo.Board );
               m_serial.AddRange( BitConverter.GetBytes( ExtendedData.UnitInfo.Hardware ) );

               tmp = ExtendedData.UnitInfo.SafeImage.Split( '.' );

               if ( tmp.Length == 3 || tmp.Length == 4 )
               {
                  m_serial.Add( Byte.Parse( tmp[ tmp.Length - 3 ] ) );
                  m_serial.Add( Byte.Parse( tmp[ tmp.Length - 2 ] ) );
                  m_serial.AddRange( BitConverter.GetBytes( UInt16.Parse( tmp[ tmp.Length - 1 ] ) ) );
               }
               else m_serial.AddRange( new byte[ 4 ] );

               int sizepos = m_serial.Count;
               m_serial.AddRange( BitConverter.GetBytes( (UInt16)0 ) );

               UInt16 read = 0;
               foreach ( BlackfinFlashEntry bfe in ExtendedData.FlashTable.FlashEntries )
               {
                  m_serial.AddRange( BitConverter.GetBytes( bfe.KeyID ) );
                  m_serial.AddRange( BitConverter.GetBytes( bfe.KeySize ) );
                  for ( int i = 0; i < bfe.KeySize; i++ )
                  {
                     m_serial.Add( bfe.Data[ i ] );
                  }
                  read += (UInt16)(4 + bfe.KeySize);
               }

               m_serial[ sizepos ] = BitConverter.GetBytes( read )[ 0 ];
               m_serial[ sizepos + 1 ] = BitConverter.GetBytes( read )[ 1 ];
            }
         }

         return m_serial.ToArray();
      }

      /// <summary>
      /// At the end of the stream ReadByte returns -1, which the cast turns into 0xFF.
      /// </summary>
      private static byte GetByte( Stream p )
      {
         return (byte)p.ReadByte();
      }

      /// <summary>
      /// Reads four bytes and combines them in BitConverter's platform byte order.
      /// </summary>
      private static UInt32 GetUInt( Stream p )
      {
         byte[] m_temp = new byte[ 4 ];

         for ( int i = 0; i < 4; i++ )
         {
            m_temp[ i ] = (byte)p.ReadByte();
         }

         return BitConverter.ToUInt32( m_temp, 0 );
      }

      /// <summary>
      /// The fourth buffer byte stays zero, so the result ranges from 0 to 0xFFFFFF.
      /// </summary>
      private static UInt32 GetUInt24( Stream p )
      {
         byte[] m_temp = new byte[ 4 ];

         for ( int i = 0; i < 3; i++ )
         {
            m_temp[ i ] = (byte)p.ReadByte();
         }

         return BitConverter.ToUInt32( m_temp, 0 );
      }

      private static Int16 GetShort( Stream p )
      {
         byte[] m_temp = new byte[ 2 ];

         for ( int i = 0; i < 2; i++ )
         {
            m_temp[ i ] = (byte)p.ReadByte();
         }

         return BitConverter.ToInt16( m_temp, 0 );
      }

      private static UInt16 GetUShort( Stream p )
      {
         byte[] m_temp = new byte[ 2 ];

         for ( int i = 0; i < 2; i++ )
         {
            m_temp[ i ] = (byte)p.ReadByte();
         }

         return BitConverter.ToUInt16( m_temp, 0 );
      }

      /// <summary>
      /// A read-only stream that presents the header, the image body without its five-byte prefix,
      /// and the footer as one contiguous JPEG, without copying them into one array.
      /// </summary>
      private class JPGStream : Stream
      {
         public byte[] header;
         public byte[] body;
         public byte[] footer;
         private long pointer;

         public override bool CanRead
         {
            // Reading is possible only after all three parts are assigned.
            get { return header != null && body != null && footer != null; }
         }

         public override bool CanSeek
         {
            get { return true; }
         }

         public override bool CanWrite
         {
            get { return false; }
         }

         public override void Flush()
         {
         }

         public override long Length
         {
            // The five dropped bytes are the width, height and quality prefix that
            // InitializeTables reads.
            get { return header.Length + body.Length - 5 + footer.Length; }
         }

         public override long Position
         {
            get { return pointer; }
            set
            {
               pointer = value;

               if ( pointer > Length )
                  throw new IndexOutOfRangeException();
            }
         }

         /// <summary>
         /// Copies byte by byte, choosing the source by position: the header first, then the body
         /// shifted by 5, then the footer. With a 600-byte header and a 1005-byte body, position
         /// 600 reads body[5] and position 1600 reads footer[0].
         /// </summary>
         public override int Read( byte[] buffer, int offset, int count )
         {
            int read = 0;

            while ( read < count )
            {
               if ( pointer >= Length )
                  return read;

               if ( pointer < header.Length )
                  buffer[ offset + read ] = header[ pointer ];
               else if ( pointer < header.Length + body.Length - 5 )
                  buffer[ offset + read ] = body[ pointer - header.Length + 5 ];
               else
               {
                  long index = pointer - header.Length - (body.Length - 5);
                  buffer[ offset + read ] = footer[ index ];
               }

               pointer++;
               read++;
            }

            // Returns the number of bytes copied if the end is reached, otherwise the full count.
            return count;
         }

         public override long Seek( long offset, SeekOrigin origin )
         {
            switch ( origin )
            {
               case SeekOrigin.Begin:
                  pointer = offset;
                  break;
               case SeekOrigin.Current:
                  pointer += offset;
                  break;
               case SeekOrigin.End:
                  // End subtracts the offset from Length, so an offset of 2 lands two bytes before
                  // the end.
                  pointer = Length - offset;
                  break;
            }

            return pointer;
         }

         public override void SetLength( long value )
         {
            throw new NotSupportedException();
         }

         public override void Write( byte[] buffer, int offset, int count )
         {
            throw new NotSupportedException();
         }
      }

      /// <summary>
      /// Container for the optional extended sub-sections. Each property stays null unless its
      /// block was parsed or assigned, and Serialize checks these nulls to choose which blocks to
      /// write.
      /// </summary>
      internal class VideoExtendedData
      {
         private PathMapData _pathmap;
         private BlackfinFlashTable _table;
         private VideoExtendedData.UnitInformation _unitinfo;
         private VideoExtendedData.ErrorInfo _errors;
         /// <summary>
         /// Nullable, so an absent offset can be told apart from a zero offset.
         /// </summary>
         private TimeSpan? _utcoffset;
         private VideoExtendedData.ValidationCameraCalibrationParameters _calibration;

         public PathMapData PathMap
         {
            get { return _pathmap; }
            set { _pathmap = value; }
         }

         public BlackfinFlashTable FlashTable
         {
            get { return _table; }
            set { _table = value; }
         }

         public VideoExtendedData.UnitInformation UnitInfo
         {
            get { return _unitinfo; }
            set { _unitinfo = value; }
         }

         public VideoExtendedData.ErrorInfo Errors
         {
            get { return _errors; }
            set { _errors = value; }
         }

         public TimeSpan? UtcOffset
         {
            get { return _utcoffset; }
            set { _utcoffset = value; }
         }

         public VideoExtendedData.ValidationCameraCalibrationParameters CalibrationParameters
         {
            get { return _calibration; }
            set { _calibration = value; }
         }

         /// <summary>
         /// Two calibration values, taken from the packet under bit 0x20 or from the flash table's
         /// video offsets under 0x40.
         /// </summary>
         internal class ValidationCameraCalibrationParameters
         {
            public Int16 X { get; private set; }

            public Int16 Y { get; private set; }

            public ValidationCameraCalibrationParameters( Int16 x, Int16 y )
            {
               X = x;
               Y = y;
            }
         }

         /// <summary>
         /// The unit ID and 32-bit state read under extended bit 0x08.
         /// </summary>
         internal class ErrorInfo
         {
            public byte ID { get; private set; }

            public UInt32 ErrorState { get; private set; }

            public ErrorInfo( byte id, UInt32 state )
            {
               ID = id;
               ErrorState = state;
            }
         }

         /// <summary>
         /// Build and SafeImage are dot-joined strings that Serialize splits and parses back to
         /// bytes, so they must keep that numeric form.
         /// </summary>
         internal class UnitInformation
         {
            public byte ID { get; private set; }

            public bool Master { get; private set; }

            public Int16 X { get; private set; }

            public Int16 Y { get; private set; }

            public Int16 MaxCoverage { get; private set; }

            public Int16 TypCoverage { get; private set; }

            public String Build { get; private set; }

            public String SafeImage { get; private set; }

            public byte Board { get; private set; }

            public UInt16 Hardware { get; private set; }

            public byte DSP { get; private set; }

            public UnitInformation( byte id, bool master, Int16 x, Int16 y, Int16 max, Int16 typ, String build, String safe, byte board, UInt16 hardware, byte dsp )
            {
               ID = id;
               Master = master;
               X = x;
               Y = y;
               MaxCoverage = max;
               TypCoverage = typ;
               Build = build;
               SafeImage = safe;
               Board = board;
               Hardware = hardware;
               DSP = dsp;
            }
         }
      }

      /// <summary>
      /// One target entry; its four values take seven bytes on the wire.
      /// </summary>
      internal class VideoTarget
      {
         public byte Status { get; private set; }

         public UInt16 ID { get; private set; }

         public Int16 X { get; private set; }

         public Int16 Y { get; private set; }

         public VideoTarget( byte status, UInt16 id, Int16 x, Int16 y )
         {
            Status = status;
            ID = id;
            X = x;
            Y = y;
         }
      }
   }
}
