namespace Print_IxvaRel.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// The MIME type of a file, from the extension of its name.
        /// </summary>
        public static string GetContentType(string pArquivo)
        {
            return System.Web.MimeMapping.GetMimeMapping(pArquivo);
        }
    }
}
