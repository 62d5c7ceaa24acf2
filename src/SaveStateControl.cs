/*
 * Saves a named state from a dialog page. The user enters a name and an optional description and
 * checks items in a WPF state tree hosted inside the control. Typing in the name box and checking
 * tree items both call VerifyInput, which sets CanApply. ApplyAsync finds the parent's saved-state
 * collection, asks before reusing an existing name, and passes the tree root to
 * SavedStateHelper.SaveStates.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RobotStudio.UI.SmartComponents
{
	internal class SaveStateControl : UserControl, IDialogPageAsync
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _textBoxName;
		private System.Windows.Forms.TextBox _textDescription;
		private System.Windows.Forms.Label label3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Integration.ElementHost elementHost1;
		private StateTreeControl stateTreeControl;
		private ABB.Robotics.RobotStudio.ProjectObject _parent;
		public SaveStateControl(ProjectObject parent)
		{
			InitializeComponent();
			this._parent = parent;
			// The tree is rooted at the same parent whose saved states ApplyAsync later reads.
			this.stateTreeControl.SetRoot(parent);
			stateTreeControl.AnyItemChecked += (s, e) =>
			{
				this.VerifyInput();
			};
		}
		private bool _canApply;
		private void VerifyInput()
		{
			bool valid = true;
			// Trimming makes a name of only spaces count as empty, which keeps Apply disabled.
			if (string.IsNullOrEmpty(this._textBoxName.Text.Trim())) valid = false;
			// check all items not checked
			if (stateTreeControl.RootNode.IsChecked == false) valid = false;
			this.CanApply = valid;
		}
		public event EventHandler Activated;
		
		public event EventHandler CanApplyChanged;

		#region IDialogPage Members
		public string Caption
		{
			get { return string.Empty; }
		}
		public System.Drawing.Bitmap Icon
		{
			get { return null; }
		}
		public bool CanApply
		{
			get { return this._canApply; }
			internal set
			{
				// CanApplyChanged fires only when validity actually flips, so repeated validations
				// with the same outcome raise no event.
				if (value != this._canApply)
				{
					this._canApply = value;

					if (this.CanApplyChanged != null)
						this.CanApplyChanged(this, EventArgs.Empty);
				}
			}
		}
		public virtual bool WaitForApply
		{
			get
			{
				return true;
			}
		}
		public async Task<bool> ApplyAsync()
		{
			var name = this._textBoxName.Text.Trim();
			// The collection comes from whichever cast succeeds, Project first and then
			// SmartComponent.
			var states = (this._parent as Project)?.SavedStates ?? (this._parent as SmartComponent)?.SavedStates;
			if (states[name] != null)
			{
				var message = string.Format(Resources.StateExists, name);
				if (MessageBox.Show(this, message, "",
					MessageBoxButtons.YesNo) == DialogResult.No)
				{
					// Declining the overwrite prompt returns false without saving anything.
					return false;
				}
			}
			await SavedStateHelper.SaveStates(this._parent, this.stateTreeControl.RootNode, name, this._textDescription.Text);
			return true;
		}
		#endregion

		private void _textBoxName_TextChanged(object sender, EventArgs e)
		{
			VerifyInput();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveStateControl));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._textBoxName = new System.Windows.Forms.TextBox();
			this._textDescription = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.stateTreeControl = new RobotStudio.UI.SmartComponents.StateTreeControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _textBoxName
			// 
			resources.ApplyResources(this._textBoxName, "_textBoxName");
			this._textBoxName.Name = "_textBoxName";
			this._textBoxName.TextChanged += new System.EventHandler(this._textBoxName_TextChanged);
			// 
			// _textDescription
			// 
			resources.ApplyResources(this._textDescription, "_textDescription");
			this._textDescription.Name = "_textDescription";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// elementHost1
			// 
			resources.ApplyResources(this.elementHost1, "elementHost1");
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Child = this.stateTreeControl;
			// 
			// SaveStateControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.elementHost1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._textDescription);
			this.Controls.Add(this._textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "SaveStateControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
