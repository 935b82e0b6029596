/*
 * Plain settings object holding the print folder and two startup/notification flags.
 */
namespace Print_IxvaRel.Objetos
{
    public class Configuracao 
    {
        public string pastaImpressao { get; set; }

        public bool avisarArquivosNovosPasta { get; set; }

        public bool iniciarJuntoWindows { get; set; }
    }
}
