/*
 * Holds program-wide state as static fields: the database connection settings read from config.xml
 * beside the executable, the number formats, exchange rate and user setup that formMenu fills in,
 * and which form is active. LoadConfig must run before a connection string is built, because
 * ConnStrDBSQL and ConnStrDBSQLMSDB only format whatever SQLServer, SQLDatabase, SQLLogin and
 * SQLPassword hold at call time. Until then those fields are empty strings.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace JalroMex
{
    public static class MainMod
    {
        public static void LoadConfig()
        {
            //
            // Carrega Configurações do config.xml
            //
            XmlDocument configxml = new XmlDocument();
            // With no resolver, loading the document does not fetch external resources such as
            // DTDs or entities.
            configxml.XmlResolver = null;
            // Any exception is caught and ignored: a missing file, a missing node
            // (SelectSingleNode returns null) or a failed decrypt. Fields already assigned keep
            // their new values and the rest keep their earlier ones.
            try
            {
                TripleDES des = new TripleDES(k,iv);
                configxml.Load(string.Format("{0}\\config.xml", getApplicationDir()));
                SQLServer = configxml.SelectSingleNode("config/sqlserver").InnerText;
                SQLLogin = configxml.SelectSingleNode("config/sqllogin").InnerText;
                // Only the password is stored encrypted; it is decrypted with the shared k and iv.
                SQLPassword = des.Decrypt(configxml.SelectSingleNode("config/sqlpassword").InnerText);
                // The node holds only a suffix, so a node text of "01" gives the catalog name
                // "eurogest01".
                SQLDatabase = string.Format("eurogest{0}",configxml.SelectSingleNode("config/sqldatabase").InnerText);
            }
            catch
            {
            }
        }

        internal static string getApplicationDir()
        {
            // CodeBase is a file URI; LocalPath gives its file path, GetDirectoryName the folder.
            return Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        }

        //
        // variáveis gerais do programa utilizadas pelas sub-rotinas pelo programa principal
        //
        internal static formWait fwait = new formWait();
        /// <summary>
        /// Set by each form's Activated handler, and paired with formActivada, which the Deactivate
        /// handlers clear.
        /// </summary>
        internal static System.Windows.Forms.Form formActiva;
        //
        // Variáveis Chave para Cifrar Encriptação TripleDES
        //
        internal static byte[] k = { 0x3B, 0x91, 0x5E, 0x07, 0xC4, 0x28, 0xAF, 0x63, 0x12, 0xD9, 0x7A, 0xE5, 0x40, 0x86, 0x1F, 0xB2, 0x6C, 0x35, 0xF8, 0x0D, 0x94, 0x57, 0xEA, 0x21 };
        /// <summary>
        /// k is 24 bytes long and iv is 8 bytes long; both are passed to the TripleDES constructor
        /// in LoadConfig.
        /// </summary>
        internal static byte[] iv = { 0x8E, 0x14, 0x73, 0xC9, 0x2A, 0xD6, 0x5B, 0x30 };

        internal static bool existeconfig = false;
        internal static int NumRegistoActivo = 0;
        internal static string NomeEmpresa = "";
        internal static string SQLServer = "";
        internal static string SQLLogin = "";
        internal static string SQLPassword = "";
        internal static string SQLDatabase = "";

        internal static int DecimaisGeral = 0;
        internal static int DecimaisPreco = 0;
        internal static int DecimaisQuantidade = 0;
        internal static string FormatDecimaisPreco = "";
        internal static string FormatDecimaisQuantidade = "";

        //    Variaveis utilizador
        internal static string utilizador_armazem = "";
        internal static string utilizador_codigo = "";
        internal static string utilizador_caixa = "";
        internal static string utilizador_tipomov = "";
        internal static string utilizador_venddef = "";
        internal static string utilizador_vendedorutil = "";

        //    Variaveis Cambio
        internal static string cambio = "";
        internal static double valcambio = 0;

        //   Variaveis Tipo Movimento
        internal static string Tipo_AfectaStk = "";
        internal static string Tipo_AfectaCli = "";

        //   Variaveis Configurações Utilizador
        internal static string Config_TipoPreco = "";
        internal static string Config_TipoDesconto = "";
        internal static string Config_Preco = "";
        internal static string Config_Desconto1 = "";
        internal static string Config_Desconto2 = "";
        internal static string Config_Desconto3 = "";
        internal static string Config_TabDescontosMandaDataVazia = "";

        internal static bool formActivada = false;

        /// <summary>
        /// Builds a SQL Server login connection string from the current static fields. timeout is
        /// the Connect Timeout in seconds.
        /// </summary>
        internal static string ConnStrDBSQL(int timeout)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Connect Timeout={4}",SQLServer,SQLDatabase,SQLLogin,SQLPassword, timeout);
        }

        internal static string ConnStrDBSQL()
        {
            // The parameterless overload uses a 5-second connect timeout.
            return ConnStrDBSQL(5);
        }

        /// <summary>
        /// Same server and credentials as ConnStrDBSQL, but the catalog is fixed to MSDB instead of
        /// SQLDatabase.
        /// </summary>
        public static string ConnStrDBSQLMSDB(int timeout)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};password={3};Connect Timeout={4}", SQLServer,"MSDB", SQLLogin, SQLPassword, timeout);
        }
    }
}
