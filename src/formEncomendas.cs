/*
 * Shows the open orders (situacao 'A') of clients whose family has ConsideraWT set, lets the user
 * open one in formEncomendasIns, and beeps when new ones appear. CarregaEncomendas fills the grid
 * through the Browse wrapper, and a 15-second timer calls VerificaNovasEncomendas, which compares
 * a count from the same query with the grid's rows. Selecting rechecks that the order is still
 * open, holds a lock only while the order dialog is shown, then reloads the list. The timer is off
 * during every load and selection and switched back on afterwards. Keys 1, 2 and 0 stand for the
 * three buttons.
 */
using System;
using System.Runtime.InteropServices; 
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace JalroMex
{
	public class formEncomendas : System.Windows.Forms.Form
	{
		/// <summary>
		/// Wraps gridEncomendas; created in the constructor so Load can define its columns.
		/// </summary>
		private Browse m_gridEncomendas;

		// Declaração da API
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern void MessageBeep(int type);

		/// <summary>
		/// Variável necessária ao designer.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private C1.Win.C1FlexGrid.C1FlexGrid gridEncomendas;
		private System.Windows.Forms.Button butSeleccionar;
		private System.Windows.Forms.Button butSair;
		private System.Windows.Forms.Button butRefresh;
		private System.Windows.Forms.Timer timerVerifica;

		/// <summary>
		/// The wait window opens before the designer setup and is hidden at the end of Load, after
		/// the first load.
		/// </summary>
		public formEncomendas()
		{
			//
			// Requerido para suporte ao Windows Form designer
			//
			MainMod.fwait.Mostra("Aguarde por Favor!");

			InitializeComponent();

			m_gridEncomendas = new Browse(gridEncomendas);
		}

		private void formEncomendas_Load(object sender, System.EventArgs e)
		{
			// Field names must match the aliases in CarregaEncomendas' query; the selection reads
			// cliente, numenc and numregisto back by these names.
			m_gridEncomendas.CriaColuna("", "cliente", "L", 75, typeof(string), "", false, false, false, "", false);
			m_gridEncomendas.CriaColuna("Cliente", "cliented", "L", 225, typeof(string), "", false, true, false, "", false);
			m_gridEncomendas.CriaColuna("NºEncom.", "numenc", "L", 77, typeof(string), "", false, true, false, "", false);
			m_gridEncomendas.CriaColuna("", "numregisto", "L", 0, typeof(string), "", false, true, false, "", false);

			CarregaEncomendas();

			MainMod.fwait.Hide();
		}

		/// <summary>
		/// Uses the same joins and filter as CarregaEncomendas, so the two queries must change
		/// together. Rows.Count minus 1 leaves out the fixed row: with 4 orders shown (5 rows) and
		/// a count of 6, it beeps three times, 300 ms apart. The grid isn't reloaded here, so the
		/// beeps recur on every tick until the list is refreshed. Any error is swallowed.
		/// </summary>
		private void VerificaNovasEncomendas()
		{
			cDiversos classDiversos = new cDiversos();
			SqlConnection sqlConnCon = new SqlConnection();

			try
			{
				int intQTD = gridEncomendas.Rows.Count - 1;

				sqlConnCon.ConnectionString = MainMod.ConnStrDBSQL(10);
				sqlConnCon.Open();

				SqlCommand sqlConsulta = new SqlCommand();
				sqlConsulta.Connection = sqlConnCon;

				System.Text.StringBuilder strTXT = new System.Text.StringBuilder();
				strTXT.Append(" Select  count(climovenc.numregisto) ");
				strTXT.Append(" from climovenc with (nolock) ");
				strTXT.Append(" Inner Join Clientes on climovenc.codcliente=clientes.codigo ");
				strTXT.Append(" Inner Join TabFamCli on Clientes.Familia=TabFamCli.codigo ");
				strTXT.Append(" where climovenc.situacao='A' and isnull(TabFamCli.ConsideraWT,0)=1 ");
				sqlConsulta.CommandText = strTXT.ToString();

				int intQTDNOVA = classDiversos.drint(sqlConsulta.ExecuteScalar());
				sqlConsulta.Dispose();
				sqlConnCon.Close();
				sqlConnCon.Dispose();

				if (intQTDNOVA > intQTD)
				{
					for (int x = 0; x < 3; x++)
					{
						System.Threading.Thread.Sleep(300);
						MessageBeep(0x00000000);
					}
				}			
			}
			catch
			{
			}
			// Disposing after the try also releases the connection when the query failed; Dispose
			// may be called more than once.
			sqlConnCon.Dispose();

		}

		/// <summary>
		/// True if at least one open row with this order number exists; unlike the list query it
		/// doesn't filter by client family. Any failure returns false, which butSeleccionar_Click
		/// treats as the order already satisfied by someone else.
		/// </summary>
		private bool CheckEncomenda(string numero)
		{
            bool ok = false;
			SqlConnection sqlConnCon = new SqlConnection();

			try
			{
				sqlConnCon.ConnectionString = MainMod.ConnStrDBSQL(5);
				sqlConnCon.Open();

				SqlCommand sqlConsulta = new SqlCommand();
				sqlConsulta.Connection = sqlConnCon;
				sqlConsulta.CommandText = "Select  CodCliente as cliente,Descricao as cliented,numenc,numregisto from climovenc with (nolock)  where situacao='A' and numenc=@numenc";
				sqlConsulta.Parameters.AddWithValue("@numenc", numero);
								
				SqlDataReader dtrLinha;
				dtrLinha = sqlConsulta.ExecuteReader();

				while (dtrLinha.Read())
				{
					ok = true ;
				}

				sqlConsulta.Dispose();
				sqlConnCon.Close();
				sqlConnCon.Dispose();
			}
			catch
			{
				
			}
			sqlConnCon.Dispose();

            return ok;
		}

		/// <summary>
		/// The timer is off while the grid is cleared and refilled, so no count runs against it
		/// mid-load; it comes back on even after a failed load, whose error is shown in
		/// formMensagem.
		/// </summary>
		private void CarregaEncomendas()
		{
			timerVerifica.Enabled = false;

			m_gridEncomendas.LimpaTudo();

			SqlConnection sqlConnCon = new SqlConnection();
			sqlConnCon.ConnectionString = MainMod.ConnStrDBSQL(5);

			try
			{
				sqlConnCon.Open();

				SqlCommand sqlConsulta = new SqlCommand();
				sqlConsulta.Connection = sqlConnCon;

				System.Text.StringBuilder strTXT = new System.Text.StringBuilder();
				strTXT.Append(" Select  climovenc.CodCliente as cliente,climovenc.Descricao as cliented,climovenc.numenc,climovenc.numregisto ");
				strTXT.Append(" from climovenc with (nolock) ");
				strTXT.Append(" Inner Join Clientes on climovenc.codcliente=clientes.codigo ");
				strTXT.Append(" Inner Join TabFamCli on Clientes.Familia=TabFamCli.codigo ");
				strTXT.Append(" where climovenc.situacao='A' and isnull(TabFamCli.ConsideraWT,0)=1 ");
				strTXT.Append(" order by climovenc.descricao,climovenc.numenc ");
				sqlConsulta.CommandText = strTXT.ToString();

				SqlDataAdapter objAdaptador = new
					SqlDataAdapter(sqlConsulta);
				DataTable dtsDados = new DataTable();
				objAdaptador.Fill(dtsDados);

				m_gridEncomendas.Carrega(dtsDados);
				// Row 1 is the first one below the fixed row.
				m_gridEncomendas.SeleccionaItem(1);

				dtsDados.Dispose();
				objAdaptador.Dispose();
				sqlConsulta.Dispose();
				sqlConnCon.Close();
			}
			catch (Exception exception)
			{
				formMensagem msg = new formMensagem("Não foi possível carregar a lista de encomendas!", exception.Message, System.Drawing.Color.Red, System.Drawing.Color.Black);
				msg.ShowDialog();
			}
			
			sqlConnCon.Dispose();
			timerVerifica.Enabled = true;
		}

		private void formEncomendas_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is on, so these keys arrive even while the grid has focus; KeyData
			// includes modifiers, so Shift+1 matches nothing.
			switch (e.KeyData)
			{
				case Keys.D1: { butSeleccionar_Click(new object(), new System.EventArgs()); break; }
				case Keys.D0: { butSair_Click(new object(), new System.EventArgs()); break; }
				case Keys.D2: { butRefresh_Click(new object(), new System.EventArgs()); break; }
			}
		}

		/// <summary>
		/// Records this form as the active one in MainMod's shared state; Deactivate clears only
		/// the flag.
		/// </summary>
		private void formEncomendas_Activated(object sender, System.EventArgs e)
		{
			MainMod.formActiva = this;
			MainMod.formActivada = true;
		}

		private void formEncomendas_Deactivate(object sender, System.EventArgs e)
		{
			MainMod.formActivada = false;

		}

		/// <summary>
		/// The timer stays off for the whole selection: CarregaEncomendas or the refresh turns it
		/// back on, and the empty-list and error paths enable it directly. Rows.Count &gt; 1 means
		/// at least one order under the fixed row.
		/// </summary>
		private void butSeleccionar_Click(object sender, System.EventArgs e)
		{

			timerVerifica.Enabled = false;
			
			try
			{
				if (gridEncomendas.Rows.Count > 1)
				{
					cDiversos classDiversos = new cDiversos();

					MainMod.fwait.Mostra("Aguarde por Favor!");

					string numenc = m_gridEncomendas.GetValorColuna("numenc", -1).ToString();
					string cliente = m_gridEncomendas.GetValorColuna("cliente", -1).ToString();
					int numregisto = classDiversos.drint(m_gridEncomendas.GetValorColuna("numregisto", -1));

					// The list may be stale, so the order is checked again; if it is gone, the
					// list is refreshed.
					if (!CheckEncomenda(numenc))
					{
						MainMod.fwait.Hide();

						formMensagem msg = new formMensagem("Esta encomenda já foi satisfeita por outro utilizador!","Tente novamente!", System.Drawing.Color.Black, System.Drawing.Color.Black);
						msg.ShowDialog();
						butRefresh_Click(new object(), new System.EventArgs());
						return;
					}
				
					formEncomendasIns frmEncomenda = new formEncomendasIns(numenc, cliente, numregisto);
					// The wait window is always on top, so it goes before the order or the message opens.
					MainMod.fwait.Hide();
				
					// CloseLock runs only when ActivaLock succeeded, and only after the modal
					// dialog closes, so the lock spans the whole edit.
					if (frmEncomenda.ActivaLock())
					{
						frmEncomenda.ShowDialog();
						frmEncomenda.CloseLock();
					}
					else
					{
						formMensagem msg = new formMensagem("Encomenda em uso por outro utilizador!", "Não pode usar esta encomenda.Selecione outra por favor.", System.Drawing.Color.Black, System.Drawing.Color.Black);
						msg.ShowDialog();
					}
				
					frmEncomenda.Dispose();
					// Reloads whatever happened, so orders satisfied in the dialog or by others
					// drop off the list.
					CarregaEncomendas();
					m_gridEncomendas.SeleccionaItem(1);
					gridEncomendas.Focus();
				}
				else
					timerVerifica.Enabled = true;
			}
			catch (Exception)
			{
				MainMod.fwait.Hide();
				butRefresh_Click(new object(), new System.EventArgs());
				timerVerifica.Enabled = true;
			}
		}

		/// <summary>
		/// The timer stops first so no further count runs while the form closes.
		/// </summary>
		private void butSair_Click(object sender, System.EventArgs e)
		{
			timerVerifica.Enabled = false;
			m_gridEncomendas.Dispose();
			m_gridEncomendas = null;
			Close();
		}

		private void butRefresh_Click(object sender, System.EventArgs e)
		{
			MainMod.fwait.Mostra("Aguarde por Favor!");
			CarregaEncomendas();
			MainMod.fwait.Hide();
		}

		/// <summary>
		/// Fires every 15000 ms, as set in InitializeComponent.
		/// </summary>
		private void timerVerifica_Tick(object sender, System.EventArgs e)
		{
			VerificaNovasEncomendas();
		}

		/// <summary>
		/// Limpar os recursos que estão a ser usados.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Código gerado pelo Windows Form Designer

		/// <summary>
		/// Método necessário para suporte do designer - não modifique 
		/// o conteúdo deste método com o editor de código.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formEncomendas));
            this.gridEncomendas = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.butSeleccionar = new System.Windows.Forms.Button();
            this.butSair = new System.Windows.Forms.Button();
            this.butRefresh = new System.Windows.Forms.Button();
            this.timerVerifica = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // gridEncomendas
            // 
            this.gridEncomendas.AutoResize = false;
            this.gridEncomendas.BackColor = System.Drawing.SystemColors.Window;
            this.gridEncomendas.Cols.Count = 1;
            this.gridEncomendas.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
            this.gridEncomendas.ForeColor = System.Drawing.SystemColors.WindowText;
            this.gridEncomendas.Location = new System.Drawing.Point(1, 26);
            this.gridEncomendas.Name = "gridEncomendas";
            this.gridEncomendas.Rows.Count = 1;
            this.gridEncomendas.Size = new System.Drawing.Size(318, 211);
            this.gridEncomendas.StyleInfo = resources.GetString("gridEncomendas.StyleInfo");
            this.gridEncomendas.SupportInfo = "qAAhAegAFQHDACkBWgFaAQ4BYwFDAcgADgHQABQBdABLAboA+gD7AGQA+wCbAHIAaACuABkBSQAFAewAYACvAN0A";
            this.gridEncomendas.TabIndex = 0;
            // 
            // butSeleccionar
            // 
            this.butSeleccionar.Location = new System.Drawing.Point(0, 3);
            this.butSeleccionar.Name = "butSeleccionar";
            this.butSeleccionar.Size = new System.Drawing.Size(113, 20);
            this.butSeleccionar.TabIndex = 1;
            this.butSeleccionar.Text = "1 - Seleccionar";
            this.butSeleccionar.Click += new System.EventHandler(this.butSeleccionar_Click);
            // 
            // butSair
            // 
            this.butSair.Location = new System.Drawing.Point(246, 3);
            this.butSair.Name = "butSair";
            this.butSair.Size = new System.Drawing.Size(72, 20);
            this.butSair.TabIndex = 2;
            this.butSair.Text = "0 - Sair";
            this.butSair.Click += new System.EventHandler(this.butSair_Click);
            // 
            // butRefresh
            // 
            this.butRefresh.Location = new System.Drawing.Point(137, 3);
            this.butRefresh.Name = "butRefresh";
            this.butRefresh.Size = new System.Drawing.Size(87, 20);
            this.butRefresh.TabIndex = 3;
            this.butRefresh.Text = "2 - Refresh";
            this.butRefresh.Click += new System.EventHandler(this.butRefresh_Click);
            // 
            // timerVerifica
            // 
            this.timerVerifica.Interval = 15000;
            this.timerVerifica.Tick += new System.EventHandler(this.timerVerifica_Tick);
            // 
            // formEncomendas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.butRefresh);
            this.Controls.Add(this.butSair);
            this.Controls.Add(this.butSeleccionar);
            this.Controls.Add(this.gridEncomendas);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formEncomendas";
            this.Text = "Lista de Encomendas";
            this.Deactivate += new System.EventHandler(this.formEncomendas_Deactivate);
            this.Load += new System.EventHandler(this.formEncomendas_Load);
            this.Activated += new System.EventHandler(this.formEncomendas_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formEncomendas_KeyUp);
            this.ResumeLayout(false);

		}
        #endregion
    }
}
