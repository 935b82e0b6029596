/*
 * Writes each unhandled exception on the UI dispatcher to aplicacao.log in the current working
 * directory, appending the date, the message and the stack trace.
 */
using System;
using System.Windows;
using System.IO;

namespace Print_IxvaRel
{
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string caminhoArquivoLog = System.Environment.CurrentDirectory + "\\aplicacao.log";
            // A missing log is first created holding INICIO, so each entry starts with a line
            // break after the text already there.
            if (!File.Exists(caminhoArquivoLog))
                File.WriteAllText(caminhoArquivoLog, "INICIO");
            File.AppendAllText(caminhoArquivoLog, "\n DATA:" + DateTime.Now.ToShortDateString() + " ERRO:" + e.Exception.Message + " STACK:" + e.Exception.StackTrace);
            return;
        }
    }
}
