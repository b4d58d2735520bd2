/*
 * Edits the database connection settings held in MainMod and writes them to config.xml in the
 * application directory. The constructor fills the text boxes from MainMod. Saving rebuilds the
 * whole XML file, has MainMod reload it, and closes the form. The Activated and Deactivate
 * handlers record this form in MainMod's shared formActiva and formActivada fields.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace JalroMex
{
    /// <summary>
    /// Configurações do config.xml: servidor, login, password (gravada cifrada) e empresa (o sufixo
    /// depois de "eurogest"). Enter grava, recarrega MainMod e fecha; Escape fecha sem gravar.
    /// </summary>
    public class formConfigura : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelServidor;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelEmpresa;
        private System.Windows.Forms.TextBox textServidor;
        private System.Windows.Forms.TextBox textLogin;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.TextBox textEmpresa;
        private System.Windows.Forms.Button butGravar;
        private System.Windows.Forms.Button butSair;

        public formConfigura()
        {
            InitializeComponent();
            textServidor.Text = MainMod.SQLServer;
            textLogin.Text = MainMod.SQLLogin;
            textPassword.Text = MainMod.SQLPassword;
            // Drops the 8-character "eurogest" prefix for display, so "eurogest01" shows as "01";
            // a name without the prefix is shown whole.
            textEmpresa.Text = MainMod.SQLDatabase.StartsWith("eurogest") ? MainMod.SQLDatabase.Substring(8) : MainMod.SQLDatabase;
        }

        /// <summary>
        /// KeyPreview is set, so the form sees Enter and Escape even while a text box has focus.
        /// </summary>
        private void formConfigura_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Enter: { butGravar_Click(new object(), new System.EventArgs()); break; }
                case Keys.Escape: { butSair_Click(new object(), new System.EventArgs()); break; }
            }
        }

        /// <summary>
        /// The XML document is built new each time, so config.xml ends up holding only these four
        /// elements. The password is stored as Base64 3DES text and, unlike the other fields, is
        /// not trimmed. LoadConfig runs after Save so that MainMod reads what was just written.
        /// </summary>
        private void butGravar_Click(object sender, System.EventArgs e)
        {
            TripleDES des = new TripleDES(MainMod.k, MainMod.iv);
            XmlDocument configxml = new XmlDocument();
            XmlElement config = configxml.CreateElement("config");
            configxml.AppendChild(config);
            config.AppendChild(configxml.CreateElement("sqlserver")).InnerText = textServidor.Text.Trim();
            config.AppendChild(configxml.CreateElement("sqllogin")).InnerText = textLogin.Text.Trim();
            config.AppendChild(configxml.CreateElement("sqlpassword")).InnerText = des.Encrypt(textPassword.Text);
            config.AppendChild(configxml.CreateElement("sqldatabase")).InnerText = textEmpresa.Text.Trim();
            configxml.Save(Path.Combine(MainMod.getApplicationDir(), "config.xml"));
            MainMod.LoadConfig();
            Close();
        }

        private void butSair_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void formConfigura_Activated(object sender, System.EventArgs e)
        {
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }

        private void formConfigura_Deactivate(object sender, System.EventArgs e)
        {
            MainMod.formActivada = false;
        }

        private void InitializeComponent()
        {
            this.labelServidor = new System.Windows.Forms.Label();
            this.labelLogin = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelEmpresa = new System.Windows.Forms.Label();
            this.textServidor = new System.Windows.Forms.TextBox();
            this.textLogin = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.textEmpresa = new System.Windows.Forms.TextBox();
            this.butGravar = new System.Windows.Forms.Button();
            this.butSair = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labels
            //
            this.labelServidor.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.labelServidor.Location = new System.Drawing.Point(3, 12);
            this.labelServidor.Size = new System.Drawing.Size(100, 20);
            this.labelServidor.Text = "Servidor :";
            this.labelLogin.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.labelLogin.Location = new System.Drawing.Point(3, 52);
            this.labelLogin.Size = new System.Drawing.Size(100, 20);
            this.labelLogin.Text = "Login :";
            this.labelPassword.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.labelPassword.Location = new System.Drawing.Point(3, 92);
            this.labelPassword.Size = new System.Drawing.Size(100, 20);
            this.labelPassword.Text = "Password :";
            this.labelEmpresa.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.labelEmpresa.Location = new System.Drawing.Point(3, 132);
            this.labelEmpresa.Size = new System.Drawing.Size(100, 20);
            this.labelEmpresa.Text = "Empresa :";
            //
            // text boxes
            //
            this.textServidor.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textServidor.Location = new System.Drawing.Point(106, 9);
            this.textServidor.Name = "textServidor";
            this.textServidor.Size = new System.Drawing.Size(208, 23);
            this.textServidor.TabIndex = 0;
            this.textLogin.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textLogin.Location = new System.Drawing.Point(106, 49);
            this.textLogin.Name = "textLogin";
            this.textLogin.Size = new System.Drawing.Size(208, 23);
            this.textLogin.TabIndex = 1;
            this.textPassword.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textPassword.Location = new System.Drawing.Point(106, 89);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(208, 23);
            this.textPassword.TabIndex = 2;
            this.textEmpresa.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.textEmpresa.Location = new System.Drawing.Point(106, 129);
            this.textEmpresa.Name = "textEmpresa";
            this.textEmpresa.Size = new System.Drawing.Size(60, 23);
            this.textEmpresa.TabIndex = 3;
            //
            // butGravar
            //
            this.butGravar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butGravar.Location = new System.Drawing.Point(3, 213);
            this.butGravar.Name = "butGravar";
            this.butGravar.Size = new System.Drawing.Size(106, 24);
            this.butGravar.TabIndex = 4;
            this.butGravar.Text = "Enter - Gravar";
            this.butGravar.Click += new System.EventHandler(this.butGravar_Click);
            //
            // butSair
            //
            this.butSair.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butSair.Location = new System.Drawing.Point(211, 213);
            this.butSair.Name = "butSair";
            this.butSair.Size = new System.Drawing.Size(106, 24);
            this.butSair.TabIndex = 5;
            this.butSair.Text = "Esc - Sair";
            this.butSair.Click += new System.EventHandler(this.butSair_Click);
            //
            // formConfigura
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.butSair);
            this.Controls.Add(this.butGravar);
            this.Controls.Add(this.textEmpresa);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.textLogin);
            this.Controls.Add(this.textServidor);
            this.Controls.Add(this.labelEmpresa);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelLogin);
            this.Controls.Add(this.labelServidor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formConfigura";
            this.Text = "Configurações";
            this.Deactivate += new System.EventHandler(this.formConfigura_Deactivate);
            this.Activated += new System.EventHandler(this.formConfigura_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formConfigura_KeyUp);
            this.ResumeLayout(false);
        }
    }
}
