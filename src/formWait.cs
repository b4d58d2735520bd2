/*
 * Shows a small top-most, non-modal message window. Callers show it with Mostra and hide it
 * themselves, as butFinalizar_Click does through MainMod.fwait. Its Activated and Deactivate
 * handlers update MainMod's formActiva and formActivada, as the other forms do.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalroMex
{
    /// <summary>
    /// Janela "aguarde" mostrada, sem ser modal, enquanto o programa trabalha.
    /// </summary>
    public class formWait : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelMsg;

        public formWait()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mostra a mensagem já, pintada antes de o programa continuar.
        /// </summary>
        public void Mostra(string msg)
        {
            labelMsg.Text = msg;
            Show();
            // Refresh forces the paint now, because a caller such as butFinalizar_Click then keeps
            // the UI thread busy.
            Refresh();
        }

        private void formWait_Activated(object sender, System.EventArgs e)
        {
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }

        private void formWait_Deactivate(object sender, System.EventArgs e)
        {
            MainMod.formActivada = false;
        }

        private void InitializeComponent()
        {
            this.labelMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // labelMsg
            //
            this.labelMsg.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelMsg.Location = new System.Drawing.Point(3, 20);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new System.Drawing.Size(234, 40);
            this.labelMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // formWait
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 80);
            this.ControlBox = false;
            this.Controls.Add(this.labelMsg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(40, 80);
            this.Text = "Aguarde";
            this.TopMost = true;
            this.Deactivate += new System.EventHandler(this.formWait_Deactivate);
            this.Activated += new System.EventHandler(this.formWait_Activated);
            this.ResumeLayout(false);
        }
    }
}
