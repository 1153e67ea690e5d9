// Stand-in for the AviFile wrapper of Windows' avifil32 (Video for Windows), which Mono lacks:
// a video stream of its AviManager, each frame stored as an uncompressed 24-bit DIB.
namespace AviFile
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Runtime.InteropServices;

	public class VideoStream
	{
		private AviManager manager;
		internal double frameRate;
		internal int width;
		internal int height;
		internal int stride;
		internal int frameCount;

		internal VideoStream(AviManager manager, double frameRate, int width, int height)
		{
			this.manager = manager;
			this.frameRate = frameRate;
			this.width = width;
			this.height = height;
			stride = (width * 3 + 3) & ~3;
		}

		/// <summary>Appends a frame, drawn at the stream's size whatever the bitmap's pixel format.</summary>
		public void AddFrame(Bitmap frame)
		{
			using (Bitmap dib = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				using (Graphics graphics = Graphics.FromImage(dib))
					graphics.DrawImage(frame, 0, 0, width, height);

				// A DIB holds its rows bottom-up.
				BitmapData data = dib.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				byte[] pixels = new byte[stride * height];
				for (int y = 0; y < height; y++)
					Marshal.Copy(data.Scan0 + (height - 1 - y) * data.Stride, pixels, y * stride, stride);
				dib.UnlockBits(data);

				manager.WriteChunk("00db", pixels);
				frameCount++;
			}
		}
	}
}
