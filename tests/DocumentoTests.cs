/*
 * Checks two behaviours of Documento: Valida names the first missing required field in a fixed
 * order, and GetParametros turns a filled document into form post parameters. Preenchido builds a
 * document with every field Valida checks, and Campos reduces the parameter list to a
 * name-to-value map of text fields. The file part is checked separately, by its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Print_IxvaRel.Helpers;
using Print_IxvaRel.Objetos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Print_IxvaRel.Tests
{
    public class DocumentoTests
    {
        /// <summary>
        /// Sets empresa, pasta, titulo and arquivo, the four fields Valida checks, so each test
        /// starts from a document that passes validation.
        /// </summary>
        static Documento Preenchido()
        {
            return new Documento
            {
                empresa = new Empresa { id = 1 },
                pasta = new Pasta { id = 10 },
                titulo = "Contrato",
                arquivo = @"C:\Impressao\contrato.pdf",
                observacao = "Assinado",
            };
        }

        static Dictionary<string, string> Campos(List<ParametroPost> parametros)
        {
            // ToDictionary throws on a repeated name, so a test also fails if GetParametros emits
            // the same text field twice.
            return parametros.Where(p => p.tipo == ParametroPost.TipoAlpha).ToDictionary(p => p.nome, p => p.valor);
        }

        [Fact]
        public void ValidaDizOQueFaltaNaOrdemDoFormulario()
        {
            // Each assignment clears one complaint, so the next message shows the order in which
            // Valida checks fields. Arquivo needs only a name here, not an existing file.
            var documento = new Documento();
            Assert.Equal("Empresa não foi selecionada.", documento.Valida());
            documento.empresa = new Empresa();
            Assert.Equal("Pasta não foi selecionada.", documento.Valida());
            documento.pasta = new Pasta();
            Assert.Equal("Título deve ser inserido.", documento.Valida());
            documento.titulo = "Contrato";
            Assert.Equal("Arquivo deve ser selecionado.", documento.Valida());
            documento.arquivo = "contrato.pdf";
            Assert.Null(documento.Valida());
        }

        [Fact]
        public void ParametrosDoVencimentoComAvisoPorEmail()
        {
            var documento = Preenchido();
            documento.tipoVencimento = (int)TipoVencimento.VencimentoAviso;
            documento.dataVencimento = new DateTime(2027, 3, 5);
            documento.diasAntesAvisar = 7;
            documento.diasDepoisExcluir = 30;
            documento.avisarNovoPorEmail = true;

            var parametros = documento.GetParametros();
            var campos = Campos(parametros);

            Assert.Equal("1", campos["opt_empresa"]);
            Assert.Equal("10", campos["opt_pasta"]);
            Assert.Equal("Contrato", campos["inp_titulo"]);
            Assert.Equal("Assinado", campos["inp_obs"]);
            // VencimentoAviso is posted as "opt1"; the other test shows Exclusao posted as "opt2".
            Assert.Equal("opt1", campos["rad_opcao"]);
            // Dates go out as zero-padded day/month/year: 5 March 2027 becomes "05/03/2027".
            Assert.Equal("05/03/2027", campos["inp_dataVencimento"]);
            Assert.Equal("7", campos["inp_qtdDias"]);
            Assert.Equal("30", campos["inp_qtdDiasExcluir"]);
            Assert.Equal("1", campos["chk_cadastro_email"]);
            // Fields for unchosen options are left out rather than sent empty: no subPasta, no
            // exclusion date and false SMS flags add nothing.
            Assert.False(campos.ContainsKey("opt_subpasta1"));
            Assert.False(campos.ContainsKey("inp_dataExcluirEm"));
            Assert.False(campos.ContainsKey("chk_sms"));
            Assert.False(campos.ContainsKey("chk_cadastro_sms"));

            // Single fails unless there is exactly one file part.
            var arquivo = parametros.Single(p => p.tipo == ParametroPost.TipoFile);
            Assert.Equal("inp_arquivo[]", arquivo.nome);
            Assert.Equal(documento.arquivo, arquivo.valor);
            // The content type matches the MIME type for the .pdf extension of arquivo.
            Assert.Equal("application/pdf", arquivo.contentType);
        }

        [Fact]
        public void ParametrosDaExclusaoComSubPastaEAvisosPorSms()
        {
            var documento = Preenchido();
            documento.subPasta = new SubPasta { id = 101 };
            documento.tipoVencimento = (int)TipoVencimento.Exclusao;
            documento.dataExclusao = new DateTime(2027, 12, 31);
            documento.avisarSMS = true;
            documento.avisarNovoPorSms = true;

            var campos = Campos(documento.GetParametros());

            Assert.Equal("101", campos["opt_subpasta1"]);
            Assert.Equal("opt2", campos["rad_opcao"]);
            Assert.Equal("31/12/2027", campos["inp_dataExcluirEm"]);
            Assert.Equal("1", campos["chk_sms"]);
            Assert.Equal("1", campos["chk_cadastro_sms"]);
            // With Exclusao chosen, the expiry date field is absent, and so is the e-mail flag,
            // since avisarNovoPorEmail stays false.
            Assert.False(campos.ContainsKey("inp_dataVencimento"));
            Assert.False(campos.ContainsKey("chk_cadastro_email"));
        }
    }
}
