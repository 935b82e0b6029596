/*
 * Reads and writes the user's print-folder settings, registers autostart in the current user's Run
 * registry key, and deletes or lists files in the print folder. Saving settings stores them first
 * and then adds or removes the Run entry to match. Another running instance is detected by
 * counting processes with the same name. It is signalled through a marker file in the current
 * directory, and reading the marker consumes it by deleting it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Print_IxvaRel.Objetos;

namespace Print_IxvaRel.Model
{
    internal class AplicacaoModel : Model
    {
        /// <summary>
        /// Copies only the three folder and startup settings into the returned object, leaving out
        /// the login and site values.
        /// </summary>
        internal Configuracao GetConfiguracao()
        {
            Configuracao configuracaoObj = new Configuracao();
            configuracaoObj.pastaImpressao = data.pastaImpressao;
            configuracaoObj.avisarArquivosNovosPasta = data.avisarArquivosNovosPasta;
            configuracaoObj.iniciarJuntoWindows = data.iniciarJuntoWindows;
            return configuracaoObj;
        }

        internal void SalvaConfiguracao(Configuracao pConfiguracao)
        {
            data.pastaImpressao = pConfiguracao.pastaImpressao;
            data.avisarArquivosNovosPasta = pConfiguracao.avisarArquivosNovosPasta;
            data.iniciarJuntoWindows = pConfiguracao.iniciarJuntoWindows;
            // Settings are saved before the registry is touched, so a registry failure still
            // leaves the new settings stored.
            data.Save();
            IniciaJuntoWindows(pConfiguracao.iniciarJuntoWindows);
        }

        internal const string CHAVE_INICIAR = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Registers the program, started in the tray (/m), to start with Windows for the current
        /// user, or removes that entry.
        /// </summary>
        private void IniciaJuntoWindows(bool pIniciar)
        {
            using (RegistryKey chave = Registry.CurrentUser.CreateSubKey(CHAVE_INICIAR))
            {
                if (pIniciar)
                    chave.SetValue("Print_IxvaRel", "\"" + typeof(AplicacaoModel).Assembly.Location + "\" /m");
                else
                    chave.DeleteValue("Print_IxvaRel", false);
            }
        }
                
        /// <summary>
        /// Returns the folder's file paths, or an empty array if the user agrees to create a
        /// missing folder, or null if they decline, so callers must check for null.
        /// </summary>
        internal string[] PesquisaArquivosNaPasta(string pPasta)
        {
            string[] arquivos = null;
            if (System.IO.Directory.Exists(pPasta))
            {
                arquivos = System.IO.Directory.GetFiles(pPasta);
            }
            else
            {
                if (System.Windows.MessageBox.Show("Pasta não existe: " + pPasta + ".  Deseja cria-la?", "Pasta", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(pPasta);
                    arquivos = new string[0];
                }
            }
            return arquivos;
        }

        internal void SetPasta(string pPastaImpressao)
        {
            data.pastaImpressao = pPastaImpressao;
            data.Save();
        }

        internal void ExcluiFile(string pFilePath)
        {
            try
            {
                System.IO.File.Delete(pFilePath);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Não foi possível remover o arquivo. Motivo: " + ex.Message);
            }

        }

        /// <summary>
        /// The fallback Temp folder under the current directory is created if needed but is not
        /// written back to the settings.
        /// </summary>
        internal string GetPastaImpressao()
        {
            if (!String.IsNullOrEmpty(data.pastaImpressao))
                return data.pastaImpressao;
            string pasta = Environment.CurrentDirectory + @"\Temp";
            if (!System.IO.Directory.Exists(pasta))
            {
                System.IO.Directory.CreateDirectory(pasta);
            }
            return pasta;
        }

        /// <summary>
        /// Returns true when another instance is running. Names match case-insensitively, and this
        /// process counts itself, so one other instance gives a count of 2, which is more than 1.
        /// </summary>
        internal bool VerificaInstanciaUnica()
        {
            int qtdInstancias = 0;
            Process[] processes = Process.GetProcesses();
            Process process = processes.Where(x => x.ProcessName.ToUpper() == "Print_IxvaRel".ToUpper()).FirstOrDefault();
            if (process != null)
                qtdInstancias = processes.Count(x => x.ProcessName.ToUpper() == "Print_IxvaRel".ToUpper());

            return qtdInstancias > 1;
        }

        /// <summary>
        /// The marker path is fixed when the model is built, using the current directory at that
        /// moment.
        /// </summary>
        private string FILE_PARAMETRO = Environment.CurrentDirectory + @"\1.par";
        internal void GeraAvisoSegundaInstancia()
        {
            if (!System.IO.File.Exists(FILE_PARAMETRO))
                System.IO.File.WriteAllText(FILE_PARAMETRO, "1");
        }

        /// <summary>
        /// Deleting the marker as soon as it is found means each notice is reported once, and later
        /// calls return false until it is written again.
        /// </summary>
        internal bool ExistAvisoOutraInstancia()
        {
            if (System.IO.File.Exists(FILE_PARAMETRO))
            {
                System.IO.File.Delete(FILE_PARAMETRO);
                return true;
            }
            else
                return false;
        }
    }
}
