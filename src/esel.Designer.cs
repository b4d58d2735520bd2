namespace JalroMex
{
    partial class esel
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes resources used by the control.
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
            this.comboSel = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboSel
            // 
            this.comboSel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboSel.Location = new System.Drawing.Point(0, 0);
            this.comboSel.Name = "comboSel";
            this.comboSel.Size = new System.Drawing.Size(182, 22);
            this.comboSel.TabIndex = 0;
            // 
            // esel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.comboSel);
            this.Name = "esel";
            this.Size = new System.Drawing.Size(182, 23);
            this.Click += new System.EventHandler(this.esel_Click);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox comboSel;


    }
}
