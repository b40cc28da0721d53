/*
 * Applies the saved proxy settings to a RestClient before each request and passes proxy settings
 * through to the DAL for saving and reading. Each call reads the saved record again, so a changed
 * configuration takes effect on the next request. With no record the client is left untouched;
 * otherwise either the system proxy or a manually entered host and port is used, with credentials
 * decrypted from the saved record.
 */
using DAL;
using INFO;
using RestSharp;
using System;
using System.Net;

namespace BLL
{
    /// <summary>
    /// Classe BLLProxy. Responsável por guardar a configuração de proxy e aplicá-la aos clientes REST.
    /// </summary>
    public class BLLProxy
    {
        /// <summary>
        /// Aplica ao cliente o proxy gravado: do sistema, manual ou nenhum.
        /// </summary>
        /// <param name="client">Cliente REST que fará a requisição</param>
        public static void SetProxyToRestClient(ref RestClient client)
        {
            try
            {
                INFOProxy objInfoProxy = new DALProxy().BuscarConfiguracaoProxy();

                // No saved configuration means no proxy and no timeout change: the client keeps
                // its defaults.
                if (objInfoProxy == null)
                    return;

                if (objInfoProxy.IsProxySistema)
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                    // Saved credentials are used only when both user and password are present;
                    // otherwise the logged-on user's default network credentials are sent to the
                    // system proxy.
                    if (!string.IsNullOrEmpty(objInfoProxy.Usuario) && !string.IsNullOrEmpty(objInfoProxy.Senha))
                        client.Proxy.Credentials = ObterCredencial(objInfoProxy);
                    else
                        client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else if (objInfoProxy.IsProxyManual)
                {
                    WebProxy proxy = new WebProxy(objInfoProxy.HTTP.Replace("http://", ""), int.Parse(objInfoProxy.Porta));

                    if (objInfoProxy.IsAutenticacaoProxy && !string.IsNullOrEmpty(objInfoProxy.Usuario))
                        proxy.Credentials = ObterCredencial(objInfoProxy);

                    // Entries are separated by ';', so "a;b" gives two bypass entries.
                    if (!string.IsNullOrEmpty(objInfoProxy.NaoUtilizarProxyEnderecos))
                        proxy.BypassList = objInfoProxy.NaoUtilizarProxyEnderecos.Split(';');

                    client.Proxy = proxy;
                    // The 20-second timeout is set only in the manual proxy branch.
                    client.Timeout = 20000;
                }

                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                    BLLGlobal.LOG.Info(" Classe:  BLLProxy --> Método: SetProxyToRestClient --> Proxy aplicado: " + client.Proxy);
            }
            catch (Exception ex)
            {
                // Errors go back to the caller, so a broken proxy record fails the request instead
                // of letting it go out directly.
                throw ex;
            }
        }

        /// <summary>
        /// User and password are stored encrypted and are decrypted with the Key and IV that
        /// BLLGlobal.Instance loads from ChaveCriptografia and VetorCriptografia.
        /// </summary>
        private static NetworkCredential ObterCredencial(INFOProxy objInfoProxy)
        {
            return new NetworkCredential(BLL.Criptografia.Criptografia.DecryptString(objInfoProxy.Usuario, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV), BLL.Criptografia.Criptografia.DecryptString(objInfoProxy.Senha, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV));
        }

        public bool InserirConfiguracaoProxy(INFOProxy objInfoProxy)
        {
            try
            {
                return new DALProxy().InserirConfiguracaoProxy(objInfoProxy);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public INFOProxy BuscarConfiguracaoProxy()
        {
            try
            {
                return new DALProxy().BuscarConfiguracaoProxy();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
