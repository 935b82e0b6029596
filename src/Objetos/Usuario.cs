/*
 * Holds a user's client code and login and keeps the password only in encrypted form. SetSenha
 * encrypts on input unless told the value is already encrypted, GetSenha decrypts on read, and
 * LimpaSenha blanks the stored value.
 */
using Print_IxvaRel.Helpers;

namespace Print_IxvaRel.Objetos
{

    public class Usuario
    {
        private CriptografiaHelper cripto = new CriptografiaHelper();

        private string senha;

        private string codigoClienteValor;

        private string loginValor;

        public string codigoCliente
        {
            get
            {
                return codigoClienteValor;
            }

            set
            {
                codigoClienteValor = value;
            }
        }

        public string login
        {
            get
            {
                return loginValor;
            }

            set
            {
                loginValor = value;
            }
        }




        internal string GetSenha()
        {
            // An empty or null stored value returns null without decrypting, so GetSenha yields
            // null after LimpaSenha.
            return string.IsNullOrEmpty(senha) ? null : this.cripto.Descriptografa(senha);
        }



        /// <summary>
        /// Pass false when pSenha is already ciphertext, such as a value from
        /// GetSenhaCriptografada, so it is not encrypted twice.
        /// </summary>
        internal void SetSenha(string pSenha, bool pCriptografa = true)
        {
            this.senha = pCriptografa ? this.cripto.Criptografa(pSenha) : pSenha;
        }

        internal void LimpaSenha()
        {
            this.senha = string.Empty;
        }

        internal string GetSenhaCriptografada()
        {
            return this.senha;
        }




    }

    public enum TipoVencimento
    {
        VencimentoAviso,
        Exclusao
    }
}
