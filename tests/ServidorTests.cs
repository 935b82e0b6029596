/*
 * Starts a local Python test server once for the class and checks login, the client's company,
 * folder and subfolder lists, document upload and logout against it. The fixture blocks until the
 * server prints its address, and Dispose stops it and removes the uploads folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Print_IxvaRel.Helpers;
using Print_IxvaRel.Model;
using Print_IxvaRel.Objetos;
using Xunit;

namespace Print_IxvaRel.Tests
{
    /// <summary>
    /// The stand-in of stubs/ixvarel, on a free port of 127.0.0.1, with the data file beside it.
    /// </summary>
    public class Servidor : IDisposable
    {
        readonly Process processo;
        public readonly string Site;
        public readonly string Uploads = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Servidor()
        {
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder toward the root until it finds the server script.
            while (!File.Exists(Path.Combine(pasta, "stubs", "ixvarel", "servidor.py")))
                pasta = Path.GetDirectoryName(pasta.TrimEnd(Path.DirectorySeparatorChar));
            string script = Path.Combine(pasta, "stubs", "ixvarel", "servidor.py");
            processo = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" 0 \"" + Uploads + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Stderr is drained in the background so the server cannot stall on a full pipe.
            processo.BeginErrorReadLine();
            // The first stdout line is the base address, and this blocks until the server has
            // printed it.
            Site = processo.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            processo.Kill();
            Directory.Delete(Uploads, true);
        }
    }

    /// <summary>
    /// xUnit shares one Servidor across these tests but builds a new ServidorTests per test, so
    /// model and usuario start fresh.
    /// </summary>
    public class ServidorTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;
        readonly UsuarioModel model = new UsuarioModel();
        readonly Usuario usuario = new Usuario { codigoCliente = "100", login = "ana" };

        public ServidorTests(Servidor servidor)
        {
            this.servidor = servidor;
            model.data.site = servidor.Site;
        }

        /// <summary>
        /// Two logins on one model, as the program does: at the start, then with the button.
        /// </summary>
        void Entra()
        {
            // A rejected login must not keep the same model from succeeding afterwards.
            usuario.SetSenha("errada");
            Assert.False(model.Autentica(usuario));
            usuario.SetSenha("segredo");
            Assert.True(model.Autentica(usuario));
        }

        [Fact]
        public void LoginEListasDoCliente()
        {
            Entra();
            Assert.Equal(new[] { "Ana Contabilidade", "Comércio Silva" }, model.GetListEmpresas(usuario).Select(e => e.nome));
            var pastas = model.GetListPastas(usuario);
            Assert.Equal(new[] { 10, 20 }, pastas.Select(p => p.id));
            Assert.Equal(new[] { "2026", "2027" }, model.GetListSubPastas(usuario, pastas[0]).Select(s => s.nome));
            Assert.Null(model.GetListSubPastas(usuario, null));
            model.AbortaRequisicaoAtual();

            // With the site moved under /fora the calls fail: the company and folder lists come
            // back empty, while subfolders come back null.
            model.data.site = servidor.Site + "/fora";
            Assert.Empty(model.GetListEmpresas(usuario));
            Assert.Empty(model.GetListPastas(usuario));
            Assert.Null(model.GetListSubPastas(usuario, pastas[0]));
        }

        [Fact]
        public void EnvioChegaNaListaDeDocumentos()
        {
            Entra();
            string arquivo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            byte[] conteudo = { 0x25, 0x50, 0x44, 0x46, 0x00, 0x0d, 0x0a, 0xff };
            File.WriteAllBytes(arquivo, conteudo);
            var documento = new Documento
            {
                empresa = new Empresa { id = 2 },
                pasta = new Pasta { id = 10 },
                subPasta = new SubPasta { id = 102 },
                titulo = "Contrato",
                arquivo = arquivo,
                dataVencimento = new DateTime(2027, 3, 5),
            };

            // Reads the private webHelper by reflection so the upload goes out with the same
            // helper the login used.
            var webHelper = (WebHelper)typeof(UsuarioModel).GetField("webHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
            // The final response URI being the document list shows the upload was accepted and
            // redirected.
            using (var resposta = webHelper.Requisicao(servidor.Site + "/ixvarel/documento/cadastrar", documento.GetParametros()))
                Assert.Equal("/ixvarel/documento/listar-documentos", resposta.ResponseUri.AbsolutePath);
            File.Delete(arquivo);

            // The server keeps the file under a prefix, a dash and the original name, and exactly
            // one match must hold the bytes unchanged.
            string guardado = Directory.GetFiles(servidor.Uploads, "*-" + Path.GetFileName(arquivo)).Single();
            Assert.Equal(conteudo, File.ReadAllBytes(guardado));
        }

        [Fact]
        public void DepoisDoLogoutAsListasNaoVem()
        {
            Entra();
            // After logout the same model gets null for a subfolder lookup.
            Assert.True(model.Logout(usuario));
            Assert.Null(model.GetListSubPastas(usuario, new Pasta { id = 10 }));
        }
    }
}
