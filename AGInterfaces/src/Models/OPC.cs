using System;
using System.Collections.Generic;
using System.IO;
using Teltano.Utils;

namespace AGInterfaces.Models
{
    internal class OPC
    {
        /// <summary>
        /// Caminho do arquivo que vai conter os arquivos que importamos
        /// </summary>
        internal static string controlFile = Path.Combine(Utils._DataFolder, "OPC.txt");

        /// <summary>
        /// Método que pega os arquivos de reportagem do OPC que já foram importados
        /// </summary>
        /// <returns>lista de caminhos de arquivos previamente importados pelo OPC no AgroCAD</returns>
        internal static List<string> GetImportedSHPs()
        {
            List<string> shps = new List<string>();
            if (File.Exists(controlFile))
            {
                foreach (var item in File.ReadAllLines(controlFile))
                {
                    shps.Add(Path.Combine(Utils._DataFolder, item));
                }
            }
            return shps;
        }

        /// <summary>
        /// Método que executa a aplicação do OPC compatível com a versão da licença
        /// </summary>
        /// <param name="TIPO">tipo de operação que você quer que o OPC faça:
        /// r = ler
        /// w = escrever
        /// </param>
        /// <param name="_defaultGS3Folder">caminho do defaultGS3 na máquina do cliente</param>
        /// <returns></returns>
        internal static int OpenEXE(string TIPO, string _defaultGS3Folder = null)
        {
            string args = null;
            if (TIPO.Equals("r", StringComparison.OrdinalIgnoreCase))
            {
                // Clearing the control file before a read means only files imported by this run
                // get listed. File.Delete does nothing if the file is missing.
                File.Delete(controlFile);
                args = "/r " + AGK_Translation_Loader.I18n.language;
            }
            else if (TIPO.Equals("w", StringComparison.OrdinalIgnoreCase))
            {
                // The folder path is wrapped in quotes, so a path containing spaces reaches
                // the helper as a single argument.
                args = "/w " + AGK_Translation_Loader.I18n.language + " /a \"" + _defaultGS3Folder + "\"";
            }
            else { return -1; }

            return TeltanoIO.OpenEXE(@"C:\Teltano\AgroCAD\ADAPT\OpsCenter.exe", args, true);
        }
    }
}
