using System;
using System.IO;
using System.Text;

namespace ZalvaTro.Download.Cache
{
	public class TextStrategy : BaseStrategy
	{
		public TextStrategy()
		{
		}

		public override Object LoadFromStream(Stream stream)
		{
			using (var reader = GetReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public String Text(out Int32 version)
		{
			lock (_lock)
			{
				version = Version;
				return Text();
			}
		}

		public String Text()
		{
			return (String)Content;
		}

		/// <summary>
		/// Detection order is UTF-16, then StreamReader's BOM detection, then a UTF-8 byte scan,
		/// then a check for high Latin bytes, then the system default.
		/// </summary>
		public static StreamReader GetReader(Stream urlStream)
		{
			StreamReader reader = null;
			// First determine UTF-16 (BOM FFFE or FEFF) as UTF-16 by checking first byte for a '0'
			if (urlStream.CanSeek && urlStream.Length > 1)
			{
				// A zero second byte is taken as UTF-16 little-endian, as in ASCII text encoded as
				// UTF-16.
				urlStream.Position = 1;
				ushort read = (ushort)urlStream.ReadByte();
				urlStream.Position = 0;
				if (read == 0x00)
				{
					reader = new StreamReader(urlStream, Encoding.Unicode);
				}
			}
			// From this part below, fallback is on this part
			if (reader == null)
			{
				bool potentialLatin1 = false;

				// Next try using StreamReader to detect the encoding
				reader = new StreamReader(urlStream, true);
				// StreamReader reports UTF-8 before it reads anything, so this branch runs for
				// every stream that is not UTF-16, and the copy below holds the whole stream from
				// its current position.
				if (reader.CurrentEncoding == Encoding.UTF8)
				{
					MemoryStream ms = new MemoryStream();
					urlStream.CopyTo(ms);
					var length = ms.Length;
					ms.Position = 0;
					//
					// Detect true UTF8 encoding with BOM. 
					//
					bool isUTF8 = false;
					if (length >= 3)
					{
						isUTF8 = true;
						byte[] utf8BOM = new byte[] { 0xEF, 0xBB, 0xBF };
						while (ms.Position < utf8BOM.Length && isUTF8)
						{
							// The index is taken before ReadByte advances Position, so each byte is
							// compared with the BOM entry at its own offset. The
							// scan below covers the usual UTF-8 case.
							int index = (int)ms.Position;
							isUTF8 = (byte)ms.ReadByte() == utf8BOM[index];
						}
					}
					if (!isUTF8)
					{
						//
						// Check characters defined by UTF-8.
						// See "The Unicode Standard - Version 6.3." page 123 ("Table 3-7 Well-Formed UTF-8 Byte Sequences")
						ms.Position = 0;
						// Only the first 1000 bytes are scanned, and one lead byte followed by a
						// continuation byte is enough to choose UTF-8.
						while (!isUTF8 && ms.Position < Math.Min(1000, length))
						{
							//					
							// Specific to be loose: First check if byte is the first char
							// in a UTF8 encode, so an expected following byte is the
							// second char (65 chars according to UTF, exluding the first
							// char so 191-128, 127 = 32+16+8+4+2+1).
							//
							// Example of accepted:
							//		Ė sequence because Ė is defined to be ["\xC4", "\x96"]
							//		With Ė == "\xC4\x96", or rather "U+0116 LATIN CAPITAL LETTER E WITH DOT ABOVE"
							//
							if ((((byte)ms.ReadByte() & 0xC0) == 0xC0) && ms.Position < length)
							{
								isUTF8 = ((byte)ms.ReadByte() & 0x80) == 0x80;
							}
						}
						//
						// If not UTF8: Is well formed ISO-8081-15 latin-1?
						// Otherwise default to windows default
						//
						if (!isUTF8)
						{
							ms.Position = 0;
							while (ms.Position < length)
							{
								//
								// Example of very suspicious latin-1 chars (common in Danish text)
								// to determine if we are dealing with "latin-1".
								//
								// Di\xf0rrholaey in Faroe Islands, "U+00F0 LATIN SMALL LETTER ETH"
								// var define php str="Di\xf0rrholaey\n"
								//
								if (((byte)ms.ReadByte()) > 0x9F)
								{
									potentialLatin1 = true;
									break;
								}
							}
						}
					}

					//
					// To ensure lowest bandwidth only the healthy encoding
					// is used. I.e. read the stream without any encoding.
					//
					ms.Position = 0;
					// The detection reader is discarded, and a new reader reads from the buffered
					// copy at position 0.
					reader.Dispose();
					if (potentialLatin1)
					{
						Encoding enc = Encoding.GetEncoding("iso-8859-15");
						if (enc != null)
						{
							reader = new StreamReader(ms, enc);
						}
						else
						{
							Logging.Logger.DebugFormat("GetEncoding failed to get encoding, setting to default: {0}", Encoding.Default);
							reader = new StreamReader(ms, Encoding.Default);
						}
					}
					else
					{
						reader = new StreamReader(ms, isUTF8 ? Encoding.UTF8 : Encoding.Default);
					}
				}
			}

			if (Logging.IsDebugEnabled)
				Logging.Logger.Debug(String.Format("Text file encoding detected: {0}.", reader.CurrentEncoding));
			return reader;
		}
	}
}
