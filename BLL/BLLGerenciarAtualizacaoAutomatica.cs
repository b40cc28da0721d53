using DAL;
using INFO;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using log4net;
using System.Reflection;
using System.Security.Cryptography;

namespace BLL
{
    /// <summary>
    /// Classe para controle de atualização automática do software para Clientes que acessaram via WebServer
    /// </summary>
    public class BLLGerenciarAtualizacaoAutomatica : Interfaces.IBLLGerenciarAtualizacaoAutomatica
    {
        /// <summary>
        /// Método para obter a última versão do software no computador do WebService para atualização
        /// </summary>
        /// <param name="pStrVersao">Versão do cliente para comparar com a versão do WebService para execução</param>
        /// <returns>Última atualização para o software</returns>
        public INFOAtualizacao ObterUltimaVersaoServer(string pStrVersao)
        {
            INFOAtualizacao objInfoAtualizacao = null;

            try
            {
                if (!Directory.Exists(@"C:\temp\atualizacao\"))
                {
                    throw new Exception("Diretório de atualização não encontrado.");
                }

                if (pStrVersao == null) throw new Exception("Versão não pode ser nulo.");

                var directory = new DirectoryInfo(@"C:\temp\atualizacao\");
                // The newest file in the folder by LastWriteTime is taken as the package. First
                // throws when the folder is empty.
                var strZipFile = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).First().FullName;
                var zipFileName = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).First().Name;
                // The version is the text after "versao_", with ".zip" removed and '_' turned into
                // '.'. For example, "x_versao_2_1_3.zip" gives "2.1.3". A name without "versao_"
                // makes Substring(-1) throw.
                var fileVersion = zipFileName.Substring(zipFileName.IndexOf("versao_")).Replace("versao_", "").Replace(".zip", "").Replace("_", ".");

                objInfoAtualizacao = new INFOAtualizacao();
                objInfoAtualizacao.IsAtualizacaoObrigatoria = true;
                objInfoAtualizacao.Versao = zipFileName.Substring(zipFileName.IndexOf("versao_")).Replace("versao_", "").Replace(".zip", "").Replace("_", ".");
                if (!fileVersion.Equals(pStrVersao))
                {
                    objInfoAtualizacao.ArquivoAtualizacaoBase64 = Convert.ToBase64String(File.ReadAllBytes(strZipFile));
                }
                else objInfoAtualizacao.ArquivoAtualizacaoBase64 = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return objInfoAtualizacao;
        }

        /// <summary>
        /// Método para obter a última verão do software no arquivo de atualização que está na base de dados local
        /// </summary>
        /// <param name="pStrVersao">Versão do cliente para comparar com a versão do WebService para execução</param>
        /// <returns>Objeto com todos os dados da última versão</returns>
        public INFOAtualizacao ObterUltimaVersaoBaseLocalServer(string pStrVersao)
        {
            INFOAtualizacao objInfoAtualizacao = null;
            DALAtualizacaoAutomatica objAtualizacao = null;

            try
            {
                objAtualizacao = new DALAtualizacaoAutomatica();
                // FirstOrDefault returns null when no update record is stored.
                objInfoAtualizacao = objAtualizacao.ListarAtualizacao().FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return objInfoAtualizacao;
        }

        /// <summary>
        /// Método para verificar no servidor a última versão do software
        /// </summary>
        /// <param name="pStrVersao">Versão do cliente para comparar com a versão do WebService para execução</param>
        /// <returns>Objeto com informações para verificação da versão</returns>
        public INFOAtualizacao VerificarUltimaVersaoServer(string pStrVersao)
        {
            INFOAtualizacao objInfoAtualizacao = null;

            try
            {
                objInfoAtualizacao = new INFOAtualizacao();

                if (!Directory.Exists(@"C:\temp\atualizacao\"))
                {
                    throw new Exception("Diretório de atualização não encontrado.");
                }

                if (pStrVersao == null) throw new Exception("Versão não pode ser nulo.");

                var directory = new DirectoryInfo(@"C:\temp\atualizacao\");
                var strZipFile = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).First().FullName;
                var zipFileName = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).First().Name;
                var fileVersion = zipFileName.Substring(zipFileName.IndexOf("versao_")).Replace("versao_", "").Replace(".zip", "").Replace("_", ".");

                // Same name parsing as ObterUltimaVersaoServer, but the zip file itself is never
                // read here.
                objInfoAtualizacao.Versao = fileVersion;
                objInfoAtualizacao.IsAtualizacaoObrigatoria = false;
                if (fileVersion.Equals(pStrVersao))
                {
                    objInfoAtualizacao.IsUltimaVersao = true;
                }
                else objInfoAtualizacao.IsUltimaVersao = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return objInfoAtualizacao;
        }

        /// <summary>
        /// Método para verificar a última verão do software no arquivo de atualização que está na base de dados local
        /// </summary>
        /// <param name="pStrVersao">Versão do cliente para comparar com a versão do WebService para execução</param>
        /// <returns>Objeto com informações se a última versão está controlada na base de dados</returns>
        public INFOAtualizacao VerificarUltimaVersaoBaseLocalServer(string pStrVersao = "")
        {
            INFOAtualizacao objInfoAtualizacao = null;
            DALAtualizacaoAutomatica objAtualizacao = null;

            try
            {
                objAtualizacao = new DALAtualizacaoAutomatica();
                var retorno = objAtualizacao.ListarAtualizacao();

                if(retorno == null)
                {
                    throw new Exception("Não foi possível obter um registro para verificação da versão. : " );
                }

                objInfoAtualizacao = retorno.FirstOrDefault();

                if (objInfoAtualizacao != null)
                {
                    // The package content is blanked so the verification result does not carry the
                    // file. Versao must be non-null for the comparison below.
                    objInfoAtualizacao.ArquivoAtualizacaoBase64 = "";
                    if(objInfoAtualizacao.Versao.Equals(pStrVersao))
                    {
                        objInfoAtualizacao.IsUltimaVersao = true;
                    }
                    else
                    {
                        objInfoAtualizacao.IsUltimaVersao = false;
                    }
                }
                else
                {
                    throw new Exception("Não foram encontradas versões para atualização");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            } 
            return objInfoAtualizacao;
        }

        /// <summary>
        /// Método para obter a última versão do software no WebService para atualização
        /// </summary>
        /// <param name="fileName">Nome do arquivo de atualização a ser baixado</param>
        /// <param name="hash_file">Hash SHA-512 esperado do arquivo de atualização</param>
        /// <returns>Última atualização para o software</returns>
        public INFOAtualizacao ObterUltimaVersaoCliente(string fileName, string hash_file)
        {
            INFOAtualizacao objInfoAtualizacao = null;
            try
            {
                // fileName is a path relative to UrlAtualizacao.
                RestRequest request = new RestRequest(fileName, Method.GET);

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Request - https://storage.googleapis.com/BUCKET_ID/{fileName}");

                var client = new RestClient(BLLGlobal.Instance.UrlAtualizacao);
                BLLProxy.SetProxyToRestClient(ref client);

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                {
                    if (client.Proxy != null)
                    {
                        BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Proxy - {client.Proxy.ToString()}");
                    }
                    else
                    {
                        BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Sem Proxy ");
                    }
                }

                byte[] vBytFile = client.DownloadData(request);

                // An empty download is treated as a failure.
                if (vBytFile.Length == 0)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Error in Execute Request - https://storage.googleapis.com/BUCKET_ID/update_configuration.json");
                    throw new InvalidOperationException();
                }

                var mySHA512 = new SHA512Managed();
                byte[] hashvalue = mySHA512.ComputeHash(vBytFile);

                // BitConverter writes hex as "AB-0C-...", so the dashes are removed and the
                // expected hash is upper-cased before comparing. A SHA-512 value is 128 hex
                // characters.
                if (hash_file.ToUpper().CompareTo(BitConverter.ToString(hashvalue).Replace("-", "")) != 0)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Error - hash of the files are different");
                    throw new InvalidOperationException("hash of the files are different");
                }

                objInfoAtualizacao = new INFOAtualizacao
                {
                    ArquivoAtualizacaoBase64 = Convert.ToBase64String(vBytFile, 0, vBytFile.Length)
                };
            }
            catch (Exception ex)
            {
                // Every error, including a hash mismatch or a null hash_file, is always logged and
                // becomes a null return.
                BLLGlobal.LOG.Error(" Classe:  BLLGerenciarAtualizacaoAutomatica() || Método:  ObterUltimaVersaoCliente() -->  " + ex.Message);
            }

            return objInfoAtualizacao;
        }

        /// <summary>
        /// Método para verificar no WebService se existe atualização para o aplicativo
        /// </summary>
        /// <param name="fileName">Nome do arquivo (não utilizado na consulta)</param>
        /// <returns>Objeto com informações para verificação da versão</returns>
        public AtualizacaoFromBucket VerificarUltimaVersaoCliente(string fileName)
        {
            AtualizacaoFromBucket result = null;
            try
            {
                var client = new RestClient(BLLGlobal.Instance.UrlAtualizacao);
                var request = new RestRequest("update_configuration.json", Method.GET);

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Request - https://storage.googleapis.com/BUCKET_ID/update_configuration.json");

                BLLProxy.SetProxyToRestClient(ref client);

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                {
                    if (client.Proxy != null)
                    {
                        BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Proxy - {client.Proxy.ToString()}");
                    }
                    else
                    {
                        BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Sem Proxy ");
                    }
                }

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Error in Execute Request - https://storage.googleapis.com/BUCKET_ID/update_configuration.json");
                    throw new InvalidOperationException(response.Content);
                }

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Config file - {response.Content}");

                // The result is null when any step above fails.
                result = JsonConvert.DeserializeObject<AtualizacaoFromBucket>(response.Content);

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  BLLGerenciarAtualizacaoAutomatica --> Método: {MethodBase.GetCurrentMethod().DeclaringType} --> Response OK");
            }
            catch (Exception ex)
            {
                BLLGlobal.LOG.Error(" Classe:  BLLGerenciarAtualizacaoAutomatica() || Método:  VerificarUltimaVersaoCliente() -->  " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Método para gravar o arquivo de atualização em disco
        /// </summary>
        /// <param name="objInfoAtualizacao">Objeto com a versão para registrar no disco</param>
        public void GravarArquivoAtualizacaoDisco(INFOAtualizacao objInfoAtualizacao)
        {
            try
            {
                // The folder is emptied so files from an earlier package do not remain. The pauses
                // let the recursive delete settle before the folder is recreated and written to.
                if (System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "atualizacao"))
                {
                    System.IO.Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "atualizacao", true);
                    System.Threading.Thread.Sleep(100);
                    System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "atualizacao");
                }
                else
                {
                    System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "atualizacao");
                }

                System.Threading.Thread.Sleep(100);
                // ArquivoAtualizacaoBase64 must be valid Base64, or FromBase64String throws
                // FormatException.
                System.IO.File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + "atualizacao\\atualizacao.zip", Convert.FromBase64String(objInfoAtualizacao.ArquivoAtualizacaoBase64));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para gravar o arquivo de atualização na base de dados local
        /// </summary>
        /// <param name="objInfoAtualizacao">Objeto com a atualização para registrar na base de dados para instalação</param>
        /// <returns>Execução bem sucedida ou não</returns>
        public bool GravarArquivoAtualizaoBaseLocal(INFOAtualizacao objInfoAtualizacao)
        {
            bool bolExecucaoBemSucedida = false;
            DALAtualizacaoAutomatica objAtualizacao = null;

            try
            {
                if (objInfoAtualizacao == null) {
                    throw new Exception("Objeto com a atualização não pode ser nulo.");
                }
                objAtualizacao = new DALAtualizacaoAutomatica();
                // Existing records are removed before the insert, so at most one package is
                // stored. If the insert fails, the store is left empty.
                bolExecucaoBemSucedida = objAtualizacao.RemoverTodasAtualizacoes();

                if (!bolExecucaoBemSucedida)
                    throw new Exception("Não foi possível limpar o cache para atualização.");

                //Inserir
                bolExecucaoBemSucedida = objAtualizacao.InserirAtualizacao(objInfoAtualizacao);
                if (!bolExecucaoBemSucedida) 
                    throw new Exception("Não foi possível inserir o pacote para atualização.");

                bolExecucaoBemSucedida = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bolExecucaoBemSucedida;
        }

        /// <summary>
        /// Método para inicializar a atualização do software
        /// </summary>
        public void IniciarAtualizacaoLocal()
        {
            try
            {
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "atualizacao\\atualizacao.zip"))
                {
                    // ExtractToDirectory throws if an entry would overwrite an existing file. That
                    // is why GravarArquivoAtualizacaoDisco clears the folder before writing the
                    // zip.
                    ZipFile.ExtractToDirectory(AppDomain.CurrentDomain.BaseDirectory + "atualizacao\\atualizacao.zip", AppDomain.CurrentDomain.BaseDirectory + "atualizacao");
                    // The zip is deleted after extraction, so a second call finds no file and
                    // throws.
                    System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "atualizacao\\atualizacao.zip");
                }
                else
                {
                    throw new Exception("Arquivo para descompactação inexistente.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para ser chamado pelo webservice para execução do programa que fará a instalação da atualização
        /// </summary>
        public void AtualizarProgramaLocal()
        {
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = false;
                // The "runas" verb is honored only with UseShellExecute = true. If the user
                // declines the elevation prompt, Process.Start throws Win32Exception.
                startInfo.UseShellExecute = true;
                // The updater is expected inside the atualizacao folder, where
                // IniciarAtualizacaoLocal extracts the package.
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "atualizacao\\appAtualizacao.exe";
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.Verb = "runas";
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método para remover o registro da última atualização e liberar a manipulação do arquivo
        /// </summary>
        /// <returns>Execução bem sucedida ou não</returns>
        public bool RemoverArquivoAtualizaoBaseLocal()
        {
            bool bolExecucaoBemSucedida = false;
            DALAtualizacaoAutomatica objAtualizacao = null;

            try
            {
                objAtualizacao = new DALAtualizacaoAutomatica();
                bolExecucaoBemSucedida = objAtualizacao.RemoverTodasAtualizacoes();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bolExecucaoBemSucedida;
        }

        /// <summary>
        /// Método para o app de Configuração que registra as versões no servidor registrar o registro na base de dados
        /// </summary>
        /// <param name="atualizacao">Objeto com a versão para registrar na base de dados</param>
        /// <returns>Execução bem sucedida ou não</returns>
        public bool RegistrarVersao(INFOAtualizacao atualizacao)
        {
            bool retorno = false;
            try
            {
                // The current text is encoded again: its ASCII bytes are Base64-encoded, e.g.
                // "QUJD" becomes "UVVKRA==". Non-ASCII characters turn into '?'.
                atualizacao.ArquivoAtualizacaoBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(atualizacao.ArquivoAtualizacaoBase64));

                var client = new RestClient(BLLGlobal.Instance.UrlAtualizacao);
                var request = new RestRequest($@"api/Atualizacao/RegistrarVersao/", Method.POST);
                request.AddParameter("text/json", JsonConvert.SerializeObject(atualizacao), ParameterType.RequestBody);
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    retorno = false;
                    throw new Exception("Não foi possível registrar uma versão para atualização.");
                }
                retorno = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retorno;
        }

        /// <summary>
        /// Método para o app de Configuração para remover registros de atualização na base de dados
        /// </summary>
        /// <returns>Execução bem sucedida ou não</returns>
        public bool RemoverVersaoAtualizacao()
        {
            bool retorno = false;
            try
            {
                var client = new RestClient(BLLGlobal.Instance.UrlAtualizacao);
                var request = new RestRequest($@"api/Atualizacao/RemoverVersaoAtualizacao/", Method.GET);
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    retorno = false;
                    throw new InvalidOperationException(response.Content);
                }
                retorno = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retorno;
        }
    }
}
