/*
 * Holds the review state for one order: the order number, control number and client given to the
 * constructor. On Load it defines the grid columns, three visible and the rest hidden keys, then
 * LoadEncomenda reads the order's finished lines into dt_encomenda and the grid, and
 * PoeRoturasVermelhas colours the stock-outs. butEliminar removes one line, its stock movements
 * and its stock-out mark in a single transaction, then closes the form with Retry. F12 and Enter
 * act as the two buttons.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace JalroMex
{
    /// <summary>
    /// Shows the picked lines of a finished order, marks stock-outs in red, and lets the user
    /// delete a line. The caller reads DialogResult: OK continues, Retry means a delete was tried
    /// and the order must be rebuilt.
    /// </summary>
    public class formVerEncomenda : System.Windows.Forms.Form
    {

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button butFinalizar;
        private C1.Win.C1FlexGrid.C1FlexGrid gridEncomenda;
        private System.Windows.Forms.Button butEliminar;
        private System.Windows.Forms.Label labelEncomenda;
        private Browse m_gridEncomenda;
        private int m_numregisto_encomendabase = 0;
        /// <summary>
        /// Holds every loaded line of the order; the delete handler scans it for all lines that
        /// share the chosen numordem.
        /// </summary>
        private System.Data.DataTable dt_encomenda;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formVerEncomenda));
            this.butFinalizar = new System.Windows.Forms.Button();
            this.gridEncomenda = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.butEliminar = new System.Windows.Forms.Button();
            this.labelEncomenda = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // butFinalizar
            // 
            this.butFinalizar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butFinalizar.Location = new System.Drawing.Point(211, 213);
            this.butFinalizar.Name = "butFinalizar";
            this.butFinalizar.Size = new System.Drawing.Size(106, 24);
            this.butFinalizar.TabIndex = 10;
            this.butFinalizar.Text = "Enter - Continuar";
            this.butFinalizar.Click += new System.EventHandler(this.butFinalizar_Click);
            // 
            // gridEncomenda
            // 
            this.gridEncomenda.AllowEditing = false;
            this.gridEncomenda.AllowResizing = C1.Win.C1FlexGrid.AllowResizingEnum.None;
            this.gridEncomenda.AllowSorting = C1.Win.C1FlexGrid.AllowSortingEnum.None;
            this.gridEncomenda.AutoResize = false;
            this.gridEncomenda.BackColor = System.Drawing.SystemColors.Window;
            this.gridEncomenda.Cols.Count = 1;
            this.gridEncomenda.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
            this.gridEncomenda.ForeColor = System.Drawing.SystemColors.WindowText;
            this.gridEncomenda.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.gridEncomenda.Location = new System.Drawing.Point(1, 26);
            this.gridEncomenda.Name = "gridEncomenda";
            this.gridEncomenda.Rows.Count = 1;
            this.gridEncomenda.Size = new System.Drawing.Size(316, 181);
            this.gridEncomenda.StyleInfo = resources.GetString("gridEncomenda.StyleInfo");
            this.gridEncomenda.SupportInfo = "PwBGAbYAagE6AD0BkABQAVoB4wAfAUwB6wAIARUBwQD/ANEAYAHoABcB1gAiAdQANQCKAHoAKQE8ANo" +
                "AdQAaAQ==";
            this.gridEncomenda.TabIndex = 9;
            // 
            // butEliminar
            // 
            this.butEliminar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butEliminar.Location = new System.Drawing.Point(3, 213);
            this.butEliminar.Name = "butEliminar";
            this.butEliminar.Size = new System.Drawing.Size(106, 24);
            this.butEliminar.TabIndex = 11;
            this.butEliminar.Text = "P1 - Eliminar Linha";
            this.butEliminar.Click += new System.EventHandler(this.butEliminar_Click);
            // 
            // labelEncomenda
            // 
            this.labelEncomenda.Location = new System.Drawing.Point(3, 0);
            this.labelEncomenda.Name = "labelEncomenda";
            this.labelEncomenda.Size = new System.Drawing.Size(314, 23);
            this.labelEncomenda.Text = "label1";
            // 
            // formVerEncomenda
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.labelEncomenda);
            this.Controls.Add(this.butEliminar);
            this.Controls.Add(this.butFinalizar);
            this.Controls.Add(this.gridEncomenda);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formVerEncomenda";
            this.Text = "Finalizar Encomenda";
            this.Deactivate += new System.EventHandler(this.formVerEncomenda_Deactivate);
            this.Load += new System.EventHandler(this.formVerEncomenda_Load);
            this.Activated += new System.EventHandler(this.formVerEncomenda_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formVerEncomenda_KeyUp);
            this.ResumeLayout(false);
        }
        #endregion

        string m_numenc = "";
        string m_numcontrolo = "";
        string m_cliente = "";
        /// <summary>
        /// The fields are set before InitializeComponent, and Browse is created after it, because
        /// it wraps the grid that InitializeComponent creates.
        /// </summary>
        public formVerEncomenda(string numenc,int numreg_encbase,string numcontrolo,string cliente)
        {
            m_cliente = cliente;
            m_numenc = numenc;
            m_numregisto_encomendabase = numreg_encbase;
            m_numcontrolo = numcontrolo;
            InitializeComponent();
            m_gridEncomenda = new Browse(gridEncomenda);
            labelEncomenda.Text = string.Format("Encomenda Nº: {0} Terminada",numenc);
        }

        private void formVerEncomenda_Load(object sender, EventArgs e)
        {
            dt_encomenda = new System.Data.DataTable();
             // The second argument of each column is the query field it shows; the visible columns
             // are product name, price and quantity.
             m_gridEncomenda.CriaColuna("Produto", "produtod", "L", 190, typeof(string), "", false,true,false,"",false);
             m_gridEncomenda.CriaColuna("Preço", "precovenda", "R", 60, typeof(Double), MainMod.FormatDecimaisPreco,false,true,false,"",false);
             m_gridEncomenda.CriaColuna("Quant.", "quantidade", "R", 60, typeof(Double), MainMod.FormatDecimaisQuantidade, false, true, false, "", false);
             // The remaining columns are hidden but carry the keys that the delete handler reads
             // back from the current row.
             bool visivel = false;
             m_gridEncomenda.CriaColuna("", "rotura", "L", 220, typeof(string), "", false, visivel, false, "", false);
             m_gridEncomenda.CriaColuna("", "numregisto", "L", 220, typeof(int), "", false, visivel, false, "", false);
             m_gridEncomenda.CriaColuna("", "numordem", "L", 220, typeof(string), "", false, visivel, false, "", false);
             m_gridEncomenda.CriaColuna("", "numregi", "L", 220, typeof(Int32), "", false, visivel, false, "", false);
             m_gridEncomenda.CriaColuna("", "numcontrolo", "L", 220, typeof(string), "", false, visivel, false, "", false);
             m_gridEncomenda.CriaColuna("", "codproduto", "L", 180, typeof(string), "", false, visivel, false, "", false);

            LoadEncomenda();
        }

        private void LoadEncomenda()
        {

            // The using block closes the connection even if Fill throws.
            using (SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10)))
            {
                Conn.Open();
                SqlCommand command = new SqlCommand();
                command.Connection = Conn;
            

                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                sql.Append(" Select  clilinenc.rotura,clilinenc.numregi,clilinenc.numregisto,clilinenc.numordem,clilinenc.obslinha,clilinenc.CodProduto,clilinenc.Descricao,clilinenc.Precovenda,clilinenc.Quantidade,");
                sql.Append(" produtos.FormulaLote,produtos.ControlaDataValidade_Fabrico,produtos.lote,produtos.CtrlExistencia,clilinenc.numcontrolo, ");
                sql.Append(" clilinenc.datamov,clilinenc.Desc1,clilinenc.Desc2,clilinenc.Desc3,produtos.descricao as produtod ");
                sql.Append(" from clilinenc with (nolock) ");
                sql.Append(" inner join produtos on clilinenc.codproduto=produtos.codigo ");
                // Only 'S' lines already marked as picked (estado_pda 1) are read; a null
                // estado_pda counts as 0, so those lines are excluded.
                sql.Append(" where clilinenc.tipomov='S' and clilinenc.numenc=@numenc and isnull(estado_pda,0)=1 ");
                sql.Append(" Order by clilinenc.numregisto ");

                command.CommandText = sql.ToString();
                command.Parameters.AddWithValue("@numenc", m_numenc ?? "");

                SqlDataAdapter sqlda = new SqlDataAdapter(command);
         
                System.Data.DataTable dt_grid = new System.Data.DataTable();
                // The full result is kept in dt_encomenda for the delete handler, separately from
                // the table shown in the grid.
                sqlda.Fill(dt_encomenda);

                sql.Append(" and clilinenc.forcada=0 ");
                sqlda.Fill(dt_grid);
                sqlda.Dispose();

                m_gridEncomenda.Carrega(dt_grid);

                command.Dispose();
                Conn.Close();
            }
            // This runs after Carrega, so the grid rows to colour already exist.
            PoeRoturasVermelhas();
        }

        private void PoeRoturasVermelhas()
        {
            foreach (C1.Win.C1FlexGrid.Row rowAux in gridEncomenda.Rows)
            {
                // Row 0 is the grid's header row and is skipped.
                if (rowAux.Index > 0)
                {

                  string r= m_gridEncomenda.GetValorColuna("rotura",rowAux.Index).ToString();
                  // A rotura made only of spaces counts as no stock-out.
                  if (r.Trim().Length > 0)
                    {
                        rowAux.StyleNew.BackColor = System.Drawing.Color.Red;
                   }
                }
            }
        }

        private void butEliminar_Click(object sender, EventArgs e)
        {
            // An empty review has no current line to delete.
            if (gridEncomenda.Rows.Count <= 1)
                return;

            MainMod.fwait.Mostra("Aguarde por Favor!");

                //
                // Apaga Linha de Encomenda
                //
                SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
                Conn.Open();
                // The movement deletes, the line delete, the status reset and the stock-out clear
                // are grouped in one transaction, so they commit or roll back together.
                SqlTransaction tr = Conn.BeginTransaction();
                SqlCommand command = new SqlCommand();
                command.Connection = Conn;
                command.Transaction = tr;

                try
                {
                    // Index -1 is passed so Browse reads the current row; these hidden columns
                    // identify the line.
                    string n_order = m_gridEncomenda.GetValorColuna("numordem", -1).ToString().Trim();
                    string codproduto = m_gridEncomenda.GetValorColuna("codproduto", -1).ToString().Trim();
                    cDiversos d = new cDiversos();

                    // The parameters are added once and reused as CommandText changes; a parameter
                    // that a statement does not use is sent but ignored.
                    command.Parameters.AddWithValue("@numenc", m_numenc ?? "");
                    command.Parameters.AddWithValue("@numordem", n_order);

                    // Each loaded line with the chosen numordem contributes its numregi, and the
                    // movproduto rows for each are deleted one by one.
                    for (int w = 0; w < dt_encomenda.Rows.Count; w++)
                    {
                         int regi = d.drint(dt_encomenda.Rows[w]["numregi"]);
                         string numordem = dt_encomenda.Rows[w]["numordem"].ToString().Trim();
                         if (numordem == n_order)
                         {
                           // regi comes from drint, so an integer is written into the SQL text.
                           command.CommandText = string.Format("Delete from movproduto where RegiEncomenda={0} and tipoencomenda='Cli' and numencomenda=@numenc",regi);
                           command.ExecuteNonQuery();
                         }
                    }

                    // The 'S' lines are deleted first, so the status reset below only touches the
                    // lines of other movement types that share the numordem.
                    command.CommandText = "Delete from clilinenc where numenc=@numenc and numordem=@numordem and tipomov='S'";
                    command.ExecuteNonQuery();

                    // Setting estado_pda to 0 returns those lines to the unpicked state.
                    command.CommandText = "update clilinenc set estado_pda=0 where numenc=@numenc and numordem=@numordem ";
                    command.ExecuteNonQuery();

                    // The stock-out mark in ReqPedidosCopia is cleared only when the order has a
                    // control number.
                    if (m_numcontrolo.Trim().Length > 0)
                    {
                        command.Parameters.AddWithValue("@numcontrolo", m_numcontrolo);
                        command.Parameters.AddWithValue("@cliente", m_cliente ?? "");
                        command.Parameters.AddWithValue("@produto", codproduto);
                        command.CommandText = "Update ReqPedidosCopia set rotura='' where numcontrolo=@numcontrolo and cliente=@cliente and produto=@produto";
                        command.ExecuteNonQuery();
                    }
                    
                    tr.Commit();
                  }
                  catch (SqlException sqlExc)
                  {
                    // Rolling back undoes any deletes that already ran, leaving the order as it
                    // was.
                    tr.Rollback();
                    formMensagem msg = new formMensagem("Ocorreu um erro ao tentar eliminar a linha da encomenda", sqlExc.Message, Color.Black, Color.Red);
                    msg.ShowDialog();
                  }

                  command.Dispose();
                  Conn.Close();
                  Conn.Dispose();

                  // The cached lines are discarded because the form is about to close and the
                  // order will be rebuilt.
                  dt_encomenda.Clear();
                  dt_encomenda.Dispose();
                  MainMod.fwait.Hide();

                  // Refaz a Encomenda
                  this.DialogResult = DialogResult.Retry;
        }

        private void butFinalizar_Click(object sender, EventArgs e)
        {
            // OK closes the modal form and tells the caller to continue with the order as
            // reviewed.
            this.DialogResult = DialogResult.OK;
        }

        private void formVerEncomenda_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                // F12 runs the same path as the delete button, including the check for an empty
                // grid.
                case Keys.F12:
                    this.butEliminar_Click(new object(), new System.EventArgs());
                    break;
                case Keys.Return:
                    butFinalizar_Click(new object(), new System.EventArgs());
                    break;
            }
        }

        private void formVerEncomenda_Deactivate(object sender, EventArgs e)
        {
            // Only the flag is cleared; formActiva keeps pointing at this form.
            MainMod.formActivada = false;
        }

        private void formVerEncomenda_Activated(object sender, EventArgs e)
        {
            // Marks this form as active and sets the flag that the Deactivate handler clears.
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }

    }
}
