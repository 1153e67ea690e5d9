// Stand-in for the AviFile wrapper of Windows' avifil32 (Video for Windows), which Mono lacks:
// it writes the AVI file itself, frames as uncompressed 24-bit DIBs and the WAV's PCM data as they are.
namespace AviFile
{
	using System;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Text;

	public class AviManager
	{
		// The headers are written last, at Close, into this room before the 'movi' list.
		private const int HeaderSize = 1024;

		private FileStream file;
		private BinaryWriter writer;
		private BinaryWriter index = new BinaryWriter(new MemoryStream());
		private VideoStream video;
		private byte[] audioFormat;
		private int audioBytes;
		private int audioStartFrame;

		/// <summary>Creates a new AVI file (opening an existing one is not supported).</summary>
		public AviManager(string fileName, bool open)
		{
			// open is ignored and the file is always created anew, whereas the AviFile library
			// opens the existing file when open is true.
			file = new FileStream(fileName, FileMode.Create);
			writer = new BinaryWriter(file);
			file.Position = HeaderSize + 12;
		}

		/// <summary>A video stream of width x height; no codec is asked for: frames are stored as 24-bit DIBs.</summary>
		public VideoStream AddVideoStream(bool isCompressed, double frameRate, int frameSize, int width, int height, PixelFormat format)
		{
			// isCompressed, frameSize and format are unused here, whereas in the AviFile library
			// true for isCompressed has the user choose a compressor.
			video = new VideoStream(this, frameRate, width, height);
			return video;
		}

		/// <summary>Adds the PCM data of a WAV file as an audio stream starting with the given video frame.</summary>
		public void AddAudioStream(string waveFileName, int startAtFrameIndex)
		{
			using (BinaryReader wave = new BinaryReader(File.OpenRead(waveFileName)))
			{
				if (Encoding.ASCII.GetString(wave.ReadBytes(12), 8, 4) != "WAVE")
					throw new InvalidDataException("Not a WAV file.");

				string id;
				while ((id = Encoding.ASCII.GetString(wave.ReadBytes(4))) != "data")
				{
					int size = wave.ReadInt32();
					if (id == "fmt ")
						audioFormat = wave.ReadBytes(size);
					else
						wave.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
				}

				byte[] samples = wave.ReadBytes(wave.ReadInt32());
				audioBytes = samples.Length;
				audioStartFrame = startAtFrameIndex;
				WriteChunk("01wb", samples);
			}
		}

		/// <summary>Writes the index and the headers, with sizes and frame count, and closes the file.</summary>
		public void Close()
		{
			long moviEnd = file.Position;
			writer.Write(FourCC("idx1"));
			byte[] entries = ((MemoryStream)index.BaseStream).ToArray();
			writer.Write(entries.Length);
			writer.Write(entries);
			long end = file.Position;

			int frameBytes = video.stride * video.height;
			MemoryStream hdrl = new MemoryStream();
			BinaryWriter header = new BinaryWriter(hdrl);
			header.Write(FourCC("avih"));
			header.Write(56);
			header.Write((int)(1000000 / video.frameRate));
			header.Write(0);
			header.Write(0);
			header.Write(0x10); // AVIF_HASINDEX
			header.Write(video.frameCount);
			header.Write(0);
			header.Write(audioFormat == null ? 1 : 2);
			header.Write(frameBytes);
			header.Write(video.width);
			header.Write(video.height);
			header.Write(new byte[16]);

			BinaryWriter bitmapInfo = new BinaryWriter(new MemoryStream());
			bitmapInfo.Write(40);
			bitmapInfo.Write(video.width);
			bitmapInfo.Write(video.height);
			bitmapInfo.Write((short)1);
			bitmapInfo.Write((short)24);
			bitmapInfo.Write(0);
			bitmapInfo.Write(frameBytes);
			bitmapInfo.Write(new byte[16]);
			WriteStreamList(header, "vids", "DIB ", 1000, (int)Math.Round(video.frameRate * 1000), 0, video.frameCount, frameBytes, 0,
				((MemoryStream)bitmapInfo.BaseStream).ToArray(), video.width, video.height);

			if (audioFormat != null)
			{
				short blockAlign = BitConverter.ToInt16(audioFormat, 12);
				int bytesPerSecond = BitConverter.ToInt32(audioFormat, 8);
				WriteStreamList(header, "auds", "\0\0\0\0", blockAlign, bytesPerSecond, (int)(audioStartFrame / video.frameRate * bytesPerSecond / blockAlign), audioBytes / blockAlign, audioBytes, blockAlign,
					audioFormat, 0, 0);
			}

			file.Position = 0;
			writer.Write(FourCC("RIFF"));
			writer.Write((int)(end - 8));
			writer.Write(FourCC("AVI "));
			writer.Write(FourCC("LIST"));
			writer.Write((int)hdrl.Length + 4);
			writer.Write(FourCC("hdrl"));
			hdrl.WriteTo(file);
			writer.Write(FourCC("JUNK"));
			writer.Write((int)(HeaderSize - file.Position - 4));
			file.Position = HeaderSize;
			writer.Write(FourCC("LIST"));
			writer.Write((int)(moviEnd - HeaderSize - 8));
			writer.Write(FourCC("movi"));
			writer.Close();
		}

		// Appends a chunk to the 'movi' list and its entry, a key frame, to the index.
		internal void WriteChunk(string id, byte[] data)
		{
			index.Write(FourCC(id));
			index.Write(0x10); // AVIIF_KEYFRAME
			index.Write((int)(file.Position - HeaderSize - 8));
			index.Write(data.Length);

			writer.Write(FourCC(id));
			writer.Write(data.Length);
			writer.Write(data);
			if (data.Length % 2 == 1)
				writer.Write((byte)0);
		}

		private static void WriteStreamList(BinaryWriter header, string type, string handler, int scale, int rate, int start, int length, int bufferSize, int sampleSize, byte[] format, int width, int height)
		{
			header.Write(FourCC("LIST"));
			header.Write(4 + 64 + 8 + format.Length);
			header.Write(FourCC("strl"));
			header.Write(FourCC("strh"));
			header.Write(56);
			header.Write(FourCC(type));
			header.Write(FourCC(handler));
			header.Write(0);
			header.Write(0);
			header.Write(0);
			header.Write(scale);
			header.Write(rate);
			header.Write(start);
			header.Write(length);
			header.Write(bufferSize);
			header.Write(-1);
			header.Write(sampleSize);
			header.Write((short)0);
			header.Write((short)0);
			header.Write((short)width);
			header.Write((short)height);
			header.Write(FourCC("strf"));
			header.Write(format.Length);
			header.Write(format);
		}

		private static byte[] FourCC(string id)
		{
			return Encoding.ASCII.GetBytes(id);
		}
	}
}
