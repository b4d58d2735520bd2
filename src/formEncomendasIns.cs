/*
 * Lets the user choose how much of each open line of one order to dispatch, then posts those lines
 * to the database. The constructor wraps the grid in Browse. Load defines the columns, reads the
 * order's control number from climovenc and fills the grid from clilinenc. Finalizing posts each
 * line through EuroGest inside one transaction and marks each posted line estado_pda=1. It then
 * either closes the order or reloads the remaining lines. ActivaLock and CloseLock own m_connLock,
 * a connection separate from the short-lived ones that each step opens and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace JalroMex
{
    /// <summary>
    /// Aviamento de uma encomenda: lista as linhas por aviar, deixa alterar a quantidade e, ao
    /// finalizar, lança as linhas de venda numa só transacção e mostra-as em formVerEncomenda.
    /// Enquanto o ecrã vive mantém a ligação que segura o lock da encomenda.
    /// </summary>
    public class formEncomendasIns : System.Windows.Forms.Form
    {
        /// <summary>
        /// Browse wrapper over gridLinhas; cell values are read and written through it by field
        /// name rather than by grid column index.
        /// </summary>
        private Browse m_gridLinhas;
        /// <summary>
        /// Kept open between ActivaLock and CloseLock; null whenever no lock connection is held.
        /// </summary>
        private SqlConnection m_connLock;
        private string m_numenc = "";
        private string m_cliente = "";
        /// <summary>
        /// Control number read in Load from climovenc. It is empty when the query returns nothing,
        /// which also makes finalizing skip the ReqPedidosCopia update.
        /// </summary>
        private string m_numcontrolo = "";
        /// <summary>
        /// Key of the order's climovenc row, used both to read numcontrolo and to close the order.
        /// </summary>
        private int m_numregisto = 0;

        private System.ComponentModel.IContainer components;
        private C1.Win.C1FlexGrid.C1FlexGrid gridLinhas;
        private System.Windows.Forms.Button butQuantidade;
        private System.Windows.Forms.Button butFinalizar;
        private System.Windows.Forms.Button butSair;
        private System.Windows.Forms.Label labelEncomenda;

        public formEncomendasIns(string numenc, string cliente, int numregisto)
        {
            m_numenc = numenc;
            m_cliente = cliente;
            m_numregisto = numregisto;
            InitializeComponent();
            // Must come after InitializeComponent, which creates gridLinhas.
            m_gridLinhas = new Browse(gridLinhas);
            labelEncomenda.Text = string.Format("Encomenda Nº: {0} Cliente: {1}", numenc, cliente);
        }

        /// <summary>
        /// Abre a ligação que fica aberta enquanto o ecrã vive e cria nela o lock da encomenda.
        /// </summary>
        public bool ActivaLock()
        {
            bool ok = false;
            try
            {
                m_connLock = new SqlConnection(MainMod.ConnStrDBSQL());
                m_connLock.Open();
                EuroGest eg = new EuroGest();
                ok = eg.ActivaLock(m_connLock, m_numenc);
            }
            catch
            {
            }
            // Any exception while opening or locking ends here as false. The connection is then
            // released, so a false result never leaves m_connLock set.
            if (!ok)
                CloseLock();
            return ok;
        }

        /// <summary>
        /// Fecha a ligação do lock; o pool é limpo para que a sessão termine e o lock fique livre.
        /// </summary>
        public void CloseLock()
        {
            if (m_connLock != null)
            {
                // ClearPool runs before Close while the connection object is still valid. Setting
                // the field to null afterwards makes repeated calls do nothing.
                SqlConnection.ClearPool(m_connLock);
                m_connLock.Close();
                m_connLock.Dispose();
                m_connLock = null;
            }
        }

        private void formEncomendasIns_Load(object sender, System.EventArgs e)
        {
            // Column order here fixes the grid layout. codproduto and numordem get width 0, so
            // they are hidden but still read back by butFinalizar_Click to post and mark each
            // line.
            m_gridLinhas.CriaColuna("Produto", "produtod", "L", 170, typeof(string), "", false, true, false, "", false);
            m_gridLinhas.CriaColuna("Encom.", "quantidade", "R", 65, typeof(double), MainMod.FormatDecimaisQuantidade, false, true, false, "", false);
            m_gridLinhas.CriaColuna("Aviar", "quantaviar", "R", 65, typeof(double), MainMod.FormatDecimaisQuantidade, false, true, false, "", false);
            m_gridLinhas.CriaColuna("", "codproduto", "L", 0, typeof(string), "", false, false, false, "", false);
            m_gridLinhas.CriaColuna("", "numordem", "L", 0, typeof(string), "", false, false, false, "", false);

            try
            {
                // Only SqlException is caught. Because CarregaLinhas runs inside this try, a
                // failure loading the lines shows the same message and leaves the grid with no
                // lines.
                SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
                Conn.Open();
                SqlCommand command = new SqlCommand("Select numcontrolo from climovenc with (nolock) where numregisto=@numregisto", Conn);
                command.Parameters.AddWithValue("@numregisto", m_numregisto);
                object numcontrolo = command.ExecuteScalar();
                m_numcontrolo = numcontrolo == null ? "" : numcontrolo.ToString().Trim();
                command.Dispose();
                Conn.Close();
                Conn.Dispose();
                CarregaLinhas();
            }
            catch (SqlException sqlExc)
            {
                formMensagem msg = new formMensagem("Não foi possível carregar a encomenda!", sqlExc.Message, Color.Red, Color.Black);
                msg.ShowDialog();
            }
        }

        /// <summary>
        /// As linhas por aviar: as que não são de venda ('S') e ainda não foram tratadas no PDA.
        /// </summary>
        private void CarregaLinhas()
        {
            SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
            Conn.Open();
            SqlCommand command = new SqlCommand();
            command.Connection = Conn;
            // quantaviar starts as a copy of quantidade, so by default every line is dispatched in
            // full. Lines marked estado_pda=1 by an earlier finalize no longer appear, and a NULL
            // estado_pda counts as 0.
            command.CommandText = "Select descricao as produtod,quantidade,quantidade as quantaviar,codproduto,numordem from clilinenc with (nolock) where numenc=@numenc and tipomov<>'S' and isnull(estado_pda,0)=0 order by numregisto";
            command.Parameters.AddWithValue("@numenc", m_numenc);
            SqlDataAdapter sqlda = new SqlDataAdapter(command);
            DataTable dt_linhas = new DataTable();
            sqlda.Fill(dt_linhas);
            // The grid is cleared first because this method also runs again after a finalize, to
            // show what remains.
            m_gridLinhas.LimpaTudo();
            m_gridLinhas.Carrega(dt_linhas);
            m_gridLinhas.SeleccionaItem(1);
            sqlda.Dispose();
            command.Dispose();
            Conn.Close();
            Conn.Dispose();
        }

        private void formEncomendasIns_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.D1: { butQuantidade_Click(new object(), new System.EventArgs()); break; }
                case Keys.D2: { butFinalizar_Click(new object(), new System.EventArgs()); break; }
                case Keys.D0: { butSair_Click(new object(), new System.EventArgs()); break; }
                case Keys.Escape: { butSair_Click(new object(), new System.EventArgs()); break; }
            }
        }

        private void butQuantidade_Click(object sender, System.EventArgs e)
        {
            // Row 0 is the header, so a count above 1 means there is at least one line to edit.
            if (gridLinhas.Rows.Count > 1)
            {
                cDiversos d = new cDiversos();
                formEncomendasInsQuantidade formQuant = new formEncomendasInsQuantidade(d.drdouble(m_gridLinhas.GetValorColuna("quantaviar", -1)));
                if (formQuant.ShowDialog() == DialogResult.OK)
                {
                    // Only the grid value changes here; nothing is written to the database until
                    // finalizing reads quantaviar back.
                    m_gridLinhas.SetValorColuna("quantaviar", formQuant.evalQuantidade.Val, -1);
                }
                formQuant.Dispose();
                gridLinhas.Focus();
            }
        }

        /// <summary>
        /// Lança numa transacção cada linha com quantidade; sem stock fica como rotura, e um produto
        /// com lote fica por aviar. Depois mostra a encomenda: Retry volta a carregar as linhas, OK
        /// fecha a encomenda e o ecrã.
        /// </summary>
        private void butFinalizar_Click(object sender, System.EventArgs e)
        {
            MainMod.fwait.Mostra("Aguarde por Favor!");
            cDiversos d = new cDiversos();
            EuroGest eg = new EuroGest();
            string data = DateTime.Now.ToString("yyyy-MM-dd");
            string ano = DateTime.Now.Year.ToString();
            // ok stays true unless a SqlException rolls the transaction back; it decides whether
            // the order screen is shown afterwards.
            bool ok = true;

            // Leituras (produto, promoções) numa ligação fora da transacção.
            SqlConnection ConnLeitura = new SqlConnection(MainMod.ConnStrDBSQL(10));
            SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
            ConnLeitura.Open();
            Conn.Open();
            // command is bound to tr, and tr is also passed to each posting call, so the updates
            // made here commit or roll back together with those lines.
            SqlTransaction tr = Conn.BeginTransaction();
            SqlCommand command = new SqlCommand();
            command.Connection = Conn;
            command.Transaction = tr;

            try
            {
                // Starts at 1 to skip the header row. Lines with quantaviar of 0 or less are
                // skipped and stay unmarked, so they reappear on reload.
                for (int i = 1; i < gridLinhas.Rows.Count; i++)
                {
                    double quant = d.drdouble(m_gridLinhas.GetValorColuna("quantaviar", i));
                    if (quant <= 0)
                        continue;
                    string codproduto = m_gridLinhas.GetValorColuna("codproduto", i).ToString().Trim();
                    string numordem = m_gridLinhas.GetValorColuna("numordem", i).ToString().Trim();

                    Produto produto = new Produto();
                    produto.CarregaProduto(ConnLeitura, codproduto);

                    string encontrou = "", precovalor = "", precario = "", datapromo = "";
                    double preco = 0, desc1 = 0, desc2 = 0, desc3 = 0;
                    // Price and the three discounts come back through the ref arguments and feed
                    // the posting call below; the other ref outputs are not used here.
                    eg.VerTabDescontos(ConnLeitura, MainMod.Config_TipoPreco, MainMod.Config_TipoDesconto, MainMod.Config_Preco,
                        MainMod.Config_Desconto1, MainMod.Config_Desconto2, MainMod.Config_Desconto3, MainMod.Config_TabDescontosMandaDataVazia,
                        m_cliente, codproduto, MainMod.utilizador_armazem, data,
                        ref encontrou, ref preco, ref desc1, ref desc2, ref desc3, ref precovalor, ref precario, ref datapromo);

                    int r = eg.LancaMovPro_CliLinEnc(tr, produto, ano, data, preco, quant, desc1, desc2, desc3, m_cliente, m_numenc,
                        "", "", "", "", "", m_numcontrolo, "", numordem, 0, 0);
                    // After the retry below, r holds the second call's result, so that result is
                    // what the -1 test sees.
                    if (r == -2)
                    {
                        // Sem stock: a linha fica como rotura, sem movimento de stock.
                        r = eg.LancaMovPro_CliLinEnc(tr, produto, ano, data, preco, quant, desc1, desc2, desc3, m_cliente, m_numenc,
                            "", "", "", "", "", m_numcontrolo, "ROTURA", numordem, 1, quant);
                        // Runs only when the order has a control number. The ReqPedidosCopia row
                        // for this client and product is flagged with the same ROTURA text.
                        if (m_numcontrolo.Length > 0)
                        {
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@rotura", "ROTURA");
                            command.Parameters.AddWithValue("@numcontrolo", m_numcontrolo);
                            command.Parameters.AddWithValue("@cliente", m_cliente);
                            command.Parameters.AddWithValue("@produto", codproduto);
                            command.CommandText = "Update ReqPedidosCopia set rotura=@rotura where numcontrolo=@numcontrolo and cliente=@cliente and produto=@produto";
                            command.ExecuteNonQuery();
                        }
                    }
                    if (r == -1)
                    {
                        formMensagem msgLote = new formMensagem("Produto com lote!", string.Format("{0} fica por aviar.", produto.Descricao), Color.Black, Color.Black);
                        msgLote.ShowDialog();
                        // continue skips the estado_pda update, so this line stays open and is
                        // listed again on reload. Lines already posted in this loop still commit.
                        continue;
                    }

                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@numenc", m_numenc);
                    command.Parameters.AddWithValue("@numordem", numordem);
                    // Marks the line as handled so CarregaLinhas no longer lists it. The
                    // tipomov<>'S' filter matches the one used when loading.
                    command.CommandText = "update clilinenc set estado_pda=1 where numenc=@numenc and numordem=@numordem and tipomov<>'S'";
                    command.ExecuteNonQuery();
                }
                tr.Commit();
            }
            catch (SqlException sqlExc)
            {
                ok = false;
                tr.Rollback();
                MainMod.fwait.Hide();
                formMensagem msg = new formMensagem("Não foi possível finalizar a encomenda!", sqlExc.Message, Color.Red, Color.Black);
                msg.ShowDialog();
            }

            // Both connections are released after commit and after a SqlException rollback, before
            // any further dialog is shown.
            command.Dispose();
            Conn.Close();
            Conn.Dispose();
            ConnLeitura.Close();
            ConnLeitura.Dispose();
            MainMod.fwait.Hide();

            // After a rollback the screen stays open with the grid unchanged, so the user can try
            // again.
            if (!ok)
                return;

            formVerEncomenda formVer = new formVerEncomenda(m_numenc, m_numregisto, m_numcontrolo, m_cliente);
            DialogResult resultado = formVer.ShowDialog();
            formVer.Dispose();

            // OK closes the order and this screen. Any other result reloads the grid, which then
            // shows only the lines still unmarked.
            if (resultado == DialogResult.OK)
            {
                FechaEncomenda();
                Close();
            }
            else
            {
                CarregaLinhas();
            }
        }

        /// <summary>
        /// A encomenda passa de aberta ('A') a fechada ('F') e sai da lista.
        /// </summary>
        private void FechaEncomenda()
        {
            SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
            Conn.Open();
            // The situacao='A' condition makes this a no-op for an order that is already closed or
            // in any other state.
            SqlCommand command = new SqlCommand("update climovenc set situacao='F' where numregisto=@numregisto and situacao='A'", Conn);
            command.Parameters.AddWithValue("@numregisto", m_numregisto);
            command.ExecuteNonQuery();
            command.Dispose();
            Conn.Close();
            Conn.Dispose();
        }

        private void butSair_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void formEncomendasIns_Activated(object sender, System.EventArgs e)
        {
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }

        private void formEncomendasIns_Deactivate(object sender, System.EventArgs e)
        {
            MainMod.formActivada = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gridLinhas = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.butQuantidade = new System.Windows.Forms.Button();
            this.butFinalizar = new System.Windows.Forms.Button();
            this.butSair = new System.Windows.Forms.Button();
            this.labelEncomenda = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // gridLinhas
            //
            this.gridLinhas.AllowEditing = false;
            this.gridLinhas.AutoResize = false;
            this.gridLinhas.BackColor = System.Drawing.SystemColors.Window;
            this.gridLinhas.Cols.Count = 1;
            this.gridLinhas.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
            this.gridLinhas.ForeColor = System.Drawing.SystemColors.WindowText;
            this.gridLinhas.KeyActionEnter = C1.Win.C1FlexGrid.KeyActionEnum.None;
            this.gridLinhas.Location = new System.Drawing.Point(1, 46);
            this.gridLinhas.Name = "gridLinhas";
            this.gridLinhas.Rows.Count = 1;
            this.gridLinhas.Size = new System.Drawing.Size(318, 191);
            this.gridLinhas.TabIndex = 0;
            //
            // butQuantidade
            //
            this.butQuantidade.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butQuantidade.Location = new System.Drawing.Point(0, 3);
            this.butQuantidade.Name = "butQuantidade";
            this.butQuantidade.Size = new System.Drawing.Size(113, 20);
            this.butQuantidade.TabIndex = 1;
            this.butQuantidade.Text = "1 - Quantidade";
            this.butQuantidade.Click += new System.EventHandler(this.butQuantidade_Click);
            //
            // butFinalizar
            //
            this.butFinalizar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butFinalizar.Location = new System.Drawing.Point(128, 3);
            this.butFinalizar.Name = "butFinalizar";
            this.butFinalizar.Size = new System.Drawing.Size(104, 20);
            this.butFinalizar.TabIndex = 2;
            this.butFinalizar.Text = "2 - Finalizar";
            this.butFinalizar.Click += new System.EventHandler(this.butFinalizar_Click);
            //
            // butSair
            //
            this.butSair.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.butSair.Location = new System.Drawing.Point(246, 3);
            this.butSair.Name = "butSair";
            this.butSair.Size = new System.Drawing.Size(72, 20);
            this.butSair.TabIndex = 3;
            this.butSair.Text = "0 - Sair";
            this.butSair.Click += new System.EventHandler(this.butSair_Click);
            //
            // labelEncomenda
            //
            this.labelEncomenda.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelEncomenda.Location = new System.Drawing.Point(3, 26);
            this.labelEncomenda.Name = "labelEncomenda";
            this.labelEncomenda.Size = new System.Drawing.Size(314, 18);
            //
            // formEncomendasIns
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.labelEncomenda);
            this.Controls.Add(this.butSair);
            this.Controls.Add(this.butFinalizar);
            this.Controls.Add(this.butQuantidade);
            this.Controls.Add(this.gridLinhas);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formEncomendasIns";
            this.Text = "Aviar Encomenda";
            this.Deactivate += new System.EventHandler(this.formEncomendasIns_Deactivate);
            this.Load += new System.EventHandler(this.formEncomendasIns_Load);
            this.Activated += new System.EventHandler(this.formEncomendasIns_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.formEncomendasIns_KeyUp);
            this.ResumeLayout(false);
        }
    }
}
