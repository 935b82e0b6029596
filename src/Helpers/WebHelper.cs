/*
 * Builds multipart/form-data POST requests by hand and sends them through HttpWebRequest. One
 * cookie container is kept across all requests of an instance, so cookies from a login response go
 * out again with later calls. Requisicao and UploadFile each create the request and store it in
 * requisicaoWeb. They then write the text parts, the file parts and a closing boundary, fetch the
 * response, and clear requisicaoWeb in a finally block. AbortaRequisicao reaches the request
 * through that property, so it acts only while a call is in progress. ParseJsonTo turns a response
 * body into typed objects, and ParametroPost describes one form field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.IO;
using System.Windows;

using System.Runtime.Serialization.Json;   

namespace Print_IxvaRel.Helpers
{
    public class WebHelper
    {   
        /// <summary>
        /// Shared by every request made through this instance; replacing it with RenovaCookies
        /// drops any cookies the server set earlier.
        /// </summary>
        CookieContainer sessaoCookie = new CookieContainer();
        internal HttpWebRequest requisicaoWeb { get; set; }
        internal WebResponse resposta { get; set; }

        /// <summary>
        /// Only drops the reference; the request is neither aborted nor closed, and later
        /// AbortaRequisicao calls find nothing to abort.
        /// </summary>
        public void FechaConexao()
        {
            requisicaoWeb = null;
        }

        public void RenovaCookies()
        {
            sessaoCookie = new CookieContainer();
        }

        public string GetUrlFormatada(string pUrl)
        {            
            string url = pUrl.LastIndexOf('/') == pUrl.Length-1 ? pUrl : pUrl + "/";
            return url.StartsWith("http://") || url.StartsWith("https://") ? url : "http://"+url;
        }

        /// <summary>
        /// Returns the open response for the caller to close, or null when writing the body or
        /// getting the response fails. The response stays usable after FechaConexao runs in
        /// finally, since only the request reference is cleared.
        /// </summary>
        public WebResponse Requisicao(string pUrlSite, List<ParametroPost> pParametros)
        {
            // The boundary ends with the current tick count in hex, so each request gets a
            // different one; every part is preceded by CRLF, two dashes and the boundary.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            requisicaoWeb = (HttpWebRequest)WebRequest.Create(pUrlSite);
            requisicaoWeb.ContentType = "multipart/form-data; boundary=" + boundary;
            requisicaoWeb.Method = "POST";
            requisicaoWeb.KeepAlive = true;
            // Assigning the shared container is what makes cookies from earlier responses go out
            // with this request.
            requisicaoWeb.CookieContainer = sessaoCookie;
            requisicaoWeb.Credentials = System.Net.CredentialCache.DefaultCredentials;
            
            try
            {
                Stream requestStream = requisicaoWeb.GetRequestStream();
                // With null parameters the body is left empty, without even a closing boundary,
                // which is how Logout posts.
                if (pParametros != null)
                {
                    const string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                    // All text fields are written before any file field, whatever their order in
                    // the list; a tipo other than TipoAlpha or TipoFile is skipped.
                    foreach (ParametroPost param in pParametros.Where(x=> x.tipo == ParametroPost.TipoAlpha))
                    {
                        requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                        string formitem = string.Format(formdataTemplate, param.nome, param.valor);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        requestStream.Write(formitembytes, 0, formitembytes.Length);
                    }
                    
                    const string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                    foreach (ParametroPost param in pParametros.Where(x => x.tipo == ParametroPost.TipoFile))
                    {
                        requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                        // valor serves both as the filename in the header and as the local path
                        // opened below, so the server receives the full path.
                        string header = string.Format(headerTemplate, param.nome, param.valor, param.contentType);
                        byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                        requestStream.Write(headerbytes, 0, headerbytes.Length);

                        using (FileStream fileStream = new FileStream(param.valor, FileMode.Open, FileAccess.Read))
                        {
                            // Copies the file in 4096-byte chunks; Read returns 0 only at end of
                            // file, which ends the loop.
                            byte[] buffer = new byte[4096];
                            int bytesRead = 0;
                            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                requestStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                    // The closing boundary goes once, after the last part.
                    byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                    requestStream.Write(trailer, 0, trailer.Length);

                }
                requestStream.Close();
            }
            catch (Exception ex)
            {
                // A failure while writing the body is shown to the user, and nothing is sent.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                FechaConexao();
                return null;
            }

            WebResponse webResponse = null;
            try
            {
                // HttpWebRequest follows redirects by default, so the returned response carries
                // the final address, which callers compare to decide success.
                webResponse = requisicaoWeb.GetResponse();
                return webResponse;
            }
            catch (Exception ex)
            {
                // An HTTP error status comes with a response of its own, closed here too.
                webResponse = (ex as WebException)?.Response;
                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
                return webResponse;             
            }
            finally
            {
                FechaConexao();
            }
        }

        /// <summary>
        /// Unlike Requisicao, errors while building the body are not caught here and reach the
        /// caller. The result is the response body or, when the response fails, the exception
        /// message, both as plain strings.
        /// </summary>
        public string UploadFile(string pUrlSite, string pCaminhoFile, string pNomeParametroFile, string pContentType, NameValueCollection pParametros)
        {
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            requisicaoWeb = (HttpWebRequest)WebRequest.Create(pUrlSite);
            requisicaoWeb.ContentType = "multipart/form-data; boundary=" + boundary;
            requisicaoWeb.Method = "POST";
            requisicaoWeb.KeepAlive = true;
            requisicaoWeb.CookieContainer = sessaoCookie;
            requisicaoWeb.Credentials = System.Net.CredentialCache.DefaultCredentials;

            Stream requestStream = requisicaoWeb.GetRequestStream();
            
            const string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

            // pParametros must not be null; each key becomes one text part, written before the
            // single file part.
            foreach (string key in pParametros.Keys)
            {                
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                string formitem = string.Format(formdataTemplate, key, pParametros[key]);
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                requestStream.Write(formitembytes, 0, formitembytes.Length);
            }

            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

            const string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            string header = string.Format(headerTemplate, pNomeParametroFile, pCaminhoFile, pContentType);
            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            requestStream.Write(headerbytes, 0, headerbytes.Length);

            FileStream fileStream = new FileStream(pCaminhoFile, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[4096];
            int bytesRead = 0;
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                requestStream.Write(buffer, 0, bytesRead);
            }
            fileStream.Close();
            byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            requestStream.Write(trailer, 0, trailer.Length);
            requestStream.Close();

            WebResponse webResponse = null;
            try
            {
                webResponse = requisicaoWeb.GetResponse();
                using (StreamReader s = new StreamReader(webResponse.GetResponseStream()))
                    return s.ReadToEnd();
            }
            catch (Exception ex)
            {
                // An HTTP error status comes with a response of its own, closed here too.
                webResponse = webResponse ?? (ex as WebException)?.Response;
                if (webResponse != null)
                {
                    webResponse.Close();
                    webResponse = null;
                }
                return ex.Message;
            }
            finally
            {
                FechaConexao();
      
            }
            
        }
              
        public T ParseJsonTo<T>(string pJson)
        {
            // The string is encoded as UTF-16 bytes for the serializer's stream; a body that does
            // not fit T's data contract makes ReadObject throw, and that exception is not caught
            // here.
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(pJson)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(ms);
            }
        }

        internal void AbortaRequisicao()
        {
            // Aborting while a response is awaited makes GetResponse throw, which the catch blocks
            // of Requisicao and UploadFile turn into null or the exception message.
            requisicaoWeb?.Abort();
        }
    }

    public class ParametroPost
    {
        /// <summary>
        /// tipo defaults to 0, which equals TipoFile, so a parameter built without setting tipo is
        /// sent as a file and its valor opened as a path.
        /// </summary>
        public static int TipoFile = 0;
        public static int TipoAlpha = 1;
        private int _tipo;
        private string _nome;
        private string _valor;
        private string _contentType;
        public int tipo
        {
            get { return _tipo; }
            set { _tipo = value; }
        }
        public string nome
        {
            get { return _nome; }
            set { _nome = value; }
        }
        public string valor 
        { 
            get{return _valor;}
            set{_valor = value;}
        }
        public string contentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }
     
    }
}
