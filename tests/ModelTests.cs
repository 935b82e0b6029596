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
            usuario.SetPasword("segredo");
            new UsuarioModel().SalvaUsuario(usuario);

            var salvo = new UsuarioModel().GetUsuario();
            Assert.Equal("100", salvo.codigoCliente);
            Assert.Equal("ana", salvo.login);
            Assert.Equal("segredo", salvo.GetSenha());
            Assert.NotEqual("segredo", new Config.Configuracoes().senha);

            salvo.LimpaSenha();
            new UsuarioModel().SalvaUsuario(salvo);
            Assert.Null(new UsuarioModel().GetUsuario().GetSenha());
        }

        [Fact]
        public void AvisoDeSegundaInstanciaValeUmaVez()
        {
            var aplicacao = new AplicacaoModel();
            aplicacao.GeraAvisoSegundaInstancia();
            Assert.True(new AplicacaoModel().ExistAvisoOutraInstancia());
            Assert.False(new AplicacaoModel().ExistAvisoOutraInstancia());
        }
    }
}
