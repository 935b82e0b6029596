/*
 * Round-trips the user, the application settings and the second-instance notice through the model
 * classes, always reading back through a fresh model so only persisted data passes.
 */
using System.IO;
using Microsoft.Win32;
using Print_IxvaRel.Model;
using Print_IxvaRel.Objetos;
using Xunit;

namespace Print_IxvaRel.Tests
{
    public class ModelTests
    {
        [Fact]
        public void UsuarioSalvoVoltaComASenhaCifrada()
        {
            var usuario = new Usuario { codigoCliente = "100", login = "ana" };
            usuario.SetSenha("segredo");
            new UsuarioModel().SalvaUsuario(usuario);

            var salvo = new UsuarioModel().GetUsuario();
            Assert.Equal("100", salvo.codigoCliente);
            Assert.Equal("ana", salvo.login);
            Assert.Equal("segredo", salvo.GetSenha());
            // The raw stored value differs from the plain text, so the password is not kept as
            // typed.
            Assert.NotEqual("segredo", new Config.Configuracoes().senha);

            // Clearing, saving and reloading must give a null password rather than the old one.
            salvo.LimpaSenha();
            new UsuarioModel().SalvaUsuario(salvo);
            Assert.Null(new UsuarioModel().GetUsuario().GetSenha());
        }

        [Fact]
        public void ConfiguracaoSalvaVoltaEIniciaJuntoComOWindows()
        {
            string pasta = Path.GetTempPath();
            new AplicacaoModel().SalvaConfiguracao(new Configuracao { pastaImpressao = pasta, avisarArquivosNovosPasta = false, iniciarJuntoWindows = true });

            var aplicacao = new AplicacaoModel();
            var salva = aplicacao.GetConfiguracao();
            Assert.Equal(pasta, salva.pastaImpressao);
            Assert.False(salva.avisarArquivosNovosPasta);
            Assert.True(salva.iniciarJuntoWindows);
            Assert.Equal(pasta, aplicacao.GetPastaImpressao());
            // Turning the option on writes a value named Print_IxvaRel under the current user's
            // CHAVE_INICIAR key: the quoted assembly path followed by /m.
            using (var chave = Registry.CurrentUser.OpenSubKey(AplicacaoModel.CHAVE_INICIAR))
                Assert.Equal("\"" + typeof(AplicacaoModel).Assembly.Location + "\" /m", chave.GetValue("Print_IxvaRel"));

            // Turning it off must remove that value, not just flip the saved flag.
            salva.iniciarJuntoWindows = false;
            aplicacao.SalvaConfiguracao(salva);
            Assert.False(new AplicacaoModel().GetConfiguracao().iniciarJuntoWindows);
            using (var chave = Registry.CurrentUser.OpenSubKey(AplicacaoModel.CHAVE_INICIAR))
                Assert.Null(chave.GetValue("Print_IxvaRel"));
        }

        [Fact]
        public void AvisoDeSegundaInstanciaValeUmaVez()
        {
            var aplicacao = new AplicacaoModel();
            aplicacao.GeraAvisoSegundaInstancia();
            // The first check consumes the notice, so a second check from another model sees
            // nothing.
            Assert.True(new AplicacaoModel().ExistAvisoOutraInstancia());
            Assert.False(new AplicacaoModel().ExistAvisoOutraInstancia());
        }
    }
}
