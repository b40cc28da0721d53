using INFO;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BLL
{
    /// <summary>
    /// Classe BLLAutorizacaoUsoChave. Responsável por receber a autorização do uso da chave privada.
    /// </summary>
    public class BLLAutorizacaoUsoChave
    {

        /// <summary>
        /// Método para solicitar a Autorização de uso da chave privada. A primeira etapa para solicitar a autorização é retornar um código para identificação da solicitação e a imagem do QR Code.
        /// </summary>
        /// <param name="cpfcnpj">Número do CPF/CNPJ do certificado digital.</param>
        /// <param name="tipoAutenticacao">Tipo de vínculo entre o Alias e a Chave Privada, pode ser "Transacao" ou "Sessao".</param>
        /// <param name="certificateAlias">O valor que será atribuído à chave. Esse valor poderá ser usado nas assinaturas e requisições de criptografia, descritografia e.</param>
        /// <param name="validadeToken">Tempo de validade em minutos para duração do Token de autorização: caso seja "null" o tempo será o máximo suportado pela VIDaaS App sendo de até 15 minutos. O valor máximo para este campo é de 15.</param>
        /// <returns>Retorna um Objeto do tipo Tuple com dois campos: string e Imagem do QRCode</returns>
        public async Task<Tuple<string, byte[]>> BoSolicitarAutorizacaoUsoChavePrivada(string cpfcnpj, INFOEnum.TIPO_AUTENTICACAO tipoAutenticacao, string certificateAlias, INFOValidadeToken validadeToken)
        {
            // Returns (token Id, QR code image bytes) on success. Returns
            // ("ProxyAuthenticationRequired", empty array) when a proxy rejects authentication.
            // Returns null on any other error.
            Tuple<string, byte[]> TokenImagemQRCode = null;

            await Task.Run(() =>
            {

                // The try sits inside the Task.Run body, so no exception ever reaches the caller;
                // every error becomes one of the return values above.
                try
                {

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoSolicitarAutorizacaoUsoChavePrivada --> Preparando envio ao Endpoint.");

                    var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                    BLLProxy.SetProxyToRestClient(ref client);
                    RestRequest restRequest = new RestRequest("oauth/authorize/", Method.GET);
                    restRequest.AddHeader("content-type", "x-www-form-urlencoded");
                    restRequest.AddParameter("response_type", "code"); // Define o tipo de resposta que no caso será um code (Authorization Code).
                    restRequest.AddParameter("client_id", BLLGlobal.Instance.ClientId); // Define o ClientId da aplicação.
                    restRequest.AddParameter("redirect_uri", "http://www.empresa.example"); // redirect_uri: Uri para receber o resultado JWT
                    restRequest.AddParameter("state", ""); // Estado de transação entre as partes. 
                    // PKCE verifier: 32 random bytes, Base64url-encoded without padding, give a
                    // 43-character string. Each call overwrites the previous CodeVerifier.
                    byte[] bytCodeVerifier = new byte[32];
                    using (RandomNumberGenerator objAleatorio = RandomNumberGenerator.Create())
                        objAleatorio.GetBytes(bytCodeVerifier);
                    BLLGlobal.Instance.CodeVerifier = Base64UrlEncoder.Encode(bytCodeVerifier); // "code_verifier" novo a cada autorização, enviado na troca do código pelo token.
                    // The challenge is Base64url(SHA-256(ASCII verifier)): a 32-byte digest, also
                    // 43 characters. The server later checks it against the verifier.
                    using (SHA256 objSha256 = SHA256.Create())
                        restRequest.AddParameter("code_challenge", Base64UrlEncoder.Encode(objSha256.ComputeHash(Encoding.ASCII.GetBytes(BLLGlobal.Instance.CodeVerifier)))); // Desafio PKCE para verificação contra o parâmetro "code_verifier".
                    restRequest.AddParameter("code_challenge_method", "S256"); // O método utilizado para derivar o desafio com o "code_verifier". Nesta versão somente o método S256 é suportado.
                    restRequest.AddParameter("login_hint", cpfcnpj); // Solicita o CPF/CNPJ associado ao Certificado Digital a ser consumido.

                    // TRANSACAO always asks for single_signature. A session also falls back to
                    // single_signature when no validity is given or the validity is USO.
                    if (tipoAutenticacao == INFOEnum.TIPO_AUTENTICACAO.TRANSACAO)
                    {
                        restRequest.AddParameter("scope", "single_signature");
                    }
                    else
                    {
                        if (validadeToken == null || validadeToken.TempoValidade == (int)INFOEnum.TEMPO_VALIDADE_TOKEN.USO)
                        {
                            restRequest.AddParameter("scope", "single_signature");                            
                        }
                        else
                        {
                            // The lifetime is sent as the decimal text of TempoValidade, e.g. 15
                            // becomes "15". The value is passed through without change.
                            restRequest.AddParameter("lifetime", Convert.ToString(validadeToken.TempoValidade));
                            restRequest.AddParameter("scope", "signature_session");
                        }
                           
                    }

                    var response = client.Execute(restRequest);

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoSolicitarAutorizacaoUsoChavePrivada --> Retorno do Endpoint " + response.Content + ".");

                    if (!response.IsSuccessful)
                    {
						// On HTTP 407, the request is retried once through the system proxy with
						// the default credentials.
						if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
						{
							client.Proxy = WebRequest.GetSystemWebProxy();
							client.Proxy.Credentials = CredentialCache.DefaultCredentials;

							response = client.Execute(restRequest);

                            if (!response.IsSuccessful)
                            {
                                if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
									// This exact message is matched in the catch block to produce
									// the ProxyAuthenticationRequired tuple.
									throw new InvalidOperationException("ProxyAuthenticationRequired");
								}
                                else
                                    throw new InvalidOperationException(JsonConvert.DeserializeObject<string>(response.Content));
                            }
                            else
                            {
								// The system proxy worked, so a proxy record flagged
								// IsProxySistema is saved. Its Id is an encrypted new GUID.
								// BuscarConfiguracaoProxy below reads it back for the QR code
								// request.
								BLLProxy objBLLProxyInserir = new BLLProxy();
								INFOProxy objInfoProxy = new INFOProxy()
								{
									IdProxy = BLL.Criptografia.Criptografia.EncryptString(Guid.NewGuid().ToString(), BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV),
									IsProxySistema = true,
								};

								objBLLProxyInserir.InserirConfiguracaoProxy(objInfoProxy);
							}
						}
						else
							throw new InvalidOperationException(JsonConvert.DeserializeObject<string>(response.Content));
                    }

                    // Everything after the first '=' in the final redirect query becomes the code.
                    // For example, "?code=aaa.bbb.ccc" gives "aaa.bbb.ccc"; any later parameters
                    // would end up inside it.
                    string AuthorizationCode = response.ResponseUri.Query.Substring(response.ResponseUri.Query.IndexOf('=') + 1); // Pegando o JWT de retorno, para obter o Id do token.
                    var handlerLeitura = new JwtSecurityTokenHandler();
                    // ReadToken only parses the JWT. Its applicationName claim and its Id (the jti
                    // claim) are used below.
                    var jwtTokenLeitura = handlerLeitura.ReadToken(AuthorizationCode) as JwtSecurityToken; // Lendo o JWT

                    BLLGlobal.Instance.DescricaoAplicacao = jwtTokenLeitura.Payload["applicationName"].ToString();

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoSolicitarAutorizacaoUsoChavePrivada --> Preparando para obter o QR Code.");

                    // Obtem a Imagem do QRCOde.
                    var request = (HttpWebRequest)WebRequest.Create(BLLGlobal.Instance.UrlTrustedServices + "trusted-services/authorizations/qrcodes?token=" + AuthorizationCode);
                    request.AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate);

					// The QR code request uses HttpWebRequest rather than RestSharp, so the stored
					// proxy configuration is applied here by hand. With no stored record, the
					// request keeps its default proxy.
					BLLProxy objBLLProxy = new BLLProxy();
					INFOProxy objBLLProxyRetorno = objBLLProxy.BuscarConfiguracaoProxy();

					if (objBLLProxyRetorno != null)
					{
						if (objBLLProxyRetorno.IsProxySistema)
						{
							request.Proxy = WebRequest.GetSystemWebProxy();
							// Stored credentials are decrypted only when both user and password
							// are present. Otherwise the current Windows credentials are sent to
							// the system proxy.
							if (!string.IsNullOrEmpty(objBLLProxyRetorno.Usuario) && !string.IsNullOrEmpty(objBLLProxyRetorno.Senha))
								request.Proxy.Credentials = new NetworkCredential(BLL.Criptografia.Criptografia.DecryptString(objBLLProxyRetorno.Usuario, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV), BLL.Criptografia.Criptografia.DecryptString(objBLLProxyRetorno.Senha, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV));
							else
								request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
						}
						else if (objBLLProxyRetorno.IsProxyManual)
						{
                            // Preparando a porta correta
							int intPortManual = int.Parse(objBLLProxyRetorno.Porta);
							string strHTTPNew = objBLLProxyRetorno.HTTP.Replace("http://", "");

							WebProxy proxy = new WebProxy(strHTTPNew, intPortManual);

                            // Se usar autenticação para o proxy
							if (objBLLProxyRetorno.IsAutenticacaoProxy)
							{
								// Only Usuario is checked for emptiness. Senha is decrypted as
								// stored.
								if (!string.IsNullOrEmpty(objBLLProxyRetorno.Usuario))
								{
									proxy.Credentials = new NetworkCredential(BLL.Criptografia.Criptografia.DecryptString(objBLLProxyRetorno.Usuario, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV), BLL.Criptografia.Criptografia.DecryptString(objBLLProxyRetorno.Senha, BLL.Criptografia.Criptografia.Key, BLL.Criptografia.Criptografia.IV));
								}
							}

							// The bypass list is separated by ';', e.g. "a;b" adds two entries.
							// WebProxy treats each entry as a regular expression.
							if (objBLLProxyRetorno.NaoUtilizarProxyEnderecos != null)
							{
								string listaURIs = objBLLProxyRetorno.NaoUtilizarProxyEnderecos;
								foreach (var uri in listaURIs.Split(';'))
								{
									proxy.BypassArrayList.Add(uri);
								}
							}

							request.Proxy = proxy;
							// The 20-second timeout applies only on the manual proxy path. Other
							// paths keep the HttpWebRequest default of 100 seconds.
							request.Timeout = 20000;
						}						
					}
					
					using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // The StreamReader is used only for its BaseStream, so the
                                    // image bytes are copied raw in 512-byte chunks, with no text
                                    // decoding.
                                    byte[] buffer = new byte[512];
                                    int bytesRead = 0;
                                    while ((bytesRead = reader.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                        ms.Write(buffer, 0, bytesRead);

                                    TokenImagemQRCode = new Tuple<string, byte[]>(jwtTokenLeitura.Id, ms.ToArray());
                                }
                            }
                        }
                    }

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoSolicitarAutorizacaoUsoChavePrivada --> QR Code obtido com sucesso.");

                }
                catch (Exception ex)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Error(" Classe:  BLLAutorizacaoUsoChave --> Método: BoSolicitarAutorizacaoUsoChavePrivada --> Erro: " + ex.Message);

                    // A 407 raised by GetResponse has a message like "...(407) Proxy
                    // Authentication Required.". Lowercasing it and removing spaces turns it into
                    // "...proxyauthenticationrequired.", which contains the search text.
                    if (ex.Message == "ProxyAuthenticationRequired" ||  ex.Message.ToLower().Replace(" ", "").Contains("authenticationrequired"))
						TokenImagemQRCode = new Tuple<string, byte[]>("ProxyAuthenticationRequired", new byte[] { });
					else
						TokenImagemQRCode = null;
				}
            });

            return TokenImagemQRCode;
        }

        /// <summary>
        /// Método para verificar se o acesso já foi autorizado e obter o Código de Autorização.
        /// </summary>
        /// <param name="code">Código retornado da solicitação de autorização de uso do certificado. Este método só retornará o Código de Autorização caso o acesso já tenha sido autorização pelo proprietário do certificado.</param>
        /// <returns>Retorna uma string com o código de autorização.</returns>
        public async Task<string> BoVerificarObterCodigoAutorizacao(string code)
        {
            // Returns "" until the owner has authorized, and also on any error. Errors are only
            // logged when full logging is on.
            string codigoAutorizacao = string.Empty;

            await Task.Run(() =>
            {
                try
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoVerificarObterCodigoAutorizacao --> Preparando para verificar se o acesso já foi autorizado.");
					
                    var client = new RestClient(BLLGlobal.Instance.UrlTrustedServices);
                    BLLProxy.SetProxyToRestClient(ref client);
                    RestRequest restRequest = new RestRequest("trusted-services/authentications/", Method.GET);
                    restRequest.AddHeader("content-type", "x-www-form-urlencoded");
                    restRequest.AddParameter("code", code);
                    
                    var response = client.Execute(restRequest);

                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoVerificarObterCodigoAutorizacao --> Retorno do Endpoint " + response.StatusCode + ".");

                    // Only exactly 200 OK counts as authorized. Any other status, including other
                    // 2xx codes, yields "".
                    if (response.StatusCode != HttpStatusCode.OK)
                    {                        
                        codigoAutorizacao = "";
                    }
                    else
                    {                        
                        INFOCodigoAutorizacaoParametro objRespostaJson = JsonConvert.DeserializeObject<INFOCodigoAutorizacaoParametro>(response.Content);
                        codigoAutorizacao = objRespostaJson.CodigoAutorizacao;

                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                            BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoVerificarObterCodigoAutorizacao --> DeserializeObject<INFOCodigoAutorizacaoParametro> concluído.");
                    }
                }
                catch (Exception ex)
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y"))
                        BLLGlobal.LOG.Info(" Classe:  BLLAutorizacaoUsoChave --> Método: BoVerificarObterCodigoAutorizacao --> Erro: "+ ex.Message +".");
                }
            });
            return codigoAutorizacao;
        }
    }
}
