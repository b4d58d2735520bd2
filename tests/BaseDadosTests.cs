/*
 * Checks the program's data code and forms against the local server: settings loaded into MainMod,
 * the menu's response to a bad password or missing warehouse, the open-order list, order locks,
 * undoing a deleted line, and EuroGest's prices, discounts, bonuses, stock balances, movements,
 * lot prices, log and rounding. Each test arranges rows through servidor.Valor, calls a form
 * handler or an EuroGest method, then asserts on the result or reads rows back. xUnit gives each
 * test its own Servidor, and MainMod statics persist from one test to the next.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using Xunit;

namespace JalroMex.Tests
{
    public class BaseDadosTests : IDisposable
    {
        readonly Servidor servidor = new Servidor();

        public void Dispose()
        {
            servidor.Dispose();
        }

        [Fact]
        public void MenuCarregaEmpresaEUtilizador()
        {
            servidor.CarregaEmpresa();
            // Each value comes from the server's rows through CarregaEmpresa; with 2 quantity
            // decimals the format ends in .00.
            Assert.Equal("01", MainMod.utilizador_codigo);
            Assert.Equal("01", MainMod.utilizador_armazem);
            Assert.Equal("FAC", MainMod.utilizador_tipomov);
            Assert.Equal("P", MainMod.Config_TipoPreco);
            Assert.Equal("1", MainMod.Config_Preco);
            Assert.Equal("S", MainMod.Tipo_AfectaStk);
            Assert.Equal(2, MainMod.DecimaisQuantidade);
            Assert.Equal("#,###,###,##0.00", MainMod.FormatDecimaisQuantidade);
        }

        [Fact]
        public void PasswordErradaBloqueiaEncomendas()
        {
            // MainMod.SQLPassword is static, so it is set back to pda2026 before the rest of this
            // and later tests connect.
            MainMod.SQLPassword = "errada";
            using (formMenu menu = new formMenu())
            {
                Ajuda.Chama(menu, "formMenu_Load", menu, EventArgs.Empty);
                // With the wrong password the orders button is expected red after Load.
                Assert.Equal(Color.Red, Ajuda.Campo<Button>(menu, "butEncomendas").ForeColor);
            }
            MainMod.SQLPassword = "pda2026";

            // An empty warehouse must also leave the button red once the configuration form is
            // left with Escape.
            servidor.Valor("update utilconfgeral set armazem=''");
            using (formMenu menu = new formMenu())
            {
                // Registered before the click, since formConfigura opens modally inside it.
                Ajuda.QuandoAbrir<formConfigura>(f => Ajuda.Chama(f, "formConfigura_KeyUp", f, new KeyEventArgs(Keys.Escape)));
                Ajuda.Clique(menu, "butConfiguracoes_Click");
                Assert.Equal(Color.Red, Ajuda.Campo<Button>(menu, "butEncomendas").ForeColor);
            }

            servidor.Valor("update utilconfgeral set armazem='01'");
            servidor.CarregaEmpresa();
            // With the warehouse restored and reloaded, removing every utilconfgeral row must
            // still leave the button red.
            servidor.Valor("delete from utilconfgeral");
            using (formMenu menu = new formMenu())
            {
                Ajuda.QuandoAbrir<formConfigura>(f => Ajuda.Chama(f, "formConfigura_KeyUp", f, new KeyEventArgs(Keys.Escape)));
                Ajuda.Clique(menu, "butConfiguracoes_Click");
                Assert.Equal(Color.Red, Ajuda.Campo<Button>(menu, "butEncomendas").ForeColor);
            }
        }

        [Fact]
        public void ListaSoEncomendasAbertasConsideraWTPorCliente()
        {
            using (formEncomendas form = new formEncomendas())
            {
                Ajuda.Chama(form, "formEncomendas_Load", form, EventArgs.Empty);
                // The form's check timer is switched off so it cannot tick during the test; a
                // later assert expects the select handler to switch it back on.
                Timer timer = Ajuda.Campo<Timer>(form, "timerVerifica");
                timer.Enabled = false;
                C1FlexGrid grid = Ajuda.Campo<C1FlexGrid>(form, "gridEncomendas");
                // Header plus three open orders, with order 1001 listed third.
                Assert.Equal(4, grid.Rows.Count);
                Assert.Equal("Adega Rocha", grid.GetData(1, "cliented"));
                Assert.Equal("Cafe Central", grid.GetData(2, "cliented"));
                Assert.Equal("1001", grid.GetData(3, "numenc"));
                // The order form is cancelled as soon as it opens; the wait form must be hidden
                // again afterwards.
                Ajuda.QuandoAbrir<formEncomendasIns>(f => f.DialogResult = DialogResult.Cancel);
                Ajuda.Clique(form, "butSeleccionar_Click");
                Assert.False(MainMod.fwait.Visible);

                // True for open order 1002, false for an unknown number, then false once 1002 is
                // closed with situacao F.
                Assert.True((bool)Ajuda.Chama(form, "CheckEncomenda", "1002"));
                Assert.False((bool)Ajuda.Chama(form, "CheckEncomenda", "1004x"));
                servidor.Valor("update climovenc set situacao='F' where numenc='1002'");
                Assert.False((bool)Ajuda.Chama(form, "CheckEncomenda", "1002"));

                // With every order closed, a refresh and then a select re-enable the timer, which
                // is switched off again before the form is disposed.
                servidor.Valor("update climovenc set situacao='F'");
                Ajuda.Clique(form, "butRefresh_Click");
                Ajuda.Clique(form, "butSeleccionar_Click");
                Assert.True(timer.Enabled);
                timer.Enabled = false;
            }
        }

        [Fact]
        public void LockRecusadoAteCloseLock()
        {
            formEncomendasIns primeiro = new formEncomendasIns("1001", "C001", 1);
            formEncomendasIns segundo = new formEncomendasIns("1001", "C001", 1);
            Assert.True(primeiro.ActivaLock());
            Assert.False(segundo.ActivaLock());
            primeiro.CloseLock();
            // The server drops the lock once it sees the first session end, which can lag the close.
            bool livre = false;
            // Up to 50 tries 100 ms apart, about 5 s; the first success holds the lock that the
            // CloseLock below releases.
            for (int i = 0; i < 50 && !(livre = segundo.ActivaLock()); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(livre);
            segundo.CloseLock();
        }

        [Fact]
        public void EliminarLinhaDesfazTudoNumaTransaccao()
        {
            // Links order 0999's lines to control number 77 and adds a ReqPedidosCopia row with
            // rotura ROTURA, so its clearing can be seen.
            servidor.Valor("update clilinenc set numcontrolo='77' where numenc='0999'");
            servidor.Valor("insert into ReqPedidosCopia (numcontrolo,cliente,produto,rotura) values ('77','C001','P001','ROTURA')");
            // numordem of the picked S line, used below to check that no line with that numordem
            // keeps a nonzero estado_pda.
            object numordem = servidor.Valor("select numordem from clilinenc where numenc='0999' and tipomov='S'");
            using (formVerEncomenda form = new formVerEncomenda("0999", 5, "77", "C001"))
            {
                Ajuda.Chama(form, "formVerEncomenda_Load", form, EventArgs.Empty);
                // Header plus the one line.
                Assert.Equal(2, Ajuda.Campo<C1FlexGrid>(form, "gridEncomenda").Rows.Count);
                Ajuda.Chama(form, "formVerEncomenda_KeyUp", form, new KeyEventArgs(Keys.F12));
                // F12 deletes the line and sets Retry.
                Assert.Equal(DialogResult.Retry, form.DialogResult);
            }
            // All undone: the movement, the S line, the estado_pda mark and the rotura copy.
            Assert.Equal(0, servidor.Valor("select count(*) from movproduto where numencomenda='0999'"));
            Assert.Equal(0, servidor.Valor("select count(*) from clilinenc where numenc='0999' and tipomov='S'"));
            Assert.Equal(0, servidor.Valor("select count(*) from clilinenc where numenc='0999' and numordem=@n and estado_pda<>0", "@n", numordem));
            Assert.Equal("", servidor.Valor("select rotura from ReqPedidosCopia where numcontrolo='77'"));

            // For order 1001 with no control number, F12 changes nothing and DialogResult stays
            // None.
            using (formVerEncomenda vazia = new formVerEncomenda("1001", 1, "", "C001"))
            {
                Ajuda.Chama(vazia, "formVerEncomenda_Load", vazia, EventArgs.Empty);
                Ajuda.Chama(vazia, "formVerEncomenda_KeyUp", vazia, new KeyEventArgs(Keys.F12));
                Assert.Equal(DialogResult.None, vazia.DialogResult);
            }
        }

        [Fact]
        public void VerTabDescontosEscolhePromocaoETipo()
        {
            EuroGest eg = new EuroGest();
            // Runs VerTabDescontos for 2026-12-13 in warehouse 01 with fixed settings and returns
            // found (1 or 0), the price and the three discounts.
            Func<string, string, double[]> ver = delegate (string cliente, string produto)
            {
                string encontrou = "", precovalor = "", precario = "", datapromo = "";
                double preco = 0, d1 = 0, d2 = 0, d3 = 0;
                using (SqlConnection conn = servidor.Abre())
                    eg.VerTabDescontos(conn, "P", "C", "1", "1", "2", "3", "0", cliente, produto, "01", "2026-12-13",
                        ref encontrou, ref preco, ref d1, ref d2, ref d3, ref precovalor, ref precario, ref datapromo);
                return new double[] { encontrou == "S" ? 1 : 0, preco, d1, d2, d3 };
            };
            // C002 finds nothing for P002 and gets 6.5; C001's P001 is found with 1.10 and
            // discount 5.
            Assert.Equal(new double[] { 0, 6.5, 0, 0, 0 }, ver("C002", "P002"));
            Assert.Equal(new double[] { 1, 1.10, 5, 0, 0 }, ver("C001", "P001"));

            string insere = "insert into tabdescontos (cliente,produto,armazem,DataInicial,DataFinal,PrecoDesc,PrecoDigit,PrecoPro,Desc1Digit,Desc2Digit,Desc3Digit,DescCli,DescPro) values ('C001','P001','01',@ini,@fim,@tipo,@preco,@pro,@d1,0,0,'','')";
            servidor.Valor(insere, "@ini", "2026-12-01", "@fim", "2026-12-31", "@tipo", "P", "@preco", 0, "@pro", "2", "@d1", 0);
            // A P row covering all of December with PrecoPro 2 moves the price to 1.15.
            Assert.Equal(new double[] { 1, 1.15, 5, 0, 0 }, ver("C001", "P001"));
            servidor.Valor(insere, "@ini", "2026-12-10", "@fim", "2026-12-20", "@tipo", "D", "@preco", 0, "@pro", "", "@d1", 12);
            // A narrower D row from the 10th to the 20th gives 1.20 and discount 12.
            Assert.Equal(new double[] { 1, 1.20, 12, 0, 0 }, ver("C001", "P001"));
            servidor.Valor(insere, "@ini", "2027-01-01", "@fim", "2027-01-02", "@tipo", "T", "@preco", 0.5, "@pro", "", "@d1", 3);
            // A T row in 2027 does not cover the date, so nothing changes.
            Assert.Equal(new double[] { 1, 1.20, 12, 0, 0 }, ver("C001", "P001"));
            servidor.Valor("update tabdescontos set DescPro='S' where PrecoDesc='D'");
            servidor.Valor("update produtos set descontovenda1=7 where codigo='P001'");
            // With DescPro S on the D row, the discount becomes the product's descontovenda1 of 7.
            Assert.Equal(new double[] { 1, 1.20, 7, 0, 0 }, ver("C001", "P001"));
            servidor.Valor(insere, "@ini", "", "@fim", "2026-12-31", "@tipo", "P", "@preco", 9, "@pro", "", "@d1", 0);
            // A row with an empty start date changes nothing.
            Assert.Equal(new double[] { 1, 1.20, 7, 0, 0 }, ver("C001", "P001"));
            servidor.Valor(insere, "@ini", "2026-12-12", "@fim", "2026-12-14", "@tipo", "P", "@preco", 0.45, "@pro", "", "@d1", 0);
            // A P row from the 12th to the 14th with price 0.45 gives 0.45 and brings the discount
            // back to 5.
            Assert.Equal(new double[] { 1, 0.45, 5, 0, 0 }, ver("C001", "P001"));
        }

        [Fact]
        public void GetBonusPorPatamarEAcumulativo()
        {
            EuroGest eg = new EuroGest();
            string codigo = "";
            using (SqlConnection conn = servidor.Abre())
            {
                // For C003 and P005, quantity 3 earns no bonus, 9 earns 1 with bonus code B001 and
                // 10 earns 3; client C001 earns none.
                Assert.Equal(0, eg.GetBonus(conn, "C003", "P005", "01", "2026-12-13", 3, ref codigo));
                Assert.Equal(1, eg.GetBonus(conn, "C003", "P005", "01", "2026-12-13", 9, ref codigo));
                Assert.Equal("B001", codigo);
                Assert.Equal(3, eg.GetBonus(conn, "C003", "P005", "01", "2026-12-13", 10, ref codigo));
                Assert.Equal(0, eg.GetBonus(conn, "C001", "P005", "01", "2026-12-13", 10, ref codigo));
                servidor.Valor("update Bonus set FormulaAcumulativa='S', FormulaPatamar='N'");
                servidor.Valor("delete from BonusPatamares where LimiteMinimo=10");
                // Made cumulative and without the LimiteMinimo 10 tier, 25 earns 2.
                Assert.Equal(2, eg.GetBonus(conn, "C003", "P005", "01", "2026-12-13", 25, ref codigo));
            }
        }

        [Fact]
        public void SaldoProdutoPelosFiltros()
        {
            EuroGest eg = new EuroGest();
            using (SqlConnection conn = servidor.Abre())
            {
                // An empty filter counts every value: P002 has 3 in warehouse 01 and 23 overall,
                // lot L2026A of P004 holds 30 either way, and an unknown product gives 0.
                Assert.Equal(3, eg.SaldoProduto(conn, "P002", "01", "", "", "", "", "", "", "", "", "", "", "", ""));
                Assert.Equal(23, eg.SaldoProduto(conn, "P002", "", "", "", "", "", "", "", "", "", "", "", "", ""));
                Assert.Equal(30, eg.SaldoProduto(conn, "P004", "01", "0", "L2026A", "", "", "", "", "", "", "", "", "", ""));
                Assert.Equal(30, eg.SaldoProduto(conn, "P004", "", "", "L2026A", "", "", "", "", "", "", "", "", "", ""));
                Assert.Equal(0, eg.SaldoProduto(conn, "NAOEXISTE", "01", "", "", "", "", "", "", "", "", "", "", "", ""));
            }
        }

        [Fact]
        public void LancaMovProCliLinEncEscreveOuRecusa()
        {
            servidor.CarregaEmpresa();
            EuroGest eg = new EuroGest();
            using (SqlConnection conn = servidor.Abre())
            {
                Produto arroz = new Produto(), azeite = new Produto(), vinho = new Produto();
                Assert.True(arroz.CarregaProduto(conn, "P001"));
                Assert.Equal("Arroz Agulha 1kg", arroz.Descricao);
                Assert.True(azeite.CarregaProduto(conn, "P002"));
                Assert.True(vinho.CarregaProduto(conn, "P004"));
                Assert.False(new Produto().CarregaProduto(conn, "NAOEXISTE"));

                // All four calls share one transaction, which is committed before the rows are
                // read back.
                SqlTransaction tr = conn.BeginTransaction();
                Assert.Equal(0, eg.LancaMovPro_CliLinEnc(tr, arroz, "2026", "2026-12-13", 1.2, 10, 5, 0, 0, "C001", "1001", "", "", "", "", "", "", "", "1", 0, 0));
                // P004 given no lot is refused with -1.
                Assert.Equal(-1, eg.LancaMovPro_CliLinEnc(tr, vinho, "2026", "2026-12-13", 4.9, 1, 0, 0, 0, "C001", "1001", "", "", "", "", "", "", "", "4", 0, 0));
                // Five of P002, which has 3 in warehouse 01 as SaldoProduto shows, are refused
                // with -2.
                Assert.Equal(-2, eg.LancaMovPro_CliLinEnc(tr, azeite, "2026", "2026-12-13", 6.5, 5, 0, 0, 0, "C001", "1001", "", "", "", "", "", "", "", "2", 0, 0));
                // The same line with rotura RT is accepted: it is written with its rotura but, as
                // checked below, gets no stock movement.
                Assert.Equal(0, eg.LancaMovPro_CliLinEnc(tr, azeite, "2026", "2026-12-13", 6.5, 5, 0, 0, 0, "C001", "1001", "", "", "", "", "", "", "RT", "2", 1, 5));
                tr.Commit();
            }
            // Two S lines for 1001 (P001 and P002) and one movement of 10 for P001.
            Assert.Equal(2, servidor.Valor("select count(*) from clilinenc where numenc='1001' and tipomov='S' and estado_pda=1"));
            Assert.Equal(10.0, servidor.Valor("select quantnormal from movproduto where numencomenda='1001' and codigo='P001' and afectastk like 'S%'"));
            Assert.Equal("RT", servidor.Valor("select rotura from clilinenc where numenc='1001' and tipomov='S' and codproduto='P002'"));
            Assert.Equal(0, servidor.Valor("select count(*) from movproduto where numencomenda='1001' and codigo='P002'"));
        }

        [Fact]
        public void PrecoLoteLogEArredondamento()
        {
            servidor.CarregaEmpresa();
            EuroGest eg = new EuroGest();
            using (SqlConnection conn = servidor.Abre())
            {
                // Lot L2026A has its own price of 4.5, while L2026B returns the 4.9 passed in.
                Assert.Equal(4.5, eg.Preco_Lote(conn, "P004", "L2026A", 4.9));
                Assert.Equal(4.9, eg.Preco_Lote(conn, "P004", "L2026B", 4.9));
                eg.LancaLogGeral(conn, "EN", "A", "FAC", "1001", "2026", "P001", "C001", "obs", "Aviamento", 12.5, "");
                // 12.3456 rounded for client C001 with Valor_Iliquido gives 12.35.
                Assert.Equal(12.35, eg.Arredonda_Valores(conn, "C", "C001", 12.3456, TipoArredondamento.Valor_Iliquido));
            }
            // The log row carries user 01, the utilizador_codigo that CarregaEmpresa loaded.
            Assert.Equal("01", servidor.Valor("select Utilizador from LogGeral where Numero='1001' and Valor=12.5"));
        }
    }
}
