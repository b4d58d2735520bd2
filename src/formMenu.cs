/*
 * Main menu form. On load it reads config.xml through MainMod.LoadConfig, then loads the company
 * and user setup into MainMod through LoadConfiguracoesEmpresa. A red ForeColor on the orders
 * button is the flag that stops formEncomendas from opening; it is set on a failed load or when
 * the user has no warehouse. The keys 1, 2 and 0 act as the three buttons, and
 * Activated/Deactivate keep MainMod.formActiva and formActivada current.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;


namespace JalroMex
{
    public partial class formMenu : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button butEncomendas;
        private System.Windows.Forms.Button butConfiguracoes;
        private System.Windows.Forms.Button butSair;
        private System.Windows.Forms.Label labelData;
        private System.Windows.Forms.Label labelUtilizador;
        private System.Windows.Forms.Timer timerFocus;

        #region Constructor
        public formMenu()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        #endregion

        #region Método formMenu_Load
        private void formMenu_Load(object sender, EventArgs e)
        {


            // The wait form covers only the file read; it is hidden before the database work, so
            // SQL errors are shown as separate dialogs.
            MainMod.fwait.Mostra("Aguarde");
            MainMod.LoadConfig();
            MainMod.fwait.Hide();
            // This must follow LoadConfig, because the connection string is built from the server,
            // login and password that LoadConfig sets.
            if (!LoadConfiguracoesEmpresa())
            {
                this.butEncomendas.ForeColor = Color.Red;
            }

            // This is checked even after a failed load; at startup the warehouse is still empty
            // unless the user query found a match.
            if (MainMod.utilizador_armazem.Trim() == "")
            {
                formMensagem msg = new formMensagem("Este Utilizador não tem armazem definido!", "Não pode trabalhar encomendas!", Color.Red, Color.Black);
                msg.ShowDialog();
                this.butEncomendas.ForeColor = Color.Red;
            }

            // ToLongDateString follows the current culture's long date pattern.
            labelData.Text = System.DateTime.Now.ToLongDateString();
            labelUtilizador.Text = string.Format("Utilizador :{0}", MainMod.utilizador_codigo);
        }
        #endregion

        #region Método LoadConfiguracoesEmpresa
        /// <summary>
        /// Loads company number formats and exchange rate, then the current user's warehouse and
        /// pricing setup, then what that user's movement type affects. Returns false only on a
        /// SqlException, with the message already shown; missing rows leave earlier values
        /// untouched, except the warehouse, which is cleared when no user row matches.
        /// </summary>
        bool LoadConfiguracoesEmpresa()
        {
            bool letudook = true;

            // A 10-second connect timeout is used here, rather than the 5-second default of the
            // parameterless overload.
            SqlConnection Conn = new SqlConnection(MainMod.ConnStrDBSQL(10));
            try
            {
                Conn.Open();

                SqlCommand command = new SqlCommand();
                command.Connection = Conn;

                command.CommandText = "Select CasaDec,Cambiodef,Valcambiodef,CasaDecPreco,CasaDecQuant,TabDescontosMandaDataVazia from ParamGeral ";
                SqlDataReader rd = command.ExecuteReader();
                // Only the first row of ParamGeral is used. With no row, the decimals, formats and
                // exchange rate keep their earlier values.
                if (rd.Read())
                {
                    cDiversos d = new cDiversos();
                    MainMod.DecimaisGeral = d.drint(rd["Casadec"]);
                    MainMod.DecimaisPreco = d.drint(rd["CasadecPreco"]);
                    MainMod.DecimaisQuantidade = d.drint(rd["CasadecQuant"]);
                    // The format strings are built once here; grids such as formVerEncomenda's use
                    // them for their price and quantity columns.
                    MainMod.FormatDecimaisPreco = d.CriaFormatDecimais(MainMod.DecimaisPreco);
                    MainMod.FormatDecimaisQuantidade = d.CriaFormatDecimais(MainMod.DecimaisQuantidade);
                    MainMod.Config_TabDescontosMandaDataVazia = rd["TabDescontosMandaDataVazia"].ToString();
                    MainMod.cambio = rd["cambiodef"].ToString();
                    MainMod.valcambio = d.drdouble(rd["valcambiodef"]);
                }
                rd.Close();

                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                sql.Append(" select utilizador.codigo as codigo,utilizador.login,utilconfgeral.armazem,");
                sql.Append(" utilconfgeral.precario,utilconfgeral.pvp,utilconfgeral.descontos,");
                sql.Append(" utilconfgeral.desconto1,utilconfgeral.desconto2,utilconfgeral.desconto3, ");
                sql.Append(" utilconfgeral.caixa,utilconfgeral.tipofac,utilconfgeral.venddef,utilconfgeral.vendedorutil ");
                sql.Append(" from utilizador");
                sql.Append(" inner join utilconfgeral on utilizador.codigo=utilconfgeral.utilizador");
                // The query has no WHERE clause; the matching user row is found in the loop below.
                command.CommandText = sql.ToString();

                rd = command.ExecuteReader();
                // Every user row is read and matched by login without regard to case, because the
                // SQL login from config.xml is also the application user. A login with no row
                // keeps no earlier user's warehouse, so its orders stay blocked.
                MainMod.utilizador_armazem = "";
                while (rd.Read())
                {
                    if (MainMod.SQLLogin.ToLower() == rd["login"].ToString().ToLower())
                    {
                        MainMod.utilizador_codigo = rd["codigo"].ToString();
                        MainMod.utilizador_armazem = rd["armazem"].ToString();
                        MainMod.utilizador_caixa = rd["caixa"].ToString();
                        MainMod.utilizador_tipomov = rd["tipofac"].ToString();
                        MainMod.utilizador_venddef = rd["venddef"].ToString();
                        MainMod.utilizador_vendedorutil = rd["vendedorutil"].ToString();
                        MainMod.Config_Preco = rd["pvp"].ToString();
                        MainMod.Config_TipoPreco = rd["precario"].ToString();
                        MainMod.Config_TipoDesconto = rd["descontos"].ToString();
                        MainMod.Config_Desconto1 = rd["desconto1"].ToString();
                        MainMod.Config_Desconto2 = rd["desconto2"].ToString();
                        MainMod.Config_Desconto3 = rd["desconto3"].ToString();
                        // Only the first matching login is used.
                        break;
                    }
                }
                rd.Close();

                command.CommandText = "Select AfectaCli,AfectaSTK from TabTipoMov with(nolock) Where Codigo=@codigo";
                // If no user matched, the earlier tipomov (empty at startup) is looked up. If no
                // row is found, Tipo_AfectaCli and Tipo_AfectaStk keep their earlier values.
                command.Parameters.AddWithValue("@codigo", MainMod.utilizador_tipomov ?? "");

                rd = command.ExecuteReader();
                if (rd.Read())
                {
                    MainMod.Tipo_AfectaCli = rd["afectacli"].ToString();
                    MainMod.Tipo_AfectaStk = rd["afectastk"].ToString();
                }
                rd.Close();

                // This cleanup runs only on success; after a SqlException, the Dispose call below
                // the catch releases the connection. Disposing twice is allowed.
                command.Dispose();
                Conn.Close();
                Conn.Dispose();
            }
            catch (SqlException sqlExc)
            {
                letudook = false;
                formMensagem msg = new formMensagem("Não foi possível abrir a empresa!", sqlExc.Message, Color.Red, Color.Black);
                msg.ShowDialog();

            }
            Conn.Dispose();
            return letudook;
        }
        #endregion

        #region Método formMenu_KeyDown
        private void formMenu_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }
        #endregion

        #region Método formMenu_KeyUp
        private void formMenu_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyData includes modifiers, so Shift+1 does not match. The numeric-keypad digits are
            // different Keys values and are ignored.
            switch (e.KeyData)
            {

                case Keys.D1:
                    // The click handlers are called directly, so the red-button check in
                    // butEncomendas_Click still applies to the keyboard path.
                    butEncomendas_Click(new object(), new System.EventArgs());
                    break;
                case Keys.D2:
                    butConfiguracoes_Click(new object(), new System.EventArgs());
                    break;
                case Keys.D0:
                    butSair_Click(new object(), new System.EventArgs());
                    break;
            }
        }
        #endregion

        #region Método Ativa Form
        private void formMenu_Activated(object sender, System.EventArgs e)
        {
            // Records this menu as the active form so other code in MainMod can find it.
            MainMod.formActiva = this;
            MainMod.formActivada = true;
        }
        #endregion

        #region Método Desativa form
        private void formMenu_Deactivate(object sender, System.EventArgs e)
        {
            MainMod.formActivada = false;
        }
        #endregion

        private void butEncomendas_Click(object sender, EventArgs e)
        {

            // A red ForeColor means the company setup failed to load or the user has no warehouse,
            // so orders cannot be opened.
            if (this.butEncomendas.ForeColor != Color.Red)
            {
                // The orders form is modal and disposed after it closes, so each press builds a
                // new instance.
                formEncomendas frmEncomendas = new formEncomendas();
                frmEncomendas.ShowDialog();
                frmEncomendas.Dispose();
            }
        }

        /// <summary>
        /// Settings may change the server or login, so the company setup is reloaded and the block
        /// on orders is set or cleared from the result and, as at the start, the user's warehouse.
        /// </summary>
        private void butConfiguracoes_Click(object sender, EventArgs e)
        {
            formConfigura formconfig = new formConfigura();
            formconfig.ShowDialog();
            formconfig.Dispose();
            // The load runs first, so the warehouse test sees the value just reloaded.
            if (!LoadConfiguracoesEmpresa() || MainMod.utilizador_armazem.Trim() == "")
            {
                this.butEncomendas.ForeColor = Color.Red;
            }
            else
            {
                this.butEncomendas.ForeColor = Color.Black;
            }
        }

        private void butSair_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void timerFocus_Tick(object sender, EventArgs e)
        {

        }
    }

}
