namespace MNGj
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Reads an MNG animation: the MHDR header, then a frame a call from its embedded PNG datastreams.
	/// </summary>
	public class MNGStream
	{
		private static readonly byte[] MNGSignature = { 0x8A, 0x4D, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
		private static readonly byte[] PNGSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		private Stream stream;

		/// <summary>Ticks per second of the MHDR: one tick a frame.</summary>
		public double FrameRate { get; private set; }

		public MNGStream(FileStream file)
		{
			stream = file;
			byte[] signature = new byte[8];
			if (!ReadFully(signature, 0, 8) || !signature.SequenceEqual(MNGSignature))
				throw new InvalidDataException("Not an MNG file: wrong signature.");

			string type;
			byte[] header = ReadChunk(out type);
			// Chunks keep their 8-byte length and type and their 4-byte CRC, so the 12 data bytes
			// up to ticks per second need 24 in all.
			if (type != "MHDR" || header.Length < 12 + 12)
				throw new InvalidDataException("Not an MNG file: no MHDR chunk.");

			// MHDR data: frame width, frame height, ticks per second, ...
			FrameRate = ReadUInt32(header, 8 + 8);
		}

		/// <summary>The next embedded PNG as a Bitmap; null at MEND or at the end of the file.</summary>
		public Image GetNextFrame()
		{
			MemoryStream png = null;
			string type;
			byte[] chunk;

			// A PNG left unfinished at MEND or at the end of the file is dropped.
			while ((chunk = ReadChunk(out type)) != null && type != "MEND")
			{
				if (type == "IHDR")
				{
					// Each IHDR starts a fresh PNG, dropping any unfinished one.
					png = new MemoryStream();
					png.Write(PNGSignature, 0, 8);
				}

				// Chunks outside an image (TERM, FRAM, BACK, ...) are skipped.
				if (png == null)
					continue;

				// MNG chunks share the PNG chunk layout, so whole chunks, CRC included, copy over
				// as they are.
				png.Write(chunk, 0, chunk.Length);

				if (type == "IEND")
				{
					png.Position = 0;
					using (png)
					using (Image image = Image.FromStream(png))
						return new Bitmap(image);
				}
			}

			return null;
		}

		// One whole chunk (length, type, data, CRC); null at the end of the file.
		private byte[] ReadChunk(out string type)
		{
			type = null;
			byte[] chunk = new byte[8];
			if (!ReadFully(chunk, 0, 8))
				return null;

			int length = (int)ReadUInt32(chunk, 0);
			Array.Resize(ref chunk, 8 + length + 4);
			if (!ReadFully(chunk, 8, length + 4))
				throw new EndOfStreamException("The MNG file ends inside a chunk.");

			type = Encoding.ASCII.GetString(chunk, 4, 4);
			return chunk;
		}

		private bool ReadFully(byte[] buffer, int offset, int count)
		{
			int read;
			// Read may return fewer bytes than asked; zero means end of stream.
			while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0)
			{
				offset += read;
				count -= read;
			}
			return count == 0;
		}

		private static uint ReadUInt32(byte[] buffer, int offset)
		{
			// Big-endian: 00 00 01 2C gives 300.
			return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
		}
	}
}
