namespace ELREVO
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog that shows the product name, major.minor version and description from the executing
	/// assembly's attributes.
	/// </summary>
	public class AboutBox : Form
	{
		private Label lblProduct;
		private Label lblVersion;
		private Label lblDescription;
		private Button cmdOK;

		private void InitializeComponent()
		{
			this.lblProduct = new Label();
			this.lblVersion = new Label();
			this.lblDescription = new Label();
			this.cmdOK = new Button();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.AutoSize = true;
			this.lblProduct.Location = new Point(12, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new Size(100, 13);
			this.lblProduct.TabIndex = 0;
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new Point(12, 35);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new Size(60, 13);
			this.lblVersion.TabIndex = 1;
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new Point(12, 58);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new Size(290, 30);
			this.lblDescription.TabIndex = 2;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = DialogResult.OK;
			this.cmdOK.Location = new Point(227, 95);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new Size(75, 23);
			this.cmdOK.TabIndex = 3;
			this.cmdOK.Text = "OK";
			this.cmdOK.UseVisualStyleBackColor = true;
			// 
			// AboutBox
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(314, 130);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblProduct);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public AboutBox()
		{
			InitializeComponent();

			Assembly assembly = Assembly.GetExecutingAssembly();
			Version version = assembly.GetName().Version;
			// Needs AssemblyProduct and AssemblyDescription on the assembly; without one the cast
			// gives null and reading it throws NullReferenceException.
			lblProduct.Text = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product;
			lblVersion.Text = "Version " + version.Major.ToString() + "." + version.Minor.ToString();
			lblDescription.Text = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute))).Description;
			this.Text = "About " + lblProduct.Text;
		}
	}
}
