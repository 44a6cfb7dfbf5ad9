/*
 * A dialog that writes an interaction into the model only when OK is clicked. Initialize must run
 * before the form is shown: it fills both combo boxes with the attribute labels, in the model's
 * own order, so a combo index is an attribute index. It also selects the pair being edited and
 * sets the OK button's state. The OK button becomes usable only once two different attributes are
 * chosen.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Forms
{
	/// <summary>
	/// Picks the two attributes of a new interaction, or of the one being edited. OK writes it into
	/// the model; Cancel changes nothing.
	/// </summary>
	public class InteractionForm : Form
	{
		private IAttributeModel AttributeModel;
		/// <summary>
		/// −1 adds a new interaction; otherwise the index of the one being edited.
		/// </summary>
		private int iInteraction = -1;

		private Label lblAttribute1;
		private Label lblAttribute2;
		private ComboBox cbAttribute1;
		private ComboBox cbAttribute2;
		private Button btOK;
		private Button btCancel;

		public InteractionForm()
		{
			InitializeComponent();
		}

		public void Initialize(IAttributeModel modelinfo, int index)
		{
			this.AttributeModel = modelinfo;
			// The index is kept for the OK handler, which uses −1 to choose between adding and
			// replacing.
			this.iInteraction = index;
			string[] asLabels = Enumerable.Range(0, modelinfo.AttributeCount).Select(i => modelinfo.GetAttributeLabel(i)).ToArray();
			this.cbAttribute1.Items.Clear();
			this.cbAttribute1.Items.AddRange(asLabels);
			this.cbAttribute2.Items.Clear();
			this.cbAttribute2.Items.AddRange(asLabels);
			if (index == -1)
			{
				this.Text = "Add Interaction";
				this.cbAttribute1.SelectedIndex = -1;
				this.cbAttribute2.SelectedIndex = -1;
			}
			else
			{
				this.Text = "Edit Interaction";
				int iAtt1 = 0, iAtt2 = 0;
				modelinfo.GetInteraction(index, ref iAtt1, ref iAtt2);
				// These are attribute indices, which match combo positions because the items were
				// added in attribute order.
				this.cbAttribute1.SelectedIndex = iAtt1;
				this.cbAttribute2.SelectedIndex = iAtt2;
			}
			// Called directly so OK starts in the right state even where setting SelectedIndex
			// raised no change event, as when −1 is set on a list that already had no selection.
			Attribute_SelectedIndexChanged(this, EventArgs.Empty);
		}

		private void Attribute_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An interaction needs two different attributes.
			this.btOK.Enabled = (this.cbAttribute1.SelectedIndex != -1 && this.cbAttribute2.SelectedIndex != -1 &&
				this.cbAttribute1.SelectedIndex != this.cbAttribute2.SelectedIndex);
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			// The model is changed only here, so closing with Cancel leaves it unchanged.
			if (this.iInteraction == -1)
				this.AttributeModel.AddInteraction(this.cbAttribute1.SelectedIndex, this.cbAttribute2.SelectedIndex);
			else
				this.AttributeModel.SetInteraction(this.iInteraction, this.cbAttribute1.SelectedIndex, this.cbAttribute2.SelectedIndex);
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void InitializeComponent()
		{
			this.lblAttribute1 = new Label { Location = new Point(12, 15), AutoSize = true, Text = "Attribute" };
			this.lblAttribute2 = new Label { Location = new Point(12, 45), AutoSize = true, Text = "Interacts with" };
			this.cbAttribute1 = new ComboBox { Name = "cbAttribute1", Location = new Point(100, 12), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
			this.cbAttribute2 = new ComboBox { Name = "cbAttribute2", Location = new Point(100, 42), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
			this.btOK = new Button { Name = "btOK", Location = new Point(164, 80), Text = "OK" };
			this.btCancel = new Button { Name = "btCancel", Location = new Point(245, 80), Text = "Cancel", DialogResult = DialogResult.Cancel };
			this.cbAttribute1.SelectedIndexChanged += new EventHandler(this.Attribute_SelectedIndexChanged);
			this.cbAttribute2.SelectedIndexChanged += new EventHandler(this.Attribute_SelectedIndexChanged);
			this.btOK.Click += new EventHandler(this.btOK_Click);
			this.AcceptButton = this.btOK;
			this.CancelButton = this.btCancel;
			this.ClientSize = new Size(332, 115);
			this.Controls.AddRange(new Control[] { this.lblAttribute1, this.cbAttribute1, this.lblAttribute2, this.cbAttribute2, this.btOK, this.btCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Interaction";
		}
	}
}
