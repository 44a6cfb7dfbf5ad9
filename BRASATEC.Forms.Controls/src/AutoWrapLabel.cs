using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// Label with word-wrapping and auto height featuers.
	/// </summary>
	public class AutoWrapLabel : Label
	{
		/// <summary>
		/// Creates the AutoWrapLabel class instance.
		/// </summary>
		public AutoWrapLabel()
		{
			// AutoSize stays off so the width is fixed and only the height follows the wrapped
			// text.
			base.AutoSize = false;			
		}

		/// <summary>
		/// Gets or sets value for auto sizing.
		/// </summary>
		[DefaultValue(false)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]		
		public override bool AutoSize
		{
			get
			{
				return base.AutoSize;
			}
			set
			{
				base.AutoSize = value;
			}
		}


		#region "other overrides"
		/// <summary>
		/// This method is called when the label is resized.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			FitToContents();
		}

		/// <summary>
		/// This method is called when the <see cref="Text"/> property is changed.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			FitToContents();		
		}
		#endregion "other overrides"


		/// <summary>
		/// Resizes the control to fit the text.
		/// </summary>
		private void FitToContents()
		{
			// A zero height in the proposed size leaves height unconstrained at the current width.
			// Setting Height re-enters OnResize, which then computes the same height and stops.
			var preferredSize = GetPreferredSize(new Size(Width, 0));
			Height = preferredSize.Height;
		}
	}
}
