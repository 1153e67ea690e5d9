namespace MNG2AVI.Tests
{
	using System.Drawing;
	using System.IO;
	using MNGj;
	using Xunit;

	public class MNGStreamTests
	{
		[Fact]
		public void ReadsTheFramesInOrderSkipsChunksOutsideImagesAndStopsAtMEND()
		{
			using (FileStream file = File.OpenRead(TestFiles.Mng(Color.Red, Color.Lime, Color.Blue)))
			{
				MNGStream mng = new MNGStream(file);
				Assert.Equal(10d, mng.FrameRate);
				foreach (Color colour in new[] { Color.Red, Color.Lime, Color.Blue })
				{
					Bitmap frame = (Bitmap)mng.GetNextFrame();
					Assert.Equal(new Size(64, 48), frame.Size);
					Assert.Equal(colour.ToArgb(), frame.GetPixel(10, 10).ToArgb());
				}
				Assert.Null(mng.GetNextFrame());
			}
		}

		[Fact]
		public void RefusesAFileThatIsNotAnMNG()
		{
			string path = TestFiles.Wav(new byte[100]);
			using (FileStream file = File.OpenRead(path))
				Assert.Throws<InvalidDataException>(() => new MNGStream(file));
		}
	}
}
