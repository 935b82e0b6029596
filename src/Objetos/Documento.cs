/*
 * Holds one document to upload together with its destination and notice options, checks that the
 * required choices are present, and turns it into the list of form fields for the upload request.
 * Valida must pass before GetParametros is called, because GetParametros reads the company and
 * folder ids without checking for null. The tipoVencimento value decides which of the two
 * date-rule field groups is sent, and notice flags appear as fields only when they are set.
 */
using System;
using System.Collections.Generic;
using Print_IxvaRel.Helpers;

namespace Print_IxvaRel.Objetos
{
    public class Documento
    {        
        private Empresa _empresa;
        private Pasta _pasta;
        private SubPasta _subPasta;
        private string _titulo;
        private string _arquivo;
        private string _observacao;
        /// <summary>
        /// Holds a TipoVencimento value cast to int; values other than VencimentoAviso and Exclusao
        /// add no date fields in GetParametros.
        /// </summary>
        private int _tipoVencimento;
        private DateTime? _dataVencimento;
        /// <summary>
        /// Nullable so that an empty input can be told apart from zero; when empty its field is
        /// sent as an empty string.
        /// </summary>
        private int? _diasAntesAvisar;
        private int? _diasDepoisExcluir;
        private DateTime? _dataExclusao;
        private bool _avisarSMS;
        private bool _avisarNovoPorEmail;
        private bool _avisarNovoPorSms;

        public Empresa empresa
        {
            get { return _empresa; }
            set { _empresa = value; }
        }
        public Pasta pasta
        {
            get { return _pasta; }
            set { _pasta = value; }
        }
        public SubPasta subPasta
        {
            get { return _subPasta; }
            set { _subPasta = value; }
        }
        public string titulo
        {
            get { return _titulo; }
            set { _titulo = value; }
        }
        public string arquivo
        {
            get { return _arquivo; }
            set { _arquivo = value; }
        }
        public string observacao
        {
            get { return _observacao; }
            set { _observacao = value; }
        }
        public int tipoVencimento
        {
            get { return _tipoVencimento; }
            set { _tipoVencimento = value; }
        }
        public DateTime? dataVencimento
        {
            get { return _dataVencimento; }
            set { _dataVencimento = value; }
        }

        public int? diasAntesAvisar
        {
            get { return _diasAntesAvisar; }
            set { _diasAntesAvisar = value; }
        }
        public int? diasDepoisExcluir
        {
            get { return _diasDepoisExcluir; }
            set { _diasDepoisExcluir = value; }
        }
        public DateTime? dataExclusao
        {
            get { return _dataExclusao; }
            set { _dataExclusao = value; }
        }
        public bool avisarSMS
        {
            get { return _avisarSMS; }
            set { _avisarSMS = value; }
        }
        public bool avisarNovoPorEmail
        {
            get { return _avisarNovoPorEmail; }
            set { _avisarNovoPorEmail = value; }
        }
        public bool avisarNovoPorSms
        {
            get { return _avisarNovoPorSms; }
            set { _avisarNovoPorSms = value; }
        }

        /// <summary>
        /// Checks run in this order and only the first failure is reported; null means the document
        /// is ready, which is why callers test with IsNullOrEmpty.
        /// </summary>
        public string Valida()
        {
            if (empresa == null)
                return "Empresa não foi selecionada.";
            else if (pasta == null)
                return "Pasta não foi selecionada.";
            else if (String.IsNullOrEmpty(titulo))
                return "Título deve ser inserido.";
            else if (String.IsNullOrEmpty(arquivo))
                return "Arquivo deve ser selecionado.";
            return null;
        }

        /// <summary>
        /// Returns everything before the last backslash, for C:\Print\relatorio.pdf that is
        /// C:\Print; a path without a backslash makes LastIndexOf return -1 and Substring throw.
        /// </summary>
        public string GetPastaArquivo()
        {
            return arquivo.Substring(0, arquivo.LastIndexOf('\\'));
        }

        internal string GetDataVencimentoString()
        {
            // The slash in a custom date format is the current culture's date separator, so the
            // text follows the machine's culture; day and month are padded to two digits and the
            // year has four.
            if (dataVencimento.HasValue)
                return String.Format("{0:dd/MM/yyyy}", dataVencimento);
            return null;
        }

        internal string GetDataExclusaoString()
        {
            if (dataExclusao.HasValue)
                return String.Format("{0:dd/MM/yyyy}", dataExclusao);
            return null;
        }

        /// <summary>
        /// Fields are added in form order; subfolder and notice fields are omitted rather than sent
        /// empty when not set, and the date-rule group is chosen by tipoVencimento.
        /// </summary>
        internal List<ParametroPost> GetParametros()
        {
            List<ParametroPost> lstParametros = new List<ParametroPost>();
            lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "opt_empresa", valor = empresa.id.ToString() });
            lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "opt_pasta", valor = pasta.id.ToString() });
            if (subPasta != null)
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "opt_subpasta1", valor = subPasta.id.ToString() });
            lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_titulo", valor = titulo });
            // The only file-type field: its value is the local path, and its content type is taken
            // from that path by FileHelper.
            lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoFile, contentType = FileHelper.GetContentType(arquivo), nome = "inp_arquivo[]", valor = arquivo });
            lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_obs", valor = observacao });
            if (tipoVencimento == (int)TipoVencimento.VencimentoAviso)
            {
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "rad_opcao", valor = "opt1" });
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_dataVencimento", valor = GetDataVencimentoString() });
                // ToString on an empty nullable int gives an empty string, so a blank day count is
                // still sent as a field.
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_qtdDias", valor = diasAntesAvisar.ToString() });
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_qtdDiasExcluir", valor = diasDepoisExcluir.ToString() });
            }
            // Exclusao sends opt2 and only a deletion date; none of the notice-day counts go with
            // it.
            if (tipoVencimento == (int)TipoVencimento.Exclusao)
            {
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "rad_opcao", valor = "opt2" });
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "inp_dataExcluirEm", valor = GetDataExclusaoString() });
            }
            // Each checkbox field is added with value 1 only when its flag is true; an unset flag
            // sends nothing at all.
            if (avisarSMS)
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "chk_sms", valor = "1" });
            if (avisarNovoPorEmail)
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "chk_cadastro_email", valor = "1" });
            if (avisarNovoPorSms)
                lstParametros.Add(new Helpers.ParametroPost() { tipo = Helpers.ParametroPost.TipoAlpha, nome = "chk_cadastro_sms", valor = "1" });
            return lstParametros;
        }
    }
}
