namespace MNG2AVI.Tests
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using ELREVO;
	using Xunit;

	// The main window as the program builds it, shown on the X display, and its About box.
	public class MainFormTests
	{
		private static string Run(mainForm form, string button, string mng, string wav, string avi)
		{
			form.Controls["txtMNGFile"].Text = mng;
			form.Controls["txtWAVFile"].Text = wav;
			form.Controls["txtAVIFile"].Text = avi;
			((Button)form.Controls[button]).PerformClick();
			string[] log = form.Controls["txtLog"].Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			return log.Last();
		}

		[Fact]
		public void PlayShowsEachFrameAtTheFileRate()
		{
			using (mainForm form = new mainForm())
			{
				form.Show();
				Assert.Equal("BRIREREN's MNG2AVI v1.0", form.Text);

				Assert.Equal("End of playback", Run(form, "cmdPreview", TestFiles.Mng(Color.Red, Color.Lime, Color.Blue), "", ""));
				Assert.Equal("3", form.Controls["txtFrameCount"].Text);
				Assert.Equal("10", form.Controls["txtFPS"].Text);
				Bitmap shown = (Bitmap)((PictureBox)form.Controls["previewPanel"]).Image;
				Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(1, 1).ToArgb());
			}
		}

		[Fact]
		public void StartWritesEveryFrameAndTheSoundTrackIntoTheAvi()
		{
			byte[] samples = Enumerable.Range(0, 1001).Select(i => (byte)i).ToArray();
			string avi = Path.GetTempFileName();
			using (mainForm form = new mainForm())
			{
				form.Show();
				Assert.Equal("Process completed successfully.", Run(form, "cmdStart", TestFiles.Mng(Color.Red, Color.Lime, Color.Blue), TestFiles.Wav(samples), avi));
				Assert.Equal("3", form.Controls["txtFrameCount"].Text);
			}

			byte[] file = File.ReadAllBytes(avi);
			string text = Encoding.GetEncoding("ISO-8859-1").GetString(file);
			Func<string, int, int> field = (id, offset) => BitConverter.ToInt32(file, text.IndexOf(id, StringComparison.Ordinal) + offset);
			Assert.StartsWith("RIFF", text);
			Assert.Equal(file.Length - 8, field("RIFF", 4));
			Assert.Equal("AVI ", text.Substring(8, 4));
			Assert.Equal(new[] { 3, 2, 64, 48 }, new[] { field("avih", 8 + 16), field("avih", 8 + 24), field("avih", 8 + 32), field("avih", 8 + 36) });
			Assert.Equal(new[] { 1000, 10000, 3 }, new[] { field("vids", 20), field("vids", 24), field("vids", 32) });
			Assert.Equal(1001, field("auds", 32));
			Assert.Equal((3 + 1) * 16, field("idx1", 4));

			// The first frame, bottom-up BGR: red.
			int pixels = text.IndexOf("00db", StringComparison.Ordinal) + 8;
			Assert.Equal(new byte[] { 0, 0, 255 }, file.Skip(pixels).Take(3).ToArray());
			int audio = text.IndexOf("01wb", StringComparison.Ordinal);
			Assert.Equal(samples, file.Skip(audio + 8).Take(samples.Length).ToArray());
		}

		[Fact]
		public void StartResizesTheFramesWhenSetSizeIsOn()
		{
			string avi = Path.GetTempFileName();
			using (mainForm form = new mainForm())
			{
				form.Show();
				((CheckBox)form.Controls["chkSetSize"]).Checked = true;
				Assert.True(form.Controls["txtWidth"].Enabled);
				form.Controls["txtWidth"].Text = "32";
				form.Controls["txtHeight"].Text = "24";
				Assert.Equal("Process completed successfully.", Run(form, "cmdStart", TestFiles.Mng(Color.Red, Color.Lime), "", avi));
			}

			byte[] file = File.ReadAllBytes(avi);
			int avih = Encoding.ASCII.GetString(file).IndexOf("avih", StringComparison.Ordinal);
			Assert.Equal(new[] { 2, 1, 32, 24 }, new[] { 24, 32, 40, 44 }.Select(offset => BitConverter.ToInt32(file, avih + offset)));
		}

		[Fact]
		public void StartAndPlayLogTheirErrorsAndWriteNoAvi()
		{
			string mng = TestFiles.Mng(Color.Red);
			string avi = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
			using (mainForm form = new mainForm())
			{
				form.Show();
				Assert.Equal("ERROR! You must specify a valid MNG input file.", Run(form, "cmdStart", "", "", avi));
				Assert.Equal("ERROR! You must specify a valid MNG input file.", Run(form, "cmdStart", mng + ".missing", "", avi));
				Assert.Equal("ERROR! You must specify a valid AVI file for output.", Run(form, "cmdStart", mng, "", ""));
				Assert.Equal("ERROR! The specified WAV file does not exist.", Run(form, "cmdStart", mng, mng + ".wav", avi));
				Assert.Equal("ERROR! The specified MNG file has no frames.", Run(form, "cmdStart", TestFiles.Mng(), "", avi));
				((CheckBox)form.Controls["chkSetSize"]).Checked = true;
				Assert.Equal("ERROR! You must specify a valid width and height.", Run(form, "cmdStart", mng, "", avi));
				form.Controls["txtWidth"].Text = "0";
				form.Controls["txtHeight"].Text = "24";
				Assert.Equal("ERROR! You must specify a valid width and height.", Run(form, "cmdStart", mng, "", avi));
				Assert.Equal("ERROR! You must specify a valid MNG input file.", Run(form, "cmdPreview", "", "", ""));
				Assert.False(File.Exists(avi));
				Assert.True(form.Controls["cmdStart"].Enabled);
			}
		}

		[Fact]
		public void AboutBoxShowsTheNameAndVersion()
		{
			using (AboutBox aboutBox = new AboutBox())
			{
				Assert.Equal("BRIREREN's MNG2AVI", aboutBox.Controls["lblProduct"].Text);
				Assert.Equal("Version 1.0", aboutBox.Controls["lblVersion"].Text);
			}
		}
	}
}
