/*
 * Checks that formConfigura writes the connection settings to config.xml when Enter is pressed and
 * that MainMod.LoadConfig reads them back. The password must not appear as plain text in the file,
 * and the database name is derived from the company code. A second form then shows that Escape
 * discards edits.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace JalroMex.Tests
{
    public class ConfiguraTests
    {
        [Fact]
        public void ConfiguracaoGravadaEReLida()
        {
            // The form and LoadConfig share this file in the application directory, so the finally
            // block removes it and later runs do not pick it up.
            string ficheiro = Path.Combine(MainMod.getApplicationDir(), "config.xml");
            Assert.True(Directory.Exists(MainMod.getApplicationDir()));
            try
            {
                formConfigura form = new formConfigura();
                Ajuda.Campo<TextBox>(form, "textServidor").Text = "127.0.0.1,14330";
                Ajuda.Campo<TextBox>(form, "textLogin").Text = "pda";
                Ajuda.Campo<TextBox>(form, "textPassword").Text = "segredo2026";
                Ajuda.Campo<TextBox>(form, "textEmpresa").Text = "01";
                // The key handler is private, so Ajuda.Chama invokes it by name, as pressing Enter
                // would.
                Ajuda.Chama(form, "formConfigura_KeyUp", form, new KeyEventArgs(Keys.Enter));

                Assert.DoesNotContain("segredo2026", File.ReadAllText(ficheiro));
                // The globals are blanked so the assertions below can only pass if LoadConfig
                // fills them from the file.
                MainMod.SQLServer = MainMod.SQLLogin = MainMod.SQLPassword = MainMod.SQLDatabase = "";
                MainMod.LoadConfig();
                Assert.Equal("127.0.0.1,14330", MainMod.SQLServer);
                Assert.Equal("pda", MainMod.SQLLogin);
                Assert.Equal("segredo2026", MainMod.SQLPassword);
                // Company "01" becomes database "eurogest01".
                Assert.Equal("eurogest01", MainMod.SQLDatabase);

                formConfigura outra = new formConfigura();
                // A new form is prefilled from the saved file.
                Assert.Equal("01", Ajuda.Campo<TextBox>(outra, "textEmpresa").Text);
                Ajuda.Campo<TextBox>(outra, "textLogin").Text = "outro";
                Ajuda.Chama(outra, "formConfigura_KeyUp", outra, new KeyEventArgs(Keys.Escape));
                MainMod.LoadConfig();
                // After Escape the file still holds the first login.
                Assert.Equal("pda", MainMod.SQLLogin);
            }
            finally
            {
                File.Delete(ficheiro);
            }
        }
    }
}
