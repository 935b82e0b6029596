/*
 * Base for models; each instance gets its own settings object to read and save.
 */
namespace Print_IxvaRel.Model
{
    public class Model
    {
        internal Config.Configuracoes data = new Config.Configuracoes();
        public Model()
        {
        }
    }
}
