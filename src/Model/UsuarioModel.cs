/*
 * Handles the user's session against the ixvarel server: storing credentials in the settings
 * object, logging in and out, fetching companies, folders and subfolders as JSON, and uploading
 * documents. All requests go through one WebHelper, so cookies set by the login response are sent
 * again with later calls of the same instance. Success of login and upload is judged by the path
 * of the server's final response, not by the body. Failures reach the user as message boxes or
 * come back as false, empty lists or null.
 */
using System;
using System.Collections.Generic;
using Print_IxvaRel.Objetos;
using Print_IxvaRel.Helpers;
using System.Net;
using System.IO;
using System.Windows;

namespace Print_IxvaRel.Model
{
    public class UsuarioModel : Model
    {
        // The server's address is the user setting "site" (Print_IxvaRel.exe.config).
        private string SITE { get { return data.site; } }
        /// <summary>
        /// Each path begins with a slash, so SITE should not end with one; URL_JSON ends with a
        /// slash so action names such as get-empresa can be appended.
        /// </summary>
        private string URL_LOGIN { get { return SITE + "/ixvarel/home/logar"; } }
        private string URL_LOGOUT { get { return SITE + "/ixvarel/home/logout"; } }
        private string URL_UPLOAD { get { return SITE + "/ixvarel/documento/cadastrar"; } }
        private string URL_JSON { get { return SITE + "/ixvarel/print_ixvarel/json/"; } }
        #region atributos

        /// <summary>
        /// One helper per model keeps its cookie container, and with it the session, for the life
        /// of this instance.
        /// </summary>
        private WebHelper webHelper = new WebHelper();

        #endregion

        #region metodos

        internal Usuario GetUsuario()
        {
            Usuario u = new Usuario() { codigoCliente = data.codigoCliente, login = data.login };
            // Reads back the same stored value that SalvaUsuario writes from
            // GetSenhaCriptografada.
            u.SetSenha(data.senha, false);
            return u;
        }

        internal void SalvaUsuario(Usuario pUsuario)
        {
            data.codigoCliente = pUsuario.codigoCliente;
            data.login = pUsuario.login;
            data.senha = pUsuario.GetSenhaCriptografada();
            data.Save();
        }

        internal bool Autentica(Usuario pUsuario)
        {
            // Credentials are saved before the request, so they are stored even when the login
            // fails.
            SalvaUsuario(pUsuario);
            List<ParametroPost> lst_pam = new List<ParametroPost>{
             new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_login",valor = pUsuario.login}
             ,new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_senha",valor = pUsuario.GetSenha()}
             ,new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_codigo",valor = pUsuario.codigoCliente }};
            WebResponse resp = webHelper.Requisicao(URL_LOGIN, lst_pam);
            if (resp == null) return false;
            // The response is disposed on return; a login counts as accepted only when the final
            // path is /ixvarel/home/principal, and any other landing page gives false.
            using (resp)
                return (resp.ResponseUri.AbsolutePath == "/ixvarel/home/principal");
        }

        internal bool isSessaoAtiva(Usuario pUsuario)
        {
            string resposta = "NAO";
            return (resposta == "SIM");
        }

        internal List<Empresa> GetListEmpresas(Usuario pUsuario)
        {
            List<ParametroPost> lst_pam = new List<ParametroPost>{					
				 new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_codigo",valor = pUsuario.codigoCliente.ToString() }};

            WebResponse resp = webHelper.Requisicao(URL_JSON + "get-empresa", lst_pam);
            // Requisicao returns null when the request fails, and then the list is empty.
            if (resp == null) return new List<Empresa>();
            // The whole body is read before parsing; a body that is not a JSON array of Empresa
            // makes ParseJsonTo throw out of this method.
            StreamReader s = new StreamReader(resp.GetResponseStream());
            List<Empresa> lst_retorno = webHelper.ParseJsonTo<List<Empresa>>(s.ReadToEnd());
            resp.Close();
            return lst_retorno;
        }

        internal List<Pasta> GetListPastas(Usuario pUsuario)
        {
            List<ParametroPost> lst_pam = new List<ParametroPost>{
				 new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_codigo",valor = pUsuario.codigoCliente.ToString() }};
            WebResponse resp = webHelper.Requisicao(URL_JSON + "get-pastas", lst_pam);
            if (resp == null) return new List<Pasta>();
            StreamReader s = new StreamReader(resp.GetResponseStream());
            List<Pasta> lst_retorno = webHelper.ParseJsonTo<List<Pasta>>(s.ReadToEnd());
            resp.Close();
            return lst_retorno;
        }

        internal List<SubPasta> GetListSubPastas(Usuario pUsuario, Pasta pPasta)
        {
            // A null folder or a failed request yields null rather than an empty list, so callers
            // must check for null.
            if (pPasta != null)
            {
                List<ParametroPost> lst_pam = new List<ParametroPost>{
                    new ParametroPost {tipo = ParametroPost.TipoAlpha,nome="inp_codigo",valor = pUsuario.codigoCliente.ToString()}
                    ,new ParametroPost{tipo = ParametroPost.TipoAlpha,nome="inp_pasta_id",valor=pPasta.id.ToString()}
                };
                WebResponse resp = webHelper.Requisicao(URL_JSON + "get-subpastas", lst_pam);
                if (resp == null) return null;
                StreamReader s = new StreamReader(resp.GetResponseStream());
                string json = s.ReadToEnd();
                resp.Close();
                // The connection is closed before parsing, and a body the serializer rejects also
                // gives null instead of an exception.
                try
                {
                    List<SubPasta> lst_retorno = webHelper.ParseJsonTo<List<SubPasta>>(json);
                    return lst_retorno;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            else return null;
        }

        internal bool EnviaDocumento(Documento pDocumento)
        {
            string msgErro;
            // Valida returns null when the document is acceptable; any other text is shown as the
            // reason for refusing it.
            msgErro = pDocumento.Valida();
            if (msgErro != null)
            {
                MessageBox.Show(msgErro);
                return false;
            }
            if (!File.Exists(pDocumento.arquivo))
            {
                MessageBox.Show("Não foi possível buscar o arquivo.");
                return false;
            }

            try
            {
                List<ParametroPost> lst_pam = pDocumento.GetParametros();
                webHelper.resposta = webHelper.Requisicao(URL_UPLOAD, lst_pam);

                if (webHelper.resposta == null)
                    return false;

                var r_string = webHelper.resposta.ResponseUri.AbsolutePath;
                // The upload counts as accepted only when the final response path is the document
                // listing page.
                bool b_response = (r_string == "/ixvarel/documento/listar-documentos");

                StreamReader s = new StreamReader(webHelper.resposta.GetResponseStream());
                string msgRetorno = s.ReadToEnd();
                webHelper.resposta.Close();
                try
                {
                    // The local file is deleted only once the upload was accepted, and only when
                    // it sits directly in the application's print folder.
                    string pastaAplicacao = new AplicacaoModel().GetPastaImpressao();
                    string pastaArquivo = pDocumento.GetPastaArquivo();
                    if (b_response && pastaAplicacao == pastaArquivo)
                        File.Delete(pDocumento.arquivo);
                }
                catch (Exception ex_delete)
                {
                    MessageBox.Show("Não foi possível remover o arquivo. Motivo: " + ex_delete.Message);
                }
                // A failed deletion is only reported; the result still reflects the upload.
                return b_response;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        internal bool Logout(Usuario pUsuario)
        {
            try
            {
                // Null parameters make Requisicao post an empty body; since it catches its own
                // failures, this returns true even when no response came back.
                WebResponse resp = webHelper.Requisicao(URL_LOGOUT, null);
                if (resp != null) resp.Close();
                webHelper.FechaConexao();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        internal void AbortaRequisicaoAtual()
        {
            // Does nothing while no request of this instance is in flight.
            webHelper.AbortaRequisicao();
        }


        #endregion
    }
}
