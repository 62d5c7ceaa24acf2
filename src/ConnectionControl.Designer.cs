namespace RobotStudio.UI.SmartComponents
{
    partial class ConnectionControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox _comboTargetSignal;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox _comboTargetObj;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox _comboSourceSignal;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _comboSourceObj;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.CheckBox checkAllowCycle;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionControl));
            this._comboTargetSignal = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this._comboTargetObj = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this._comboSourceSignal = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this._comboSourceObj = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.checkAllowCycle = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // _comboTargetSignal
            // 
            this._comboTargetSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboTargetSignal.FormattingEnabled = true;
            resources.ApplyResources(this._comboTargetSignal, "_comboTargetSignal");
            this._comboTargetSignal.Name = "_comboTargetSignal";
            this._comboTargetSignal.SelectedIndexChanged += new System.EventHandler(this._comboTargetSignal_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _comboTargetObj
            // 
            this._comboTargetObj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboTargetObj.FormattingEnabled = true;
            resources.ApplyResources(this._comboTargetObj, "_comboTargetObj");
            this._comboTargetObj.Name = "_comboTargetObj";
            this._comboTargetObj.SelectedIndexChanged += new System.EventHandler(this._comboTargetObj_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _comboSourceSignal
            // 
            this._comboSourceSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboSourceSignal.FormattingEnabled = true;
            resources.ApplyResources(this._comboSourceSignal, "_comboSourceSignal");
            this._comboSourceSignal.Name = "_comboSourceSignal";
            this._comboSourceSignal.SelectedIndexChanged += new System.EventHandler(this._comboSourceSignal_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _comboSourceObj
            // 
            this._comboSourceObj.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboSourceObj.FormattingEnabled = true;
            resources.ApplyResources(this._comboSourceObj, "_comboSourceObj");
            this._comboSourceObj.Name = "_comboSourceObj";
            this._comboSourceObj.SelectedIndexChanged += new System.EventHandler(this._comboSourceObj_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // checkAllowCycle
            // 
            resources.ApplyResources(this.checkAllowCycle, "checkAllowCycle");
            this.checkAllowCycle.Name = "checkAllowCycle";
            this.checkAllowCycle.UseVisualStyleBackColor = true;
            // 
            // ConnectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkAllowCycle);
            this.Controls.Add(this._comboTargetSignal);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._comboTargetObj);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._comboSourceSignal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._comboSourceObj);
            this.Controls.Add(this.label1);
            this.MaximumSize = new System.Drawing.Size(358, 140);
            this.Name = "ConnectionControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
