using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// Radio group box container
	/// </summary>
	public partial class RadioGroupBox : UserControl, IContainerControl
	{
		private Control ctrlActive = null;
		#region Properties
		/// <summary>
		/// Gets or sets the group box title.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true)
		, DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
		, Bindable(true)]
		public override string Text 
		{ 
			get 
			{ 
				return rdSelected.Text; 
			} 
			set 
			{ 
				rdSelected.Text = value; 
			} 
		}


		/// <summary>
		/// Gets or sets a flag indicating whether it has been checked.
		/// </summary>
		[DefaultValue(false)]
		public bool Checked 
		{ 
			get 
			{ 
				return rdSelected.Checked; 
			} 
			set 
			{
				if (rdSelected.Checked != value)
					rdSelected.Checked = value; 
			} 
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a radio groupbox and sets up the initial appearance.
		/// </summary>
		public RadioGroupBox()
		{
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		private void rdSelected_CheckedChanged(object sender, System.EventArgs e)
		{
			// if it's being checked, uncheck all of the other radio buttons in the parent
			if (rdSelected.Checked)
			{
				Control parent = this.Parent;
				if (parent != null)
				{
					Control.ControlCollection col = parent.Controls;
					for (int i = 0; i < col.Count; i++)
					{
						// make sure it's a radiobox
						if (col[i] != this && col[i] is RadioGroupBox)
						{
							RadioGroupBox box = (RadioGroupBox)col[i];
							if (box.Checked)
								TypeDescriptor.GetProperties(this)["Checked"].SetValue(box, false);
						}
					}
				}
			}
		}
		#endregion

		#region IContainerControl Members

		public bool ActivateControl(System.Windows.Forms.Control active)
		{
			if(this.Controls.Contains(active ))
			{
				active.Select();
				this.ScrollControlIntoView( active );
				ctrlActive = active;
				return true;
			}
			else
				return false;

		}

		public System.Windows.Forms.Control ActiveControl
		{
			get
			{
				return ctrlActive;
			}
			set
			{
				if(this.Controls.Contains(value))
					ctrlActive = value;
			}
		}

		#endregion
	}
}
