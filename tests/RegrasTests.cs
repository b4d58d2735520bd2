/*
 * Pins the business rules for rounding, writing amounts in words, value conversion and list
 * parsing, each one checked against concrete inputs and outputs.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace JalroMex.Tests
{
    public class RegrasTests
    {
        public RegrasTests()
        {
            // Each test starts with a culture-neutral decimal separator, because xUnit creates a
            // new instance of the class for every test.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void EuroGestArredondaValSegueOModo()
        {
            EuroGest eg = new EuroGest();
            // The third argument picks the rounding mode. In mode 1, 12.3456 rounds half up to
            // 12.35.
            Assert.Equal(12.35, eg.ArredondaVal(12.3456, 2, 1));
            // Mode 2 truncates, so 12.3456 gives 12.34, 12.7 gives 12, and -12.3456 moves toward
            // zero to -12.34.
            Assert.Equal(12.34, eg.ArredondaVal(12.3456, 2, 2));
            // Mode 3 always rounds up, so 12.3416 gives 12.35, 12.3 gives 13, and 12.991 gives 13.
            Assert.Equal(12.35, eg.ArredondaVal(12.3416, 2, 3));
            // Mode 4 returns the value untouched.
            Assert.Equal(12.3456, eg.ArredondaVal(12.3456, 2, 4));
            Assert.Equal(2.35, eg.ArredondaVal(2.345, 2, 1));
            Assert.Equal(12.5, eg.ArredondaVal(12.5, 2, 1));
            Assert.Equal(13, eg.ArredondaVal(12.5, 0, 1));
            Assert.Equal(12, eg.ArredondaVal(12.7, 0, 2));
            Assert.Equal(13, eg.ArredondaVal(12.3, 0, 3));
            Assert.Equal(12.35, eg.ArredondaVal(12.341, 2, 3));
            Assert.Equal(13, eg.ArredondaVal(12.991, 2, 3));
            Assert.Equal(12.05, eg.ArredondaVal(12.056, 2, 2));
            Assert.Equal(-12.34, eg.ArredondaVal(-12.3456, 2, 2));
            Assert.Equal(0.03, eg.ArredondaVal(0.03495, 2, 1));
            // Under pt-PT the decimal separator is a comma, and the results must not change with
            // it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
            Assert.Equal(12.34, eg.ArredondaVal(12.3456, 2, 2));
            Assert.Equal(13, eg.ArredondaVal(12.3, 0, 3));
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ExtensoEscreveOValorPorExtenso()
        {
            // An empty currency yields an empty string.
            Assert.Equal("", Funcoes.extenso(10, "", "M"));
            string texto = Funcoes.extenso(123.45, "EUROS", "M");
            Assert.Contains("Cento e Vinte e Três Euros", texto);
            Assert.Contains("Quarenta e Cinco Cêntimos", texto);
            // "F" selects feminine number words.
            Assert.Contains("Duas", Funcoes.extenso(2, "EUROS", "F"));
            // One cent is written in the singular.
            Assert.Contains("Mil Um Euros e Um Cêntimo", Funcoes.extenso(1001001.01, "EUROS", "M"));
        }

        [Fact]
        public void CDiversosConverteValores()
        {
            cDiversos d = new cDiversos();
            // Halves round away from zero, so 2.5 gives 3 rather than the banker's 2.
            Assert.Equal(3, d.ArredondaVal(2.5, 0));
            Assert.Equal(1.24, d.ArredondaVal(1.235, 2));
            Assert.Equal("00042", d.Zerar("42", 5, "0"));
            // Zerar pads on the left to the given width and never shortens a longer value.
            Assert.Equal("123456", d.Zerar("123456", 5, "0"));
            Assert.Equal("-1234.5", d.CurrToSQL(-1234.5));
            // Surrounding spaces are ignored, and text that does not parse gives 0.
            Assert.Equal(1234.5, d.SQLToCurr(" 1234.50 "));
            Assert.Equal(0, d.SQLToCurr("abc"));
            Assert.Equal(0, d.drint(System.DBNull.Value));
        }

        [Fact]
        public void EselCarregaALista()
        {
            esel sel = new esel();
            // Entries are separated by ';' and split at ':' into key and text. An entry without
            // ':' and the empty trailing entry are skipped, which leaves two items.
            sel.Lista = "A:Armazém A;B:Armazém B;sem dois pontos;";
            Assert.Equal(2, sel.m_ctrl.Items.Count);
            // The first item is selected once the list is loaded.
            Assert.Equal("A", sel.Chave);
            sel.Chave = "B";
            Assert.Equal("Armazém B", sel.Texto);
        }
    }
}
