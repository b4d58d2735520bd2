/*
 * Modal dialog for entering a quantity: the constructor loads the starting value into the Valor
 * control with MainMod's quantity decimals, Enter or Escape set DialogResult to OK or Cancel, and
 * the entered value stays readable through the public evalQuantidade. The file also declares a
 * rounding-kind enum and a delegate type taking a double.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace JalroMex
{
	/// <summary>
	/// Three groups, Valor_, ValorProdutos_ and Total_, each with Iliquido, Desconto and IVA,
	/// numbered 1 to 9, plus Total_Total as 10.
	/// </summary>
	public enum TipoArredondamento
	{
		Valor_Iliquido = 1,
		Valor_Desconto = 2,
		Valor_IVA = 3,
		ValorProdutos_Iliquido = 4,
		ValorProdutos_Desconto = 5,
		ValorProdutos_IVA = 6,
		Total_Iliquido = 7,
		Total_Desconto = 8,
		Total_IVA = 9,
		Total_Total = 10
	}

	public delegate void ValChangeEventHandler(double valor);

	public class formEncomendasInsQuantidade : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelQuantidade;

		/// <summary>
		/// Public, so code outside the form can read Val after the dialog closes.
		/// </summary>
		public Valor evalQuantidade;
		private System.Windows.Forms.Button butSair;
		private System.Windows.Forms.Button butSeleccionar;

		/// <summary>
		/// Limpar os recursos que estão a ser usados.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Código gerado pelo Windows Form Designer

		/// <summary>
		/// Método necessário para suporte do designer - não modifique 
		/// o conteúdo deste método com o editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelQuantidade = new System.Windows.Forms.Label();
			this.butSair = new System.Windows.Forms.Button();
			this.butSeleccionar = new System.Windows.Forms.Button();
			this.evalQuantidade = new JalroMex.Valor();
			this.SuspendLayout();
			// 
			// labelQuantidade
			// 
			this.labelQuantidade.Location = new System.Drawing.Point(15, 12);
			this.labelQuantidade.Name = "labelQuantidade";
			this.labelQuantidade.Size = new System.Drawing.Size(104, 17);
			this.labelQuantidade.Text = "Quantidade :";
			// 
			// butSair
			// 
			this.butSair.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.butSair.Location = new System.Drawing.Point(86, 61);
			this.butSair.Name = "butSair";
			this.butSair.Size = new System.Drawing.Size(72, 20);
			this.butSair.TabIndex = 5;
			this.butSair.Text = "Esc-Sair";
			this.butSair.Click += new System.EventHandler(this.butSair_Click);
			// 
			// butSeleccionar
			// 
			this.butSeleccionar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.butSeleccionar.Location = new System.Drawing.Point(3, 61);
			this.butSeleccionar.Name = "butSeleccionar";
			this.butSeleccionar.Size = new System.Drawing.Size(72, 20);
			this.butSeleccionar.TabIndex = 4;
			this.butSeleccionar.Text = "Enter - Sel";
			this.butSeleccionar.Click += new System.EventHandler(this.butSeleccionar_Click);
			// 
			// evalQuantidade
			// 
			this.evalQuantidade.Location = new System.Drawing.Point(15, 32);
			this.evalQuantidade.Name = "evalQuantidade";
			this.evalQuantidade.Size = new System.Drawing.Size(133, 23);
			this.evalQuantidade.TabIndex = 0;
			// 
			// formEncomendasInsQuantidade
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(161, 88);
			this.ControlBox = false;
			this.Controls.Add(this.butSair);
			this.Controls.Add(this.butSeleccionar);
			this.Controls.Add(this.labelQuantidade);
			this.Controls.Add(this.evalQuantidade);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formEncomendasInsQuantidade";
			this.Text = "Alterar Quantidade";
			this.Deactivate += new System.EventHandler(this.formEncomendasInsQuantidade_Deactivate);
			this.Load += new System.EventHandler(this.formEncomendasInsQuantidade_Load);
			this.Activated += new System.EventHandler(this.formEncomendasInsQuantidade_Activated);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formEncomendasInsQuantidade_KeyUp);
			this.ResumeLayout(false);

		}
        #endregion

		public formEncomendasInsQuantidade(double quantidade)
		{
			//
			// Requerido para suporte ao Windows Form designer
			//
			InitializeComponent();

			evalQuantidade.Decimais = MainMod.DecimaisQuantidade;
			evalQuantidade.Val = quantidade;

			// Centres the form in a 320 by 240 area, the same size formEncomendas uses for its
			// client area.
			this.Left = (320 - this.Width) / 2;
            this.Top = (240 - this.Height) / 2;
		}

		private void formEncomendasInsQuantidade_Load(object sender, System.EventArgs e)
		{
		}

		private void formEncomendasInsQuantidade_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Setting DialogResult closes a form shown with ShowDialog, so Enter and Escape end
			// the dialog; 0, 1 and 2 do nothing here.
			switch (e.KeyData)
			{
				case Keys.Enter: { butSeleccionar_Click(new object(), new System.EventArgs()); break; }
				case Keys.Escape: { butSair_Click(new object(), new System.EventArgs()); break; }
				case Keys.D0: { break; }
				case Keys.D1: { break; }
				case Keys.D2: { break; }
			}
		}

		private void butSair_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void butSeleccionar_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void formEncomendasInsQuantidade_Deactivate(object sender, System.EventArgs e)
		{
			MainMod.formActivada = false;
		}

		/// <summary>
		/// Registers this dialog as MainMod's active form while it has focus.
		/// </summary>
		private void formEncomendasInsQuantidade_Activated(object sender, System.EventArgs e)
		{
			MainMod.formActiva = this;
			MainMod.formActivada = true;
		}
	}
}
