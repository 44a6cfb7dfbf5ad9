using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// Radio group box container
	/// </summary>
	public partial class RadioGroupBox : UserControl, IContainerControl
	{
		#region Designer Variables
		private System.ComponentModel.IContainer components = null;
		private GroupBox groupBox;
		private RadioButton rdSelected;
		private System.Windows.Forms.ToolTip toolTip1;
		#endregion

		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			// Only the components container, holding the tool tip, is disposed here. Child
			// controls are disposed by base.Dispose.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.rdSelected = new System.Windows.Forms.RadioButton();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// groupBox
			// 
			this.groupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox.Location = new System.Drawing.Point(0, 0);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(300, 200);
			this.groupBox.TabIndex = 1;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "     ";
			// 
			// rdSelected
			// 
			this.rdSelected.AutoSize = true;
			this.rdSelected.Location = new System.Drawing.Point(12, -1);
			this.rdSelected.Name = "rdSelected";
			this.rdSelected.Size = new System.Drawing.Size(106, 17);
			this.rdSelected.TabIndex = 0;
			this.rdSelected.TabStop = true;
			this.rdSelected.Text = "Radio Group Box";
			this.rdSelected.UseVisualStyleBackColor = true;
			this.rdSelected.CheckedChanged += new System.EventHandler(this.rdSelected_CheckedChanged);
			// 
			// RadioGroupBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.rdSelected);
			this.Controls.Add(this.groupBox);
			this.Name = "RadioGroupBox";
			this.Size = new System.Drawing.Size(300, 200);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
