/*
 * Drives the main window of a document-upload client through a single mutable state object: it
 * loads the user and configuration at construction, authenticates, fills the company and folder
 * lists, and assembles a Documento that ScaneiaPasta, SelecionaArquivo and the bound fields fill
 * in before ValidaEnvio and EnviaDocumento send it. The property setters raise nothing themselves,
 * so every method that changes visible state calls PropriedadeAlterada afterwards. The expected
 * order is Login, then DadosDocumentoRefresh and SubPastasRefresh once a folder is chosen, then
 * validation, sending and NovoDocumento to start over.
 */
namespace Print_IxvaRel.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using Objetos;

    public class MainController : ControllerBase
    {
        /// <summary>
        /// Set only from the result of EnviaDocumento and cleared only by NovoDocumento, so it
        /// still reports the last send until a new document is started.
        /// </summary>
        public bool isArquivoEnviado = false;
        Model.UsuarioModel usuarioModel = new Model.UsuarioModel();
        Model.AplicacaoModel aplicacaoModel = new Model.AplicacaoModel();
        /// <summary>
        /// Remembers the last print folder for which the search returned null, so ScaneiaPasta does
        /// not search that same path again on every call; a different path is searched normally.
        /// </summary>
        private string pastaNaoEncontrada;
        private string ultimoArquivoEncontrado;
        private Usuario _usuario;
        private Configuracao _configuracao;
        private Documento _documento;
        private List<Empresa> _empresas;
        private List<Pasta> _pastas;
        private List<SubPasta> _subPastas;
        private System.Windows.Visibility _progressVisible;
        private System.Windows.Visibility _vencimentoVisibility;
        private System.Windows.Visibility _exclusaoVisibility;
        private bool _isAutenticado;
        private bool _isCancelando;

        public Usuario usuario
        {
            get { return _usuario; }
            set { _usuario = value; }
        }

        public Configuracao configuracao
        {
            get { return _configuracao; }
            set { _configuracao = value; }
        }
        public Documento documento
        {
            get { return _documento; }
            set { _documento = value; }
        }
        public List<Empresa> empresas
        {
            get { return _empresas; }
            set { _empresas = value; }
        }
        public List<Pasta> pastas
        {
            get { return _pastas; }
            set { _pastas = value; }
        }
        public List<SubPasta> subPastas
        {
            get { return _subPastas; }
            set { _subPastas = value; }
        }
        public System.Windows.Visibility progressVisible
        {
            get { return _progressVisible; }
            set { _progressVisible = value; }
        }
        public System.Windows.Visibility vencimentoVisibility
        {
            get { return _vencimentoVisibility; }
            set { _vencimentoVisibility = value; }
        }
        public System.Windows.Visibility exclusaoVisibility
        {
            get { return _exclusaoVisibility; }
            set { _exclusaoVisibility = value; }
        }
        internal bool isAutenticado
        {
            get { return _isAutenticado; }
            set { _isAutenticado = value; }
        }
        internal bool isCancelando
        {
            get { return _isCancelando; }
            set { _isCancelando = value; }
        }

        NotifyIcon notifyIcon = new NotifyIcon();

        /// <summary>
        /// Starts with the delivery-date fields shown and the deletion fields hidden, and with
        /// e-mail notice on, the same default NovoDocumento uses; keep the two in step.
        /// </summary>
        public MainController()
        {
            usuario = usuarioModel.GetUsuario();
            configuracao = aplicacaoModel.GetConfiguracao();
            documento = new Documento();
            documento.avisarNovoPorEmail = true;
            vencimentoVisibility = System.Windows.Visibility.Visible;
            exclusaoVisibility = System.Windows.Visibility.Hidden;
        }

        public bool ExistOutraInstancia()
        {
            return aplicacaoModel.VerificaInstanciaUnica();
        }

        /// <summary>
        /// The progress indicator is published before the blocking Autentica call and hidden after
        /// it whatever the result; the company and folder lists are loaded only when authentication
        /// succeeds, and isCancelando is always reset on the way out.
        /// </summary>
        public bool Login()
        {
            progressVisible = Visibility.Visible;
            PropriedadeAlterada();

            isAutenticado = usuarioModel.Autentica(usuario);
            if (isAutenticado)
            {
                this.DadosDocumentoRefresh();
            }

            progressVisible = Visibility.Hidden;
            PropriedadeAlterada();
            isCancelando = false;
            return isAutenticado;
        }

        /// <summary>
        /// Returns the inverse of isSessaoAtiva, so true means the session is no longer active.
        /// </summary>
        internal bool TestaSessao()
        {
            return !usuarioModel.isSessaoAtiva(usuario);
        }

        internal void SetPassword(string pSenha)
        {
            usuario.SetSenha(pSenha, true);
        }

        internal string GetPassword()
        {
            return usuario.GetSenha();
        }

        internal void SalvaConfiguracoes()
        {
            usuarioModel.SalvaUsuario(usuario);
            aplicacaoModel.SalvaConfiguracao(this.configuracao);
            System.Windows.MessageBox.Show("Configurações salvas com sucesso.");
        }

        /// <summary>
        /// A confirmed choice is written to the configuration and saved at once; cancelling the
        /// dialog leaves the configuration untouched.
        /// </summary>
        internal void SelecionaPasta()
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                configuracao.pastaImpressao = folderBrowserDialog.SelectedPath;
                aplicacaoModel.SalvaConfiguracao(this.configuracao);
                PropriedadeAlterada();
            }
        }

        /// <summary>
        /// Only the current document takes the chosen path; unlike SelecionaPasta nothing is
        /// persisted.
        /// </summary>
        internal void SelecionaArquivo()
        {
            var openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Multiselect = false;
            bool? result = openFileDlg.ShowDialog();
            if (result == true)
            {
                string filePath = openFileDlg.FileName;
                documento.arquivo = filePath;
                PropriedadeAlterada();
            }
        }

        internal void DadosDocumentoRefresh()
        {
            empresas = usuarioModel.GetListEmpresas(usuario);
            pastas = usuarioModel.GetListPastas(usuario);
            PropriedadeAlterada();
        }
        /// <summary>
        /// Reads documento.pasta, so the folder must be chosen first; the wait cursor covers only
        /// the list request and is cleared before the change is published.
        /// </summary>
        internal void SubPastasRefresh()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            subPastas = usuarioModel.GetListSubPastas(usuario, documento.pasta);
            System.Windows.Input.Mouse.OverrideCursor = null;
            PropriedadeAlterada();
        }

        internal bool EnviaDocumento()
        {
            // The assignment both stores and returns the send result, so a failed send also clears
            // the flag.
            return isArquivoEnviado = usuarioModel.EnviaDocumento(documento);
        }

        /// <summary>
        /// Hidden keeps the fields' layout space, unlike Collapsed, so the form does not shift when
        /// they toggle.
        /// </summary>
        internal void HideCamposVencimento(bool pHide)
        {
            if (pHide)
                vencimentoVisibility = System.Windows.Visibility.Hidden;
            else
                vencimentoVisibility = System.Windows.Visibility.Visible;
            PropriedadeAlterada();
        }

        internal void HideCamposExclusao(bool pHide)
        {
            if (pHide)
                exclusaoVisibility = System.Windows.Visibility.Hidden;
            else
                exclusaoVisibility = System.Windows.Visibility.Visible;
            PropriedadeAlterada();
        }

        internal void SetTipoVencimento(TipoVencimento pTipoVencimento)
        {
            documento.tipoVencimento = (int)pTipoVencimento;
        }

        /// <summary>
        /// Returns true only when the print folder exists and holds at least one file; the first
        /// file found fills the title and path, but only where the user has not already set them.
        /// </summary>
        internal bool ScaneiaPasta()
        {
            string pasta = aplicacaoModel.GetPastaImpressao();
            string[] arquivos = null;
            if (pasta != pastaNaoEncontrada)
                arquivos = aplicacaoModel.PesquisaArquivosNaPasta(pasta);
            // A null result marks the folder as missing; it also results when the search was
            // skipped for an already-missing folder.
            if (arquivos == null)
            {
                pastaNaoEncontrada = pasta;
                return false;
            }
            else if (arquivos.Length > 0)
            {
                string arquivo = arquivos.FirstOrDefault();
                // The title is the text between the last backslash and the last dot: for
                // C:\Print\relatorio.pdf, pIni is 8 and pFim is 18, giving Substring(9, 9), which
                // is relatorio.
                int pIni = arquivo.LastIndexOf('\\');
                int pFim = arquivo.LastIndexOf('.');
                // A dot before the last backslash, as in C:\v1.0\arquivo, would give a negative
                // length, so the title then runs to the end of the name.
                if (pFim <= pIni)
                    pFim = arquivo.Length;
                if (documento.titulo == null)
                    documento.titulo = arquivo.Substring(pIni + 1, pFim - pIni - 1);
                if (documento.arquivo == null)
                    documento.arquivo = arquivo;
                PropriedadeAlterada();
                return arquivo != null;
            }
            return false;
        }

        internal bool ValidaEnvio()
        {
            string valida = documento.Valida();
            if (!String.IsNullOrEmpty(valida))
            {
                System.Windows.MessageBox.Show(valida);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A fresh object replaces the old one so that no field from the sent document carries
        /// over.
        /// </summary>
        internal void NovoDocumento()
        {
            isArquivoEnviado = false;
            documento = new Documento() { avisarNovoPorEmail = true };
            PropriedadeAlterada();
        }

        internal void AbortaRequisicao()
        {
            usuarioModel.AbortaRequisicaoAtual();
        }

        /// <summary>
        /// The password is cleared before SalvaUsuario so the saved user holds the state after
        /// LimpaSenha.
        /// </summary>
        internal void Logout()
        {
            usuarioModel.Logout(usuario);
            usuario.LimpaSenha();
            this.isAutenticado = false;
            usuarioModel.SalvaUsuario(usuario);
            PropriedadeAlterada();
        }

        internal void AbrirPastaImpressao()
        {
            System.Diagnostics.Process.Start(aplicacaoModel.GetPastaImpressao());
        }

        internal void AvisaSegundaInstancia()
        {
            aplicacaoModel.GeraAvisoSegundaInstancia();
        }

        internal bool ExisteAvisoOutraInstancia()
        {
            return aplicacaoModel.ExistAvisoOutraInstancia();
        }
    }
}
