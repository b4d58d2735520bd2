/*
 * Drives the order-picking form through one whole order on the local server: it types a quantity,
 * reviews and deletes a line, reviews again and accepts, then checks the rows written for order
 * 1002. Modal dialogs are answered through Ajuda.QuandoAbrir, registered before the key that opens
 * them, and xUnit gives each test a new class instance with its own Servidor, disposed afterwards.
 */
using System;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using Xunit;

namespace JalroMex.Tests
{
    public class AviamentoTests : IDisposable
    {
        readonly Servidor servidor = new Servidor();

        public void Dispose()
        {
            servidor.Dispose();
        }

        [Fact]
        public void AviarFinalizarReverEFecharEncomenda()
        {
            servidor.CarregaEmpresa();
            // Order 1002 (client C002, numcontrolo 500): P001 x20, P004 x6 (needs a lot), P002 x4 (3 in stock).
            formEncomendasIns form = new formEncomendasIns("1002", "C002", 2);
            Assert.True(form.ActivaLock());
            Ajuda.Chama(form, "formEncomendasIns_Load", form, EventArgs.Empty);
            C1FlexGrid grid = Ajuda.Campo<C1FlexGrid>(form, "gridLinhas");
            // Four rows: the header row plus the order's three lines.
            Assert.Equal(4, grid.Rows.Count);

            Ajuda.QuandoAbrir<formEncomendasInsQuantidade>(q => { q.evalQuantidade.Val = 15; Ajuda.Clique(q, "butSeleccionar_Click"); });
            Ajuda.Chama(form, "formEncomendasIns_KeyUp", form, new KeyEventArgs(Keys.D1));
            Assert.Equal(15.0, grid.GetData(1, "quantaviar"));

            // The review deletes the P001 line (F12): Retry brings it back to pick.
            int linhasRevistas = 0;
            Ajuda.QuandoAbrir<formVerEncomenda>(v =>
            {
                // Rows minus the header row, counted before F12 is pressed.
                linhasRevistas = Ajuda.Campo<C1FlexGrid>(v, "gridEncomenda").Rows.Count - 1;
                Ajuda.Chama(v, "formVerEncomenda_KeyUp", v, new KeyEventArgs(Keys.F12));
            });
            Ajuda.Chama(form, "formEncomendasIns_KeyUp", form, new KeyEventArgs(Keys.D2));
            Assert.Equal(2, linhasRevistas);
            // After Retry the grid holds only P001 and P004, and no stock movement for the order
            // remains.
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal("P001", grid.GetData(1, "codproduto"));
            Assert.Equal("P004", grid.GetData(2, "codproduto"));
            Assert.Equal(0, servidor.Valor("select count(*) from movproduto where numencomenda='1002'"));

            Ajuda.QuandoAbrir<formVerEncomenda>(v => Ajuda.Chama(v, "formVerEncomenda_KeyUp", v, new KeyEventArgs(Keys.Return)));
            Ajuda.Chama(form, "formEncomendasIns_KeyUp", form, new KeyEventArgs(Keys.D2));
            form.CloseLock();
            form.Dispose();

            Assert.Equal(2, servidor.Valor("select count(*) from clilinenc where numenc='1002' and tipomov='S' and estado_pda=1"));
            // The P001 movement is 20, the ordered quantity, not the 15 typed earlier.
            Assert.Equal(20.0, servidor.Valor("select quantnormal from movproduto where numencomenda='1002' and codigo='P001' and afectastk like 'S%'"));
            Assert.Equal(1, servidor.Valor("select count(*) from movproduto where numencomenda='1002'"));
            // P002 keeps its 4 as a line with a rotura, which is also copied to ReqPedidosCopia
            // for control number 500; P004 stays unpicked.
            Assert.Equal(4.0, servidor.Valor("select quantidade from clilinenc where numenc='1002' and tipomov='S' and codproduto='P002' and rotura<>''"));
            Assert.NotEqual("", servidor.Valor("select rotura from ReqPedidosCopia where numcontrolo='500' and produto='P002'"));
            Assert.Equal(0, servidor.Valor("select estado_pda from clilinenc where numenc='1002' and tipomov<>'S' and codproduto='P004'"));
            Assert.Equal("F", servidor.Valor("select situacao from climovenc where numregisto=2"));
        }
    }
}
