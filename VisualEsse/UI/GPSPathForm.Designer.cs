namespace VisualEsse.UI {
    partial class GPSPathForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.LinkLabel loadFromFile;
        private System.Windows.Forms.Button PasteData;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button DropHere;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button DragFromHere;
        private System.Windows.Forms.Button CopyData;
        private System.Windows.Forms.Button minimizeButton;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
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
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.DropHere = new System.Windows.Forms.Button();
            this.PasteData = new System.Windows.Forms.Button();
            this.loadFromFile = new System.Windows.Forms.LinkLabel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.DragFromHere = new System.Windows.Forms.Button();
            this.CopyData = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.minimizeButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.DropHere);
            this.groupBox1.Controls.Add(this.PasteData);
            this.groupBox1.Controls.Add(this.loadFromFile);
            this.groupBox1.Location = new System.Drawing.Point(5, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(222, 76);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Input";
            // 
            // DropHere
            // 
            this.DropHere.AllowDrop = true;
            this.DropHere.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DropHere.Image = global::GPSPath.Properties.Resources.DropHere;
            this.DropHere.Location = new System.Drawing.Point(46, 44);
            this.DropHere.Name = "DropHere";
            this.DropHere.Size = new System.Drawing.Size(170, 26);
            this.DropHere.TabIndex = 2;
            this.DropHere.Text = "Drop Here                  The Data!";
            this.DropHere.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.DropHere, "Drop here the table with time, date, longitude and latitude information");
            this.DropHere.UseVisualStyleBackColor = true;
            this.DropHere.DragOver += new System.Windows.Forms.DragEventHandler(this.DropHere_DragOver);
            this.DropHere.DragDrop += new System.Windows.Forms.DragEventHandler(this.DropHere_DragDrop);
            this.DropHere.DragEnter += new System.Windows.Forms.DragEventHandler(this.DropHere_DragEnter);
            this.DropHere.DragLeave += new System.EventHandler(this.DropHere_DragLeave);
            // 
            // PasteData
            // 
            this.PasteData.Image = global::GPSPath.Properties.Resources.Paste;
            this.PasteData.Location = new System.Drawing.Point(10, 44);
            this.PasteData.Name = "PasteData";
            this.PasteData.Size = new System.Drawing.Size(29, 26);
            this.PasteData.TabIndex = 1;
            this.toolTip1.SetToolTip(this.PasteData, "Paste data from the clipboard");
            this.PasteData.UseVisualStyleBackColor = true;
            this.PasteData.Click += new System.EventHandler(this.PasteData_Click);
            // 
            // loadFromFile
            // 
            this.loadFromFile.AutoSize = true;
            this.loadFromFile.Location = new System.Drawing.Point(7, 19);
            this.loadFromFile.Name = "loadFromFile";
            this.loadFromFile.Size = new System.Drawing.Size(103, 13);
            this.loadFromFile.TabIndex = 0;
            this.loadFromFile.TabStop = true;
            this.loadFromFile.Text = "Load data from file...";
            this.loadFromFile.VisitedLinkColor = System.Drawing.Color.Blue;
            this.loadFromFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.loadFromFile_LinkClicked);
            // 
            // DragFromHere
            // 
            this.DragFromHere.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DragFromHere.Image = global::GPSPath.Properties.Resources.Drag;
            this.DragFromHere.Location = new System.Drawing.Point(45, 19);
            this.DragFromHere.Name = "DragFromHere";
            this.DragFromHere.Size = new System.Drawing.Size(170, 26);
            this.DragFromHere.TabIndex = 3;
            this.DragFromHere.Text = "Drag From                   Here!";
            this.DragFromHere.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.DragFromHere, "Drag the parameters table from here");
            this.DragFromHere.UseVisualStyleBackColor = true;
            this.DragFromHere.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DragFromHere_MouseMove);
            // 
            // CopyData
            // 
            this.CopyData.Image = global::GPSPath.Properties.Resources.Copy;
            this.CopyData.Location = new System.Drawing.Point(10, 19);
            this.CopyData.Name = "CopyData";
            this.CopyData.Size = new System.Drawing.Size(29, 26);
            this.CopyData.TabIndex = 2;
            this.toolTip1.SetToolTip(this.CopyData, "Copy parameters to the clipboard");
            this.CopyData.UseVisualStyleBackColor = true;
            this.CopyData.Click += new System.EventHandler(this.CopyData_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.DragFromHere);
            this.groupBox2.Controls.Add(this.CopyData);
            this.groupBox2.Location = new System.Drawing.Point(5, 88);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(222, 52);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Output";
            // 
            // minimizeButton
            // 
            this.minimizeButton.Location = new System.Drawing.Point(147, 147);
            this.minimizeButton.Name = "minimizeButton";
            this.minimizeButton.Size = new System.Drawing.Size(75, 23);
            this.minimizeButton.TabIndex = 2;
            this.minimizeButton.Text = "Minimize";
            this.minimizeButton.UseVisualStyleBackColor = true;
            this.minimizeButton.Click += new System.EventHandler(this.minimizeButton_Click);
            // 
            // GPSPathForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(232, 176);
            this.ControlBox = false;
            this.Controls.Add(this.minimizeButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "GPSPathForm";
            this.Text = "GPSPath Control Panel";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GPSPathForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
