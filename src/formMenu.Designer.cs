namespace JalroMex
{
    partial class formMenu
    {
        /// <summary>
        /// Disposes resources used by the form.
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
            this.butEncomendas = new System.Windows.Forms.Button();
            this.butConfiguracoes = new System.Windows.Forms.Button();
            this.butSair = new System.Windows.Forms.Button();
            this.labelData = new System.Windows.Forms.Label();
            this.labelUtilizador = new System.Windows.Forms.Label();
            this.timerFocus = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // butEncomendas
            // 
            this.butEncomendas.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.butEncomendas.Location = new System.Drawing.Point(45, 76);
            this.butEncomendas.Name = "butEncomendas";
            this.butEncomendas.Size = new System.Drawing.Size(232, 34);
            this.butEncomendas.TabIndex = 0;
            this.butEncomendas.Text = "1 - Encomendas";
            this.butEncomendas.Click += new System.EventHandler(this.butEncomendas_Click);
            // 
            // butConfiguracoes
            // 
            this.butConfiguracoes.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.butConfiguracoes.Location = new System.Drawing.Point(45, 128);
            this.butConfiguracoes.Name = "butConfiguracoes";
            this.butConfiguracoes.Size = new System.Drawing.Size(232, 34);
            this.butConfiguracoes.TabIndex = 1;
            this.butConfiguracoes.Text = "2 - Configurações";
            this.butConfiguracoes.Click += new System.EventHandler(this.butConfiguracoes_Click);
            // 
            // butSair
            // 
            this.butSair.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.butSair.Location = new System.Drawing.Point(45, 180);
            this.butSair.Name = "butSair";
            this.butSair.Size = new System.Drawing.Size(232, 34);
            this.butSair.TabIndex = 2;
            this.butSair.Text = "0 - Sair do Programa";
            this.butSair.Click += new System.EventHandler(this.butSair_Click);
            // 
            // labelData
            // 
            this.labelData.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labelData.Location = new System.Drawing.Point(3, 10);
            this.labelData.Name = "labelData";
            this.labelData.Size = new System.Drawing.Size(314, 20);
            this.labelData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelUtilizador
            // 
            this.labelUtilizador.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labelUtilizador.Location = new System.Drawing.Point(3, 42);
            this.labelUtilizador.Name = "labelUtilizador";
            this.labelUtilizador.Size = new System.Drawing.Size(314, 20);
            this.labelUtilizador.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timerFocus
            // 
            this.timerFocus.Interval = 1000;
            this.timerFocus.Tick += new System.EventHandler(this.timerFocus_Tick);
            // 
            // formMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.labelUtilizador);
            this.Controls.Add(this.labelData);
            this.Controls.Add(this.butSair);
            this.Controls.Add(this.butConfiguracoes);
            this.Controls.Add(this.butEncomendas);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formMenu";
            this.Text = "JalroMex - Valdenia";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Deactivate += new System.EventHandler(this.formMenu_Deactivate);
            this.Load += new System.EventHandler(this.formMenu_Load);
            this.Activated += new System.EventHandler(this.formMenu_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formMenu_KeyUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.formMenu_KeyDown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
