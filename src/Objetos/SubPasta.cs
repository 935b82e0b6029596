/*
 * Subfolder record with the same shape as Pasta: an integer id and a string nome, stored without
 * validation.
 */
namespace Print_IxvaRel.Objetos
{
    public class SubPasta
    {
        private int _id;
        private string _nome;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string nome
        {
            get { return _nome; }
            set { _nome = value; }
        }
    }
}
