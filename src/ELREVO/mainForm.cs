/*
 * Converts an MNG animation into an AVI video, with an optional WAV audio track, and can also play
 * the MNG back in the preview box. Start checks the paths and the optional size, then reads frames
 * one at a time from an MNGStream over a FileStream. It can rescale each frame to 24-bit RGB,
 * appends it to a video stream from an AviManager, and then adds the audio and closes the file.
 * Both the conversion and playback loops run on the UI thread and call Application.DoEvents, so
 * Stop can set the shared StopConverting flag. EnableDisable toggles the controls and CanClose, so
 * each run calls it in pairs to return to the idle state.
 */
namespace ELREVO
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using AviFile;
	using MNGj;

	public class mainForm : Form
	{
		private IContainer components;
		private Button cmdStart;
		private Label txtFrameCount;
		private TextBox txtMNGFile;
		private Label label1;
		private Label label2;
		private TextBox txtWAVFile;
		private Button cmdOpenMNG;
		private Button cmdOpenWAV;
		private OpenFileDialog openFileDlg;
		private Button cmdSaveAVI;
		private Label label3;
		private TextBox txtAVIFile;
		private SaveFileDialog saveFileDlg;
		private Button cmdStop;
		private Label label4;
		private TextBox txtLog;
		private CheckBox chkPreview;
		private LinkLabel cmdAbout;
		private Label label5;
		private Label txtFPS;
		private PictureBox previewPanel;
		private Button cmdPreview;
		private CheckBox chkSetSize;
		private TextBox txtWidth;
		private TextBox txtHeight;
		private Label label6;
		private Label label7;

		/// <summary>
		/// Each Start or Play run reopens both of these, and the run closes inFile when its loop
		/// ends.
		/// </summary>
		private MNGStream MNGs;
		private FileStream inFile;
		private NumberFormatInfo numberFormat;

		/// <summary>
		/// FormClosing reads CanClose. A run clears StopConverting when it starts, and Stop sets
		/// it.
		/// </summary>
		private bool CanClose = true;
		private bool StopConverting = true;
		/// <summary>
		/// Every Start overwrites these, from the text boxes when Set size is checked and from the
		/// first frame otherwise.
		/// </summary>
		private int outputWidth = 704;
		private int outputHeight = 528;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.cmdStart = new Button();
			this.txtFrameCount = new Label();
			this.txtMNGFile = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.txtWAVFile = new TextBox();
			this.cmdOpenMNG = new Button();
			this.cmdOpenWAV = new Button();
			this.openFileDlg = new OpenFileDialog();
			this.cmdSaveAVI = new Button();
			this.label3 = new Label();
			this.txtAVIFile = new TextBox();
			this.saveFileDlg = new SaveFileDialog();
			this.cmdStop = new Button();
			this.label4 = new Label();
			this.txtLog = new TextBox();
			this.chkPreview = new CheckBox();
			this.cmdAbout = new LinkLabel();
			this.label5 = new Label();
			this.txtFPS = new Label();
			this.previewPanel = new PictureBox();
			this.cmdPreview = new Button();
			this.chkSetSize = new CheckBox();
			this.txtWidth = new TextBox();
			this.txtHeight = new TextBox();
			this.label6 = new Label();
			this.label7 = new Label();
			((ISupportInitialize)(this.previewPanel)).BeginInit();
			this.SuspendLayout();
			// 
			// cmdStart
			// 
			this.cmdStart.Location = new Point(12, 87);
			this.cmdStart.Name = "cmdStart";
			this.cmdStart.Size = new Size(75, 23);
			this.cmdStart.TabIndex = 0;
			this.cmdStart.Text = "Start";
			this.cmdStart.UseVisualStyleBackColor = true;
			this.cmdStart.Click += new EventHandler(this.cmdStart_Click);
			// 
			// txtFrameCount
			// 
			this.txtFrameCount.AutoSize = true;
			this.txtFrameCount.Location = new Point(246, 92);
			this.txtFrameCount.Name = "txtFrameCount";
			this.txtFrameCount.Size = new Size(13, 13);
			this.txtFrameCount.TabIndex = 2;
			this.txtFrameCount.Text = "0";
			// 
			// txtMNGFile
			// 
			this.txtMNGFile.Location = new Point(69, 9);
			this.txtMNGFile.Name = "txtMNGFile";
			this.txtMNGFile.Size = new Size(513, 20);
			this.txtMNGFile.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new Size(51, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "MNG file:";
			this.label1.TextAlign = ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 38);
			this.label2.Name = "label2";
			this.label2.Size = new Size(51, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "WAV file:";
			this.label2.TextAlign = ContentAlignment.TopRight;
			// 
			// txtWAVFile
			// 
			this.txtWAVFile.Location = new Point(69, 35);
			this.txtWAVFile.Name = "txtWAVFile";
			this.txtWAVFile.Size = new Size(513, 20);
			this.txtWAVFile.TabIndex = 5;
			// 
			// cmdOpenMNG
			// 
			this.cmdOpenMNG.Location = new Point(588, 7);
			this.cmdOpenMNG.Name = "cmdOpenMNG";
			this.cmdOpenMNG.Size = new Size(25, 23);
			this.cmdOpenMNG.TabIndex = 7;
			this.cmdOpenMNG.Text = "...";
			this.cmdOpenMNG.UseVisualStyleBackColor = true;
			this.cmdOpenMNG.Click += new EventHandler(this.cmdOpenMNG_Click);
			// 
			// cmdOpenWAV
			// 
			this.cmdOpenWAV.Location = new Point(588, 33);
			this.cmdOpenWAV.Name = "cmdOpenWAV";
			this.cmdOpenWAV.Size = new Size(25, 23);
			this.cmdOpenWAV.TabIndex = 8;
			this.cmdOpenWAV.Text = "...";
			this.cmdOpenWAV.UseVisualStyleBackColor = true;
			this.cmdOpenWAV.Click += new EventHandler(this.cmdOpenWAV_Click);
			// 
			// cmdSaveAVI
			// 
			this.cmdSaveAVI.Location = new Point(588, 59);
			this.cmdSaveAVI.Name = "cmdSaveAVI";
			this.cmdSaveAVI.Size = new Size(25, 23);
			this.cmdSaveAVI.TabIndex = 11;
			this.cmdSaveAVI.Text = "...";
			this.cmdSaveAVI.UseVisualStyleBackColor = true;
			this.cmdSaveAVI.Click += new EventHandler(this.cmdSaveAVI_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(20, 64);
			this.label3.Name = "label3";
			this.label3.Size = new Size(43, 13);
			this.label3.TabIndex = 10;
			this.label3.Text = "AVI file:";
			this.label3.TextAlign = ContentAlignment.TopRight;
			// 
			// txtAVIFile
			// 
			this.txtAVIFile.Location = new Point(69, 61);
			this.txtAVIFile.Name = "txtAVIFile";
			this.txtAVIFile.Size = new Size(513, 20);
			this.txtAVIFile.TabIndex = 9;
			// 
			// cmdStop
			// 
			this.cmdStop.Enabled = false;
			this.cmdStop.Location = new Point(93, 87);
			this.cmdStop.Name = "cmdStop";
			this.cmdStop.Size = new Size(75, 23);
			this.cmdStop.TabIndex = 12;
			this.cmdStop.Text = "Stop";
			this.cmdStop.UseVisualStyleBackColor = true;
			this.cmdStop.Click += new EventHandler(this.cmdStop_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(174, 92);
			this.label4.Name = "label4";
			this.label4.Size = new Size(66, 13);
			this.label4.TabIndex = 13;
			this.label4.Text = "Framecount:";
			this.label4.TextAlign = ContentAlignment.TopRight;
			// 
			// txtLog
			// 
			this.txtLog.BackColor = Color.White;
			this.txtLog.ForeColor = Color.Black;
			this.txtLog.Location = new Point(12, 116);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = ScrollBars.Vertical;
			this.txtLog.Size = new Size(347, 324);
			this.txtLog.TabIndex = 14;
			// 
			// chkPreview
			// 
			this.chkPreview.AutoSize = true;
			this.chkPreview.Location = new Point(520, 93);
			this.chkPreview.Name = "chkPreview";
			this.chkPreview.RightToLeft = RightToLeft.Yes;
			this.chkPreview.Size = new Size(93, 17);
			this.chkPreview.TabIndex = 15;
			this.chkPreview.Text = "Show preview";
			this.chkPreview.UseVisualStyleBackColor = true;
			// 
			// cmdAbout
			// 
			this.cmdAbout.AutoSize = true;
			this.cmdAbout.Location = new Point(569, 446);
			this.cmdAbout.Name = "cmdAbout";
			this.cmdAbout.Size = new Size(44, 13);
			this.cmdAbout.TabIndex = 16;
			this.cmdAbout.TabStop = true;
			this.cmdAbout.Text = "About...";
			this.cmdAbout.LinkClicked += new LinkLabelLinkClickedEventHandler(this.cmdAbout_LinkClicked);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(290, 92);
			this.label5.Name = "label5";
			this.label5.Size = new Size(30, 13);
			this.label5.TabIndex = 17;
			this.label5.Text = "FPS:";
			this.label5.TextAlign = ContentAlignment.TopRight;
			// 
			// txtFPS
			// 
			this.txtFPS.AutoSize = true;
			this.txtFPS.Location = new Point(327, 92);
			this.txtFPS.Name = "txtFPS";
			this.txtFPS.Size = new Size(13, 13);
			this.txtFPS.TabIndex = 18;
			this.txtFPS.Text = "0";
			// 
			// previewPanel
			// 
			this.previewPanel.BackColor = Color.Black;
			this.previewPanel.InitialImage = null;
			this.previewPanel.Location = new Point(365, 116);
			this.previewPanel.Name = "previewPanel";
			this.previewPanel.Size = new Size(248, 324);
			this.previewPanel.SizeMode = PictureBoxSizeMode.Zoom;
			this.previewPanel.TabIndex = 19;
			this.previewPanel.TabStop = false;
			// 
			// cmdPreview
			// 
			this.cmdPreview.Location = new Point(365, 87);
			this.cmdPreview.Name = "cmdPreview";
			this.cmdPreview.Size = new Size(75, 23);
			this.cmdPreview.TabIndex = 20;
			this.cmdPreview.Text = "Play";
			this.cmdPreview.UseVisualStyleBackColor = true;
			this.cmdPreview.Click += new EventHandler(this.cmdPreview_Click);
			// 
			// chkSetSize
			// 
			this.chkSetSize.AutoSize = true;
			this.chkSetSize.Location = new Point(12, 446);
			this.chkSetSize.Name = "chkSetSize";
			this.chkSetSize.Size = new Size(63, 17);
			this.chkSetSize.TabIndex = 21;
			this.chkSetSize.Text = "Set size";
			this.chkSetSize.UseVisualStyleBackColor = true;
			this.chkSetSize.CheckedChanged += new EventHandler(this.chkSetSize_CheckedChanged);
			// 
			// txtWidth
			// 
			this.txtWidth.Enabled = false;
			this.txtWidth.Location = new Point(99, 444);
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Size = new Size(49, 20);
			this.txtWidth.TabIndex = 22;
			// 
			// txtHeight
			// 
			this.txtHeight.Enabled = false;
			this.txtHeight.Location = new Point(174, 444);
			this.txtHeight.Name = "txtHeight";
			this.txtHeight.Size = new Size(49, 20);
			this.txtHeight.TabIndex = 23;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new Point(78, 447);
			this.label6.Name = "label6";
			this.label6.Size = new Size(15, 13);
			this.label6.TabIndex = 24;
			this.label6.Text = "w";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new Point(155, 447);
			this.label7.Name = "label7";
			this.label7.Size = new Size(13, 13);
			this.label7.TabIndex = 25;
			this.label7.Text = "h";
			// 
			// mainForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(625, 468);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.txtHeight);
			this.Controls.Add(this.txtWidth);
			this.Controls.Add(this.chkSetSize);
			this.Controls.Add(this.cmdPreview);
			this.Controls.Add(this.previewPanel);
			this.Controls.Add(this.txtFPS);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cmdAbout);
			this.Controls.Add(this.chkPreview);
			this.Controls.Add(this.txtLog);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cmdStop);
			this.Controls.Add(this.cmdSaveAVI);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtAVIFile);
			this.Controls.Add(this.cmdOpenWAV);
			this.Controls.Add(this.cmdOpenMNG);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtWAVFile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtMNGFile);
			this.Controls.Add(this.txtFrameCount);
			this.Controls.Add(this.cmdStart);
			this.MaximizeBox = false;
			this.Name = "mainForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "BRIREREN's MNG2AVI";
			this.FormClosing += new FormClosingEventHandler(this.mainForm_FormClosing);
			((ISupportInitialize)(this.previewPanel)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public mainForm()
		{
			InitializeComponent();

			openFileDlg.CheckFileExists = true;
			openFileDlg.InitialDirectory = Application.StartupPath;
			openFileDlg.ValidateNames = true;

			saveFileDlg.CheckFileExists = false;
			saveFileDlg.AddExtension = true;
			saveFileDlg.DefaultExt = "avi";
			saveFileDlg.Filter = "AVI Files (*.avi)|*.avi";
			saveFileDlg.InitialDirectory = Application.StartupPath;
			saveFileDlg.OverwritePrompt = true;
			saveFileDlg.ValidateNames = true;
			saveFileDlg.Title = "Choose AVI output file...";

			// The current culture's NumberFormat is read-only, so a clone is changed instead; it
			// shows the FPS with two decimals.
			numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			numberFormat.NumberDecimalDigits = 2;

			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			this.Text = this.Text + " v" + version.Major.ToString() + "." + version.Minor.ToString();
		}

		private void WriteMsg(string textMsg)
		{
			txtLog.AppendText(textMsg + "\r\n");
		}

		/// <summary>
		/// Every control is inverted rather than set, so a second call restores the state. The
		/// width and height boxes stay editable only when Set size is both checked and enabled,
		/// which locks them during a run.
		/// </summary>
		private void EnableDisable()
		{
			CanClose = !CanClose;
			cmdStart.Enabled = !cmdStart.Enabled;
			txtAVIFile.Enabled = !txtAVIFile.Enabled;
			txtMNGFile.Enabled = !txtMNGFile.Enabled;
			txtWAVFile.Enabled = !txtWAVFile.Enabled;
			cmdAbout.Enabled = !cmdAbout.Enabled;
			cmdOpenMNG.Enabled = !cmdOpenMNG.Enabled;
			cmdOpenWAV.Enabled = !cmdOpenWAV.Enabled;
			cmdSaveAVI.Enabled = !cmdSaveAVI.Enabled;
			cmdStop.Enabled = !cmdStop.Enabled;
			cmdPreview.Enabled = !cmdPreview.Enabled;
			chkSetSize.Enabled = !chkSetSize.Enabled;
			txtWidth.Enabled = chkSetSize.Checked && chkSetSize.Enabled;
			txtHeight.Enabled = chkSetSize.Checked && chkSetSize.Enabled;
		}

		public bool ThumbnailCallback()
		{
			return false;
		}

		private void cmdStart_Click(object sender, EventArgs e)
		{
			EnableDisable();
			StopConverting = false;

			DateTime startTime = DateTime.Now;
			TimeSpan elapsed = new TimeSpan(0);

			if (txtMNGFile.Text.Length > 0 && File.Exists(txtMNGFile.Text))
			{
				if (txtAVIFile.Text.Length > 0)
				{
					// An empty WAV path means no audio, but a non-empty one must exist. With Set
					// size checked, both boxes must parse to integers of at least 1, and TryParse
					// writes them straight into outputWidth and outputHeight.
					if (txtWAVFile.Text.Length > 0 && !File.Exists(txtWAVFile.Text))
					{
						WriteMsg("ERROR! The specified WAV file does not exist.");
					}
					else if (chkSetSize.Checked && (!int.TryParse(txtWidth.Text, out outputWidth) || !int.TryParse(txtHeight.Text, out outputHeight) || outputWidth < 1 || outputHeight < 1))
					{
						WriteMsg("ERROR! You must specify a valid width and height.");
					}
					else
					{
						// Any existing file at the output path is removed before the AVI is
						// created.
						if (File.Exists(txtAVIFile.Text))
							File.Delete(txtAVIFile.Text);

						WriteMsg("Opening MNG File...");
						inFile = File.OpenRead(txtMNGFile.Text);
						MNGs = new MNGStream(inFile);

						// The first frame shows whether the stream has any frames and supplies the
						// default output size. It is also the first frame the loop writes.
						Image frame = MNGs.GetNextFrame();
						previewPanel.Image = frame;

						if (frame == null)
						{
							WriteMsg("ERROR! The specified MNG file has no frames.");
							inFile.Close();
							EnableDisable();
							return;
						}

						WriteMsg("Creating new AVI file...");
						AviManager aviManager = new AviManager(txtAVIFile.Text, false);

						this.Enabled = false;

						if (chkSetSize.Checked)
						{
							outputWidth = int.Parse(txtWidth.Text);
							outputHeight = int.Parse(txtHeight.Text);
						}
						else
						{
							outputWidth = frame.Width;
							outputHeight = frame.Height;
						}

						// The frame rate comes from the MNG. The third argument is
						// width*height*24, e.g. 704*528*24 = 8,921,088.
						VideoStream videoStream = aviManager.AddVideoStream(true, MNGs.FrameRate, outputWidth * outputHeight * 24, outputWidth, outputHeight, PixelFormat.Format24bppRgb);

						this.Enabled = true;

						txtFrameCount.Text = "1";
						// This counts frames written, and it has already moved one past the count
						// when FPS is computed.
						int frameNumber = 1;

						WriteMsg("Adding frames...");

						while (frame != null && !StopConverting)
						{
							if (chkSetSize.Checked)
							{
								// The frame is redrawn into a new 24-bit bitmap of the output
								// size, and the Bitmap cast below depends on it.
								Bitmap resized = new Bitmap(outputWidth, outputHeight, PixelFormat.Format24bppRgb);
								Graphics graphics = Graphics.FromImage(resized);
								graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
								graphics.DrawImage(frame, 0, 0, outputWidth, outputHeight);
								frame = resized;
								graphics.Dispose();
							}

							if (chkPreview.Checked)
							{
								previewPanel.Image = frame;
								previewPanel.Update();
							}

							videoStream.AddFrame((Bitmap)frame);

							txtFrameCount.Text = frameNumber.ToString();
							frameNumber++;

							frame = MNGs.GetNextFrame();

							elapsed = DateTime.Now - startTime;
							// This works out to frameNumber / elapsed seconds. After 10 frames in
							// 2 s, frameNumber is 11, so it shows 5.50.
							txtFPS.Text = string.Format(numberFormat, "{0:N}", 1d / (elapsed.TotalSeconds / frameNumber));

							// Without this, the Stop button could not be clicked during the loop
							// and the labels would not repaint.
							Application.DoEvents();
						}

						// Audio is added only after every video frame has been written, at offset
						// 0.
						if (txtWAVFile.Text.Length > 0)
						{
							WriteMsg("Adding WAV file...");
							aviManager.AddAudioStream(txtWAVFile.Text, 0);
						}

						WriteMsg("Finalizing AVI file...");
						aviManager.Close();

						inFile.Close();
						inFile.Dispose();

						WriteMsg("Process completed successfully.");
					}
				}
				else
				{
					WriteMsg("ERROR! You must specify a valid AVI file for output.");
				}
			}
			else
			{
				WriteMsg("ERROR! You must specify a valid MNG input file.");
			}

			EnableDisable();
		}

		private void cmdOpenMNG_Click(object sender, EventArgs e)
		{
			openFileDlg.Title = "Choose MNG input file...";
			openFileDlg.Filter = "MNG Files (*.mng)|*.mng";
			openFileDlg.FileName = "";
			openFileDlg.ShowDialog();

			// FileName was cleared before the dialog, so a cancelled dialog leaves it empty and
			// the text box is not changed.
			if (openFileDlg.FileName.Length > 0)
				txtMNGFile.Text = openFileDlg.FileName;
		}

		private void cmdOpenWAV_Click(object sender, EventArgs e)
		{
			openFileDlg.Title = "Choose WAV input file...";
			openFileDlg.Filter = "WAV Files (*.wav)|*.wav";
			openFileDlg.FileName = "";
			openFileDlg.ShowDialog();

			if (openFileDlg.FileName.Length > 0)
				txtWAVFile.Text = openFileDlg.FileName;
		}

		private void cmdSaveAVI_Click(object sender, EventArgs e)
		{
			saveFileDlg.FileName = "";
			saveFileDlg.ShowDialog();

			if (saveFileDlg.FileName.Length > 0)
				txtAVIFile.Text = saveFileDlg.FileName;
		}

		private void cmdStop_Click(object sender, EventArgs e)
		{
			// This only sets the flag, so the loop finishes its current frame before it notices.
			if (MessageBox.Show("Are you sure?", "BRIREREN's MNG2AVI", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				StopConverting = true;
		}

		private void cmdAbout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			AboutBox aboutBox = new AboutBox();
			aboutBox.ShowDialog();
		}

		private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is refused while a conversion or playback run is active.
			e.Cancel = !CanClose;
		}

		private void cmdPreview_Click(object sender, EventArgs e)
		{
			if (File.Exists(txtMNGFile.Text))
			{
				EnableDisable();
				StopConverting = false;

				WriteMsg("Starting MNG file playback...");
				inFile = File.OpenRead(txtMNGFile.Text);
				MNGs = new MNGStream(inFile);

				// This is the target number of milliseconds per frame, truncated; e.g. 12 fps
				// gives 83.
				int frameDelay = (int)Math.Truncate(1000d / MNGs.FrameRate);
				txtFPS.Text = MNGs.FrameRate.ToString();

				int sleepTime = frameDelay;
				int framesShown = 0;
				DateTime frameStart;
				int totalTime = 0;

				Image frame = MNGs.GetNextFrame();

				while (frame != null && !StopConverting)
				{
					frameStart = DateTime.Now;

					previewPanel.Image = frame;
					previewPanel.Update();
					Application.DoEvents();

					Thread.Sleep(sleepTime);

					frame = MNGs.GetNextFrame();
					framesShown++;
					txtFrameCount.Text = framesShown.ToString();

					totalTime += (int)(DateTime.Now - frameStart).TotalMilliseconds;
					// The sleep is shifted by the gap between the target delay and the average
					// measured frame time, then clamped to between 1 and frameDelay. With
					// frameDelay 83 and a first frame that took 95 ms, the sleep becomes 83 + (83
					// - 95) = 71.
					sleepTime += frameDelay - totalTime / framesShown;

					if (sleepTime < 1)
						sleepTime = 1;
					else if (sleepTime > frameDelay)
						sleepTime = frameDelay;
				}

				inFile.Close();
				EnableDisable();
				WriteMsg("End of playback");
			}
			else
			{
				WriteMsg("ERROR! You must specify a valid MNG input file.");
			}
		}

		/// <summary>
		/// The sizes are only read when Start is clicked, so this just allows or blocks editing.
		/// </summary>
		private void chkSetSize_CheckedChanged(object sender, EventArgs e)
		{
			txtWidth.Enabled = chkSetSize.Checked;
			txtHeight.Enabled = chkSetSize.Checked;
		}
	}
}
