/*
 * Shows a borderless message window with two coloured lines of text and a seconds countdown, then
 * closes itself three seconds after construction. The constructor fills the labels and starts both
 * timers. timerConta lowers conta each second and redraws the countdown, while timerFecha stops
 * both timers and closes the form. Activation and deactivation record the form's state in MainMod.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalroMex
{
    public class formMensagem : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts at three because timerFecha closes after 3000 ms and timerConta ticks every
        /// 1000 ms. Change both intervals together or the countdown and the close drift apart.
        /// </summary>
        int conta = 3;
        #region Designer

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelMsg1;
        private System.Windows.Forms.Label labelMsg2;
        private System.Windows.Forms.Label labelTimer;
        private System.Windows.Forms.Timer timerFecha;
        private System.Windows.Forms.Timer timerConta;
        #endregion
        #region  Form Load
        public formMensagem(string msg1, string msg2, Color color1, Color color2)
        {
            InitializeComponent();
            labelMsg1.ForeColor = color1;
            labelMsg2.ForeColor = color2;
            labelMsg1.Text = msg1;
            labelMsg2.Text = msg2;
            // Both timers are enabled here, so the three-second lifetime and the countdown start
            // at construction, not when the form is shown.
            timerFecha.Enabled = true;
            timerConta.Enabled = true;

            // Integer division 3000 / 1000 gives "3 segundos ", which matches conta's starting
            // value, so the first tick of timerConta shows 2.
            labelTimer.Text = string.Format("{0} segundos ",timerFecha.Interval/1000);
            labelTimer.Refresh();
        }
        private void formMensagem_Load(object sender, System.EventArgs e)
        {
        }
        #endregion
        #region  Destruição
        private void timerFecha_Tick(object sender, System.EventArgs e)
        {
            // Both timers stop before Close so neither fires again on a closing form.
            timerConta.Enabled = false;
            timerFecha.Enabled = false;
            Close();
        }
        private void timerConta_Tick(object sender, System.EventArgs e)
        {
            conta--;
            labelTimer.Text = string.Format("{0} segundos ",conta);
            labelTimer.Refresh();
        }
        #endregion
        private void formMensagem_Deactivate(object sender, System.EventArgs e)
        {
            MainMod.formActivada = false;
        }
        private void formMensagem_Activated(object sender, System.EventArgs e)
        {
            // Deactivate clears only formActivada, so MainMod.formActiva keeps pointing at this
            // form afterwards.
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelMsg1 = new System.Windows.Forms.Label();
            this.labelMsg2 = new System.Windows.Forms.Label();
            this.labelTimer = new System.Windows.Forms.Label();
            this.timerFecha = new System.Windows.Forms.Timer();
            this.timerConta = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            //
            // labelMsg1
            //
            this.labelMsg1.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.labelMsg1.Location = new System.Drawing.Point(0, 41);
            this.labelMsg1.Name = "labelMsg1";
            this.labelMsg1.Size = new System.Drawing.Size(315, 72);
            this.labelMsg1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // labelMsg2
            //
            this.labelMsg2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            this.labelMsg2.Location = new System.Drawing.Point(3, 122);
            this.labelMsg2.Name = "labelMsg2";
            this.labelMsg2.Size = new System.Drawing.Size(312, 63);
            this.labelMsg2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // labelTimer
            //
            this.labelTimer.Location = new System.Drawing.Point(3, 197);
            this.labelTimer.Name = "labelTimer";
            this.labelTimer.Size = new System.Drawing.Size(312, 18);
            this.labelTimer.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // timerFecha
            //
            this.timerFecha.Interval = 3000;
            this.timerFecha.Tick += new System.EventHandler(this.timerFecha_Tick);
            //
            // timerConta
            //
            this.timerConta.Interval = 1000;
            this.timerConta.Tick += new System.EventHandler(this.timerConta_Tick);
            //
            // formMensagem
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(318, 215);
            this.ControlBox = false;
            this.Controls.Add(this.labelTimer);
            this.Controls.Add(this.labelMsg2);
            this.Controls.Add(this.labelMsg1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formMensagem";
            this.Text = "formMensagem";
            this.Deactivate += new System.EventHandler(this.formMensagem_Deactivate);
            this.Load += new System.EventHandler(this.formMensagem_Load);
            this.Activated += new System.EventHandler(this.formMensagem_Activated);
            this.ResumeLayout(false);
        }
    }
}
