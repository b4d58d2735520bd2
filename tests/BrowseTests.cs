/*
 * Exercises the Browse wrapper over a C1FlexGrid end to end in one test: columns are declared with
 * CriaColuna, a DataTable is loaded, and values are then read, written, summed, searched,
 * selected, checked, filtered, sorted, appended and cleared. Each step builds on the grid state
 * the previous one left behind, so the assertions depend on their order.
 */
using System.Data;
using C1.Win.C1FlexGrid;
using Xunit;

namespace JalroMex.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void BrowseCarregaLeEscreveSomaEFiltra()
        {
            C1FlexGrid grid = new C1FlexGrid();
            Browse browse = new Browse(grid);
            // The first two arguments are the caption and the field name, as the Caption check on
            // grid.Cols["codigo"] confirms.
            browse.CriaColuna("Código", "codigo", "L", 60, typeof(string), "", false, true, false, "", false);
            browse.CriaColuna("Valor", "valor", "R", 60, typeof(double), "0.00", false, true, false, "", false);
            browse.CriaColuna("", "estado", "C", 20, typeof(int), "", false, true, true, "", false);

            DataTable dados = new DataTable();
            dados.Columns.Add("codigo", typeof(string));
            dados.Columns.Add("valor", typeof(double));
            dados.Columns.Add("estado", typeof(int));
            dados.Columns.Add("extra", typeof(string));
            dados.Rows.Add("A", 1.5, 0, "x");
            dados.Rows.Add("B", 2.25, 1, "y");
            dados.Rows.Add("C", System.DBNull.Value, 0, "z");
            // Three data rows plus the grid's header row give the four rows asserted next.
            browse.Carrega(dados);

            Assert.Equal(4, grid.Rows.Count);
            Assert.Equal("Código", grid.Cols["codigo"].Caption);
            Assert.Equal("B", browse.GetValorColuna("codigo", 2));
            // 1.5 + 2.25 = 3.75, so the DBNull value in row C adds nothing to the sum.
            Assert.Equal(3.75, browse.SomaColuna("valor"));
            // Only fields declared with CriaColuna are copied into dt_interno, so "extra" is
            // dropped.
            Assert.False(browse.dt_interno.Columns.Contains("extra"));

            browse.SeleccionaItem(3);
            // Passing -1 as the row targets the row chosen by SeleccionaItem, which is row 3 here.
            browse.SetValorColuna("valor", 4.0, -1);
            Assert.Equal(4.0, browse.GetValorColuna("valor", 3));
            // 1.5 + 2.25 + 4.0 = 7.75. On the next line, a text column sums to 0.
            Assert.Equal(7.75, browse.SomaColuna("valor"));
            Assert.Equal(0, browse.SomaColuna("codigo"));
            Assert.Equal(3, browse.Procura("C", "codigo"));
            browse.SelTodosLiga();
            Assert.Equal(new object[] { "A", "B", "C" }, browse.RegistosSeleccionados("codigo").ToArray());

            browse.Filtra("codigo='B'");
            // Only the header and the B row remain visible.
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal(2.25, browse.SomaColuna("valor"));
            browse.CheckTodosInverte("estado");
            // The inversion reaches rows hidden by the filter: A 0→1, B 1→0, C 0→1, so A and C
            // come back checked.
            Assert.Equal(new object[] { "A", "C" }, browse.RegistosCheckados("estado", "codigo").ToArray());
            browse.Filtra("coluna que não existe = 1");
            // A filter that cannot be applied leaves the previous filter and row count in place.
            Assert.Equal(2, grid.Rows.Count);

            browse.Filtra("");
            browse.Ordena("codigo");
            // AdicionaLinha returns the new row's index, and its fields start as DBNull.
            Assert.Equal(System.DBNull.Value, browse.GetValorColuna("codigo", browse.AdicionaLinha()));

            browse.LimpaTudo();
            // Only the header row survives LimpaTudo.
            Assert.Equal(1, grid.Rows.Count);
        }
    }
}
