namespace VisualEsse.Plugins
{
    partial class PropertiesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.sourceObjects = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGrid1.Location = new System.Drawing.Point(0, 21);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(239, 400);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            // 
            // sourceObjects
            // 
            this.sourceObjects.Dock = System.Windows.Forms.DockStyle.Top;
            this.sourceObjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sourceObjects.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.sourceObjects.FormattingEnabled = true;
            this.sourceObjects.Location = new System.Drawing.Point(0, 0);
            this.sourceObjects.Name = "sourceObjects";
            this.sourceObjects.Size = new System.Drawing.Size(239, 21);
            this.sourceObjects.TabIndex = 1;
            this.sourceObjects.SelectedIndexChanged += new System.EventHandler(this.sourceObjects_SelectedIndexChanged);
            // 
            // Name
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(239, 421);
            this.Controls.Add(this.sourceObjects);
            this.Controls.Add(this.propertyGrid1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.Name = "Properties";
            this.ShowIcon = false;
            this.Text = "Properties";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private System.Windows.Forms.ComboBox sourceObjects;
    }
}
