/*
 * Loads one product row from the produtos table, joined to its sales VAT table in Tabiva, into
 * private fields exposed as read/write properties. CarregaProduto is the only code that touches
 * the database: it runs a parameterised query on a caller-supplied connection and copies the first
 * matching row into the fields. The properties only get and set those fields, so values changed
 * through them are never written back. A caller opens the connection, calls CarregaProduto, checks
 * its result and then reads the properties.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace JalroMex
{
    public class Produto
    {
        #region Declarações
        /// <summary>
        /// Every field starts as null or zero and changes only through its property setter or a
        /// CarregaProduto call that finds a row.
        /// </summary>
        private string m_Codigo = null;
        private string m_Descricao = null;
        /// <summary>
        /// The three cost fields come from the precomediocusto, ultprecocompra and ultprecocusto
        /// columns, in that order.
        /// </summary>
        private double m_PMCusto = 0;
        private double m_UPCompra = 0;
        private double m_UPCusto = 0;
        private string m_Fornecedor = null;
        private string m_Medic = null;
        private int m_ProdutoLote = 0;
        private string m_ControlaExistencia = null;
        private double m_IvaTaxaCompra = 0;
        private double m_IvaTaxaVenda = 0;
        private string m_IvaTabCompra = null;
        private string m_IvaTabVenda = null;
        /// <summary>
        /// Filled from tabiva.incluido of the Tabiva row whose codigo equals the product's
        /// ivatabvenda, so it follows the sales VAT table and not the purchase one.
        /// </summary>
        private int m_IvaIncluido = 0;
        private string m_UnidadeVenda = null;
        private string m_Vendedor = null;

        #endregion

        #region PropDeclarations
        /// <summary>
        /// None of the properties validates its value or touches the database.
        /// </summary>
        public string Codigo
        {
            get
            {
                return m_Codigo;
            }
            set
            {
                m_Codigo = value;
            }
        }
        public string Descricao
        {
            get
            {
                return m_Descricao;
            }
            set
            {
                m_Descricao = value;
            }
        }
        public double PMCusto
        {
            get
            {
                return m_PMCusto;
            }
            set
            {
                m_PMCusto = value;
            }
        }
        public double UPCompra
        {
            get
            {
                return m_UPCompra;
            }
            set
            {
                m_UPCompra = value;
            }
        }
        public double UPCusto
        {
            get
            {
                return m_UPCusto;
            }
            set
            {
                m_UPCusto = value;
            }
        }
        public string Fornecedor
        {
            get
            {
                return m_Fornecedor;
            }
            set
            {
                m_Fornecedor = value;
            }
        }
        public string Medic
        {
            get
            {
                return m_Medic;
            }
            set
            {
                m_Medic = value;
            }
        }
        public int ProdutoLote
        {
            get
            {
                return m_ProdutoLote;
            }
            set
            {
                m_ProdutoLote = value;
            }
        }
        public string ControlaExistencia
        {
            get
            {
                return m_ControlaExistencia;
            }
            set
            {
                m_ControlaExistencia = value;
            }
        }
        public double IvaTaxaCompra
        {
            get
            {
                return m_IvaTaxaCompra;
            }
            set
            {
                m_IvaTaxaCompra = value;
            }
        }
        public double IvaTaxaVenda
        {
            get
            {
                return m_IvaTaxaVenda;
            }
            set
            {
                m_IvaTaxaVenda = value;
            }
        }
        public string IvaTabCompra
        {
            get
            {
                return m_IvaTabCompra;
            }
            set
            {
                m_IvaTabCompra = value;
            }
        }
        public string IvaTabVenda
        {
            get
            {
                return m_IvaTabVenda;
            }
            set
            {
                m_IvaTabVenda = value;
            }
        }
        public int IvaIncluido
        {
            get
            {
                return m_IvaIncluido;
            }
            set
            {
                m_IvaIncluido = value;
            }
        }
        public string UnidadeVenda
        {
            get
            {
                return m_UnidadeVenda;
            }
            set
            {
                m_UnidadeVenda = value;
            }
        }
        public string Vendedor
        {
            get
            {
                return m_Vendedor;
            }
            set
            {
                m_Vendedor = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns true and fills every field when a row matches codigo, and false otherwise; conn
        /// must be open and not busy with another open reader.
        /// </summary>
        public bool CarregaProduto(SqlConnection conn, string codigo)
        {
            // Starts as true and becomes false only in the no-row branch.
            bool encontrou = true;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.Connection = conn;
            System.Text.StringBuilder sqlstr = new System.Text.StringBuilder();
            sqlstr.Append("select Produtos.codigo,Produtos.Descricao,VendedorHabitual,medic,unidadevenda,ivataxacompra,ivataxavenda,IvaTabVenda,IvaTabCompra,");
            sqlstr.Append(" precomediocusto,ultprecocompra,ultprecocusto,ForneceExterno,CtrlExistencia,lote,tabiva.incluido ");
            // with(nolock) reads without shared locks, so the row may reflect changes from
            // transactions that are not yet committed.
            sqlstr.Append(" from produtos  with(nolock)  ");
            // An inner join, so a product whose ivatabvenda has no matching Tabiva code returns no
            // row, and the method reports false even though the product exists.
            sqlstr.Append(" Inner join Tabiva on tabiva.codigo=produtos.ivatabvenda ");
            sqlstr.Append(" where Produtos.codigo=@codigo");
            // A null codigo is sent as an empty string, so the query looks for a product whose
            // code is '' instead of failing.
            cmd.Parameters.Add(new SqlParameter("@codigo", codigo ?? String.Empty));
            cmd.CommandText = sqlstr.ToString();
            // The connection must already be open; the reader is closed and the command
            // disposed even when a read throws, so the connection is not left busy.
            SqlDataReader dr = cmd.ExecuteReader();
            try
            {
                // Only the first row is read; if several rows matched, the rest are ignored.
                if (dr.Read())
                {
                    cDiversos d = new cDiversos();
                    // DBNull.ToString() returns an empty string, so NULL text columns end up as ""
                    // rather than null in these fields.
                    m_Codigo = dr["codigo"].ToString();
                    m_Descricao = dr["descricao"].ToString();
                    m_PMCusto = d.drdouble(dr["precomediocusto"]);
                    m_UPCompra = d.drdouble(dr["ultprecocompra"]);
                    m_UPCusto = d.drdouble(dr["ultprecocusto"]);
                    m_Fornecedor = dr["ForneceExterno"].ToString();
                    m_Medic = dr["medic"].ToString();
                    m_ProdutoLote = d.drint(dr["lote"]);
                    m_ControlaExistencia = dr["CtrlExistencia"].ToString();
                    m_IvaTaxaCompra = d.drdouble(dr["ivataxacompra"]);
                    m_IvaTaxaVenda = d.drdouble(dr["ivataxavenda"]);
                    // The column names here differ only in letter case from the select list; the
                    // reader's name lookup falls back to a case-insensitive match, so Ivatabvenda
                    // still finds IvaTabVenda.
                    m_IvaTabVenda = dr["Ivatabvenda"].ToString();
                    m_IvaTabCompra = dr["IvatabCompra"].ToString();
                    m_IvaIncluido = d.drint(dr["incluido"]);
                    m_UnidadeVenda = dr["unidadevenda"].ToString();
                    m_Vendedor = dr["VendedorHabitual"].ToString();
                }
                else { encontrou = false; }
            }
            finally
            {
                dr.Close();
                cmd.Dispose();
            }
            // The value is set inside the try, so it is returned only when reading and cleanup
            // finish without throwing.
            return encontrou;
        }
    }
}
