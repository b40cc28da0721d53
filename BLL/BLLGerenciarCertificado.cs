/*
 * Keeps digital certificates in the current user's personal Windows store in step with the
 * certificate records held by DALCertificado. Certificates arrive as text and are parsed into
 * X509Certificate2 objects. They are added to the store and then bound, through
 * CertSetCertificateContextProperty, to a CRYPT_KEY_PROV_INFO that names a cryptographic provider
 * and uses the thumbprint as the key container name. The listing methods walk the store and filter
 * entries either by subject and issuer markers or by the provider name read back with
 * CertGetCertificateContextProperty. They then merge the result with the database list and
 * reinstall any database certificate the store lacks. Other helpers pull the CPF/CNPJ from the
 * subject or the subject alternative name and validate or format it, and a last group stores token
 * validity per certificate fingerprint.
 */
using INFO;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using static BLL.Wrapper.Wrapper;
using DAL;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace BLL
{
    /// <summary>
    /// Keeps two fields between calls: a lazily created DALCertificado and the thumbprint list from
    /// the last bulk install. What getCertificadosInstaladosThumbprint returns therefore depends on
    /// which methods ran earlier on the same instance.
    /// </summary>
    public class BLLGerenciarCertificado
    {
        /// <summary>
        /// Created on first use by the methods that reach the database and reused afterwards. The
        /// token validity methods at the end build their own local DALCertificado instead and never
        /// set this field.
        /// </summary>
        private DALCertificado objDalCertificado = null;
        /// <summary>
        /// Stays null until IsCertificadoGravadoSucesso runs. Each run of that method replaces it
        /// with a new list.
        /// </summary>
        private List<string> certificadosInstaladosThumbprint = null;
        /// <summary>
        /// Calls the certificate discovery path under BLLGlobal.Instance.UrlVidas, authenticated by
        /// the bearer token, and deserializes the JSON body into INFOCertificadoStatus. Any
        /// unsuccessful response yields null rather than an exception.
        /// </summary>
        public async Task<INFOCertificadoStatus> BoObterCertificadoDigital(string token)
        {
            INFOCertificadoStatus objCertificadoStatus = null;
            // RestSharp's synchronous Execute runs inside Task.Run so the awaiting caller is not
            // blocked. The result leaves the lambda only through the captured local
            // objCertificadoStatus.
            await Task.Run(() =>
            {
                #region REQUISITANDO O CERTIFICADO DA API SERPRO API VIDAS
                var client = new RestClient(BLLGlobal.Instance.UrlVidas);
                // Applies the application's proxy settings before the request is made. Because the
                // client is passed by ref, the helper is free to assign a different client
                // instance.
                BLLProxy.SetProxyToRestClient(ref client);
                var request = new RestRequest("oauth/certificate-discovery-authorization/");
                // Set as a default header, so it goes out on every request made through this
                // client; here that is the single request below.
                client.AddDefaultHeader("Authorization", string.Format("Bearer {0}", token));
                var response = client.Execute(request);
                // IsSuccessful is false both for transport failures and for non-2xx status codes.
                // Both cases collapse into the same null result, so a caller cannot tell them
                // apart.
                if (!response.IsSuccessful)
                {
                    objCertificadoStatus = null;
                }
                else
                {
                    // Parse responses
                    objCertificadoStatus = JsonConvert.DeserializeObject<INFOCertificadoStatus>(response.Content);
                }
                #endregion
            });
            // Null means the call did not succeed, so callers must check for it before use.
            return objCertificadoStatus;
        }
        /// <summary>
        /// Retorna true caso true e salva os dados no banco de dados
        /// </summary>
        /// <param name="lstCertificado"></param>
        /// <returns></returns>
        public bool IsCertificadoGravadoSucesso(List<INFOCertificado> lstCertificado)
        {
            // From the list, picks the certificate with the latest NotBefore. Only that
            // certificate is installed in the store and bound to the CSP, and its alias and text
            // are then written to the database. The method returns true or throws; it never
            // returns false.
            try
            {
                // Rebuilt on every call, so it reflects only the latest list. If parsing fails
                // partway through, it holds only the thumbprints read before the failure.
                certificadosInstaladosThumbprint = new List<string>();

                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();

                // Serves as the floor for the maximum search; a certificate is chosen only if its
                // NotBefore is later than this value. If the list is empty, or no NotBefore beats
                // the floor, objCertificadoComDataMaisRecente stays null. Reading its Certificado
                // inside the store block then throws, and that exception is rethrown to the
                // caller.
                DateTime newerDate = Convert.ToDateTime("06/07/1983");
                INFOCertificado objCertificadoComDataMaisRecente = null;

                /// Lógica para fazer o download do certificado A1 de maior vigência
                foreach (var item in lstCertificado)
                {
                    // Cria o Objeto que a loja que guarda os certificados
                    var certificadoItem = new X509Certificate2(System.Text.Encoding.UTF8.GetBytes(item.Certificado));
                    // Every parsed certificate's thumbprint is recorded here, not only the one
                    // that ends up installed.
                    certificadosInstaladosThumbprint.Add(certificadoItem.Thumbprint);
                    // The comparison is strictly greater-than, so among equal NotBefore values the
                    // first in list order wins. For items [T1, T3a, T3b] with T1 < T3a = T3b, T3a
                    // is kept because T3b is not later.
                    if (certificadoItem.NotBefore > newerDate)
                    {
                        newerDate = certificadoItem.NotBefore;
                        objCertificadoComDataMaisRecente = item;
                    }
                }

                // Opens the current user's personal store. The using block releases it even when
                // the provider binding below throws.
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    // Cria o Objeto que a loja que guarda os certificados
                    var certificadoComDataMaisRecente = new X509Certificate2(System.Text.Encoding.UTF8.GetBytes(objCertificadoComDataMaisRecente.Certificado));
                    // ReadWrite is required because the certificate is added and the store entry's
                    // properties are then changed.
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificadoComDataMaisRecente);

                    // The property must be set on the context enumerated from the store rather
                    // than on the local object, so that it lands on the stored entry. If no entry
                    // matches, this stays IntPtr.Zero.
                    IntPtr ptrCertificateHandle = IntPtr.Zero;
                    // Obtém o handle para o certificado recém-criado
                    foreach (X509Certificate2 certCert in store.Certificates)
                    {
                        // Matching is by thumbprint string. There is no break, so if several
                        // entries matched, the last one's handle would be used.
                        if (certificadoComDataMaisRecente.Thumbprint.Equals(certCert.Thumbprint))
                        {
                            ptrCertificateHandle = certCert.Handle;
                        }
                    }

                    IntPtr privateKeyProvInfoPtr = IntPtr.Zero;
                    // The key container is named after the thumbprint, so the provider is pointed
                    // at a container whose name equals this certificate's thumbprint.
                    string nomeChave = certificadoComDataMaisRecente.Thumbprint;
                    // Estrutura com as informações de provedor criptográfico
                    CRYPT_KEY_PROV_INFO objKeyProviderInfo = new CRYPT_KEY_PROV_INFO
                    {
                        ProvName = "Valid Cryptographic Provider",
                        ContainerName = nomeChave,
                        ProvType = 1,
                        Flags = 0,
                        ProvParam = 0,
                        rgProvParam = IntPtr.Zero,
                        KeySpec = 2
                    };
                    // Aloca memória para a estrutura de informações de provedor
                    privateKeyProvInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CRYPT_KEY_PROV_INFO)));
                    // fDeleteOld is false because the block was just allocated and holds no
                    // earlier structure to release.
                    Marshal.StructureToPtr(objKeyProviderInfo, privateKeyProvInfoPtr, false);
                    // Define a propriedade de contexto do certificado com as informações do provedor
                    if (CertSetCertificateContextProperty(ptrCertificateHandle, CERT_KEY_PROV_INFO_PROP_ID, 0, privateKeyProvInfoPtr))
                    {
                        // The new record copies only Alias and Certificado from the chosen item;
                        // the other items in the list are not stored.
                        INFOCertificado objItemNovo = new INFOCertificado()
                        {
                            Alias = objCertificadoComDataMaisRecente.Alias,
                            Certificado = objCertificadoComDataMaisRecente.Certificado
                        };
                        // Libera a memória alocada
                        if (privateKeyProvInfoPtr != IntPtr.Zero)
                        {
                            // The unmanaged block is released before the database insert, so an
                            // exception from the insert does not prevent the release.
                            Marshal.FreeHGlobal(privateKeyProvInfoPtr);
                        }

                        // Runs once per call, for the single chosen certificate.
                        objDalCertificado.InserirCertificado(objItemNovo);
                    }
                    else
                    {
                        // Released here too because the throw below leaves the method without
                        // reaching the success branch.
                        Marshal.FreeHGlobal(privateKeyProvInfoPtr);
                        throw new Exception("Não foi possível inserir o certificado.");
                    }
                }

                // Reached only when every step succeeded; each failure leaves through an exception
                // instead.
                return true;
            }
            catch (Exception error)
            {
                // Rethrows to the caller, so this method never reports failure through its bool.
                throw error;
            }
        }
        /// <summary>
        /// Retorna a lista dos Certificado instalados no windows com o certificado A1
        /// </summary>
        /// <returns></returns>
        public List<string> getCertificadosInstaladosThumbprint()
        {
            // Returns the list filled by the last IsCertificadoGravadoSucesso call on this
            // instance, or null if that method has not run yet.
            return this.certificadosInstaladosThumbprint;
        }
        /// <summary>
        /// Retorna True caso grave com sucesso o certificado
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public bool IsCertificadoGravadoWindowsSucesso(X509Certificate2 certificado, INFOEnum.TIPO_SERVICE_PROVIDER provider = INFOEnum.TIPO_SERVICE_PROVIDER.CSP)
        {
            // Installs the given certificate and binds its key either to the CSP name (with
            // ProvType 1) or to the key storage provider name (with ProvType 0), as chosen by
            // provider. ListarCertificadosInstalados, ObterInfoCspCng and IsProviderNameChanged
            // call it to reinstall or rebind certificates. It returns true or throws.
            bool isSucesso = false;

            try
            {
                // The using block closes the store even when the binding throws.
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificado);

                    // Taken from the store's own entry so the provider property is written to the
                    // persisted certificate. It stays IntPtr.Zero when nothing matches.
                    IntPtr ptrCertificateHandle = IntPtr.Zero;
                    // Procurar o certificado novo que foi inserido na store e obter o seu handle
                    foreach (X509Certificate2 cert in store.Certificates)
                    {
                        if (certificado.Thumbprint.Equals(cert.Thumbprint))
                        {
                            ptrCertificateHandle = cert.Handle;
                        }
                    }

                    IntPtr privateKeyProvInfoPtr = IntPtr.Zero;
                    // Both provider kinds use the thumbprint as the container name; only the
                    // provider name and type change between CSP and CNG.
                    string nomeChave = certificado.Thumbprint;

                    // Estrutura com as informações de provedor criptográfico
                    CRYPT_KEY_PROV_INFO objKeyProviderInfo = new CRYPT_KEY_PROV_INFO
                    {
                        ProvName = provider == INFOEnum.TIPO_SERVICE_PROVIDER.CSP ? "Valid Cryptographic Provider" : "VALID Key Storage Provider",
                        ContainerName = nomeChave,
                        ProvType = provider == INFOEnum.TIPO_SERVICE_PROVIDER.CSP ? 1u : 0u, // Diferença para provider CSP e CNG
                        Flags = 0,
                        ProvParam = 0, 
                        rgProvParam = IntPtr.Zero,
                        KeySpec = 2 // Private Key AT_SIGNATURE
                    };
                    // Aloca memória para a estrutura de informações de provedor
                    privateKeyProvInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CRYPT_KEY_PROV_INFO)));
                    // Copies the structure into unmanaged memory in the layout
                    // CertSetCertificateContextProperty expects. fDeleteOld is false because the
                    // block is new.
                    Marshal.StructureToPtr(objKeyProviderInfo, privateKeyProvInfoPtr, false);
                    // Define a propriedade de contexto do certificado com as informações do provedor
                    BLLGlobal.LOG.Info($" Classe:  {nameof(BLLGerenciarCertificado)} --> Método: {MethodBase.GetCurrentMethod().Name} --> " +
                        $"Certificate: Thumbprint - {certificado.Thumbprint} : {certificado.SubjectName}");

                    // With flags 0, the call writes CERT_KEY_PROV_INFO_PROP_ID on the store
                    // context, so later reads through CertGetCertificateContextProperty return
                    // this provider.
                    if (CertSetCertificateContextProperty(ptrCertificateHandle, CERT_KEY_PROV_INFO_PROP_ID, 0, privateKeyProvInfoPtr))
                    {
                        // The block is released on both branches before leaving the using scope.
                        Marshal.FreeHGlobal(privateKeyProvInfoPtr);
                        isSucesso = true;
                    }
                    else
                    {
                        Marshal.FreeHGlobal(privateKeyProvInfoPtr);
                        throw new Exception("Não foi possível inserir o certificado.");
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            // Only true can reach this return, because the failure branch throws.
            return isSucesso;
        }
        /// <summary>
        /// Lista os certificados instalados no Windows
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, X509Certificate2>> ListarCertificadosInstaladosWindows()
        {
            // Returns (thumbprint, certificate) pairs for store entries that have a CN part
            // containing ':', have a private key, and whose key provider name equals the CSP name.
            // Entries bound to the key storage provider name are not listed.
            List<Tuple<string, X509Certificate2>> lstCertificados = new List<Tuple<string, X509Certificate2>>();
            X509Store objUserCaStore = null;
            try
            {
                objUserCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly without ReadWrite opens the store read-only and fails instead
                // of creating it when it does not exist.
                objUserCaStore.Open(OpenFlags.OpenExistingOnly);

                // Each entry is checked inside its own try, and the nested empty catches swallow
                // its errors. An unreadable entry is simply left out while enumeration continues.
                foreach (X509Certificate2 item in objUserCaStore.Certificates)
                {
                    try
                    {
                        // Round-trips the certificate through Base64 text and
                        // ObterCPFCNPJDoCertificado. A non-empty result only means a CN part
                        // contains a colon; the number itself is not validated here.
                        if (!ObterCPFCNPJDoCertificado(Convert.ToBase64String(item.RawData)).Equals(String.Empty)
                            && item.HasPrivateKey)
                        {
                            // Starts at zero so the first property call, made without a buffer,
                            // reports the size that is needed.
                            uint tamanhoBuffer = 0;
                            try
                            {
                                var handle = item.Handle;
                                // Calcular o tamanho do buffer
                                if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref tamanhoBuffer))
                                {
                                    IntPtr buffer = IntPtr.Zero;
                                    try
                                    {
                                        // Allocated with exactly the size reported by the
                                        // measuring call.
                                        buffer = Marshal.AllocHGlobal((int)tamanhoBuffer);
                                        // Obter o provedor de criptografia do certificado
                                        if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, buffer, ref tamanhoBuffer))
                                        {                                            
                                            // Converter a propriedade em uma estrutura CRYPT_KEY_PROV_INFO
                                            var cryptKeyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(buffer, typeof(CRYPT_KEY_PROV_INFO));
                                            // Guards against a provider info that carries no
                                            // provider name.
                                            if (cryptKeyProvInfo.ProvName != null)
                                            {
                                                // Caso seja o Certificado desejado Criar tupla
                                                if (cryptKeyProvInfo.ProvName.Trim().Equals("Valid Cryptographic Provider"))
                                                {
                                                    Tuple<string, X509Certificate2> tupleItem = new Tuple<string, X509Certificate2>(item.Thumbprint, item);
                                                    lstCertificados.Add(tupleItem);
                                                }
                                            }
                                            Marshal.FreeHGlobal(buffer);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                            catch (Exception) { }
                        }

                    }
                    catch (Exception) { }
                }

                objUserCaStore.Close();
                objUserCaStore.Dispose();
            }
            catch (Exception error)
            {
                throw error;
            }

            // Empty when no store entry meets all three conditions.
            return lstCertificados;
        }
        /// <summary>
        /// Lista os Certificdados instalados no Windows E no nosso Banco de dados
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, X509Certificate2>> ListarCertificadosInstalados()
        {
            // Merges the store and the database in three passes. The first pass builds
            // lstCertificadosWindows from the store. The second takes each database certificate:
            // if it matches a store entry, the store copy is added; if not, it is reinstalled
            // under the CSP and the database copy is added. The third pass appends store
            // certificates that satisfy isA1 or isA3 and are not already in the result. Example:
            // database {X, Y} and store list {X, Z} with Z matching isA1 give [store X,
            // reinstalled Y, Z].
            List<Tuple<string, X509Certificate2>> lstCertificados = new List<Tuple<string, X509Certificate2>>();
            X509Store objUserCaStore = null;            
            try
            {
                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();

                List<Tuple<string, X509Certificate2>> lstCertificadosWindows = new List<Tuple<string, X509Certificate2>>();
                // Each pair's Item1 is the value that ObterCertificateFingerprintDoAlias compares
                // against an alias.
                List<Tuple<string, X509Certificate2>> lstCertificadosBanco = objDalCertificado.ListarCertificadosInstalados();

                // Listing can have side effects: database certificates missing from the store are
                // added back to it in the loop further down.
                objUserCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);                
                objUserCaStore.Open(OpenFlags.OpenExistingOnly);

                foreach (X509Certificate2 item in objUserCaStore.Certificates)
                {                    
                    try
                    {
                        // Certificates matching the marker checks are taken directly, without the
                        // private key, CN or provider checks applied in the else branch.
                        if (isA1(item) || isA3(item))
                        {
                            Tuple<string, X509Certificate2> tupleItem = new Tuple<string, X509Certificate2>(item.Thumbprint, item);
                            lstCertificadosWindows.Add(tupleItem);
                        }
                        else if (!ObterCPFCNPJDoCertificado(Convert.ToBase64String(item.RawData)).Equals(String.Empty) 
                            && item.HasPrivateKey)
                        {
                            uint tamanhoBuffer = 0;
                            try
                            {
                                var handle = item.Handle;
                                // Calcular o tamanho do buffer
                                if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref tamanhoBuffer))
                                {
                                    IntPtr buffer = IntPtr.Zero;
                                    try
                                    {
                                        buffer = Marshal.AllocHGlobal((int)tamanhoBuffer);
                                        if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, buffer, ref tamanhoBuffer))
                                        {
                                            var cryptKeyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(buffer, typeof(CRYPT_KEY_PROV_INFO));
                                            if (cryptKeyProvInfo.ProvName != null)
                                            {
                                                // Caso seja o Certificado desejado Criar tupla
                                                if (cryptKeyProvInfo.ProvName.Trim().Equals("Valid Cryptographic Provider"))
                                                {
                                                    Tuple<string, X509Certificate2> tupleItem = new Tuple<string, X509Certificate2>(item.Thumbprint, item);
                                                    lstCertificadosWindows.Add(tupleItem);
                                                }
                                            }
                                            Marshal.FreeHGlobal(buffer);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                            catch (Exception) { }
                        }                        
                    }
                    catch (Exception) { }
                }

                // Closed once the store enumeration is done; the merge below works only on the
                // collected lists.
                objUserCaStore.Close();
                objUserCaStore.Dispose();

                // Database entries are handled first, which puts them ahead of store-only
                // certificates in the result.
                foreach (var itemCertificadoBanco in lstCertificadosBanco)
                {
                    bool isCertificadoEncontrado = false;
                    foreach (var itemCertificadoWindows in lstCertificadosWindows)
                    {
                        // Thumbprint strings are compared with ordinal Equals. Every tuple added
                        // on a match is the store's object, not the database one.
                        if (itemCertificadoBanco.Item2.Thumbprint.Equals(itemCertificadoWindows.Item2.Thumbprint))
                        {
                            isCertificadoEncontrado = true;
                            lstCertificados.Add(itemCertificadoWindows);
                        }
                    }

                    if (!isCertificadoEncontrado)
                    {
                        // Writes the missing certificate back to the store bound to the CSP. An
                        // exception here propagates and aborts the whole listing.
                        var gravadoSucesso = IsCertificadoGravadoWindowsSucesso(itemCertificadoBanco.Item2, INFOEnum.TIPO_SERVICE_PROVIDER.CSP);
                        if (gravadoSucesso)
                            lstCertificados.Add(itemCertificadoBanco);
                    }
                }

                // This pass picks up certificates that exist only in the store.
                foreach (var item in lstCertificadosWindows)
                {
                    // Rechecks the markers because lstCertificadosWindows also holds certificates
                    // admitted by the provider check. Those are returned only when the database
                    // also has them.
                    if (isA1(item.Item2) || isA3(item.Item2))
                    {
                        bool isCertificadoNovo = true;
                        foreach (var itemCertificado in lstCertificados)
                        {
                            if (item.Item2.Thumbprint.Equals(itemCertificado.Item2.Thumbprint))
                            {
                                isCertificadoNovo = false;
                                // One match is enough to show the certificate is already in the
                                // result.
                                break;
                            }
                        }
                        if (isCertificadoNovo)
                            lstCertificados.Add(item);
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            return lstCertificados;
        }
        /// <summary>
        /// Plain case-sensitive substring tests on the Subject and Issuer strings. Any subject
        /// containing "A1" anywhere, together with an issuer containing the uppercase marker,
        /// matches.
        /// </summary>
        public static bool isA1(X509Certificate2 cert)
        {
            return (cert.Subject.Contains("A1") && cert.Issuer.Contains("VALID"));
        }
        /// <summary>
        /// Same test with "A3". A certificate whose subject contains both strings satisfies isA1
        /// and isA3 alike.
        /// </summary>
        public static bool isA3(X509Certificate2 cert)
        {
            return (cert.Subject.Contains("A3") && cert.Issuer.Contains("VALID"));
        }
        /// <summary>
        /// Returns "CSP" or "CNG" according to the provider name bound to a store certificate that
        /// the database also lists, and an empty string when no such pair is found. When several
        /// database certificates match, the value written last wins. Database certificates absent
        /// from the filtered store list are logged and reinstalled under the CSP.
        /// </summary>
        public string ObterInfoCspCng()
        {
            string cspCng = String.Empty;
            X509Store objUserCaStore = null;
            try
            {
                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();

                List<Tuple<string, X509Certificate2>> lstCertificadosWindows = new List<Tuple<string, X509Certificate2>>();
                // Used only to pair database entries with store entries by thumbprint.
                List<Tuple<string, X509Certificate2>> lstCertificadosBanco = objDalCertificado.ListarCertificadosInstalados();

                objUserCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // The store stays open after the first scan because the matching loop enumerates
                // objUserCaStore.Certificates again. It is closed only after that loop.
                objUserCaStore.Open(OpenFlags.OpenExistingOnly);

                foreach (X509Certificate2 item in objUserCaStore.Certificates)
                {
                    try
                    {
                        // Same filter as in ListarCertificadosInstaladosWindows: a CN part with a
                        // colon, a private key, then a provider name check.
                        if (!ObterCPFCNPJDoCertificado(Convert.ToBase64String(item.RawData)).Equals(String.Empty)
                            && item.HasPrivateKey)
                        {
                            uint tamanhoBuffer = 0;
                            try
                            {
                                var handle = item.Handle;
                                // Calcular o tamanho do buffer
                                if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref tamanhoBuffer))
                                {
                                    IntPtr buffer = IntPtr.Zero;
                                    try
                                    {
                                        buffer = Marshal.AllocHGlobal((int)tamanhoBuffer);
                                        if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, buffer, ref tamanhoBuffer))
                                        {
                                            var cryptKeyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(buffer, typeof(CRYPT_KEY_PROV_INFO));
                                            if (cryptKeyProvInfo.ProvName != null)
                                            {
                                                // Caso seja o Certificado desejado Criar tupla
                                                if (cryptKeyProvInfo.ProvName.Trim().Equals("Valid Cryptographic Provider"))
                                                {
                                                    Tuple<string, X509Certificate2> tupleItem = new Tuple<string, X509Certificate2>(item.Thumbprint, item);
                                                    lstCertificadosWindows.Add(tupleItem);
                                                }
                                            }
                                            Marshal.FreeHGlobal(buffer);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception) { }
                }

                // For each database certificate, looks for a store match and reads its provider;
                // one with no match is reinstalled instead.
                foreach (var itemCertificadoBanco in lstCertificadosBanco)
                {
                    bool isCertificadoEncontrado = false;
                    foreach (var itemCertificadoWindows in lstCertificadosWindows)
                    {
                        // Ordinal thumbprint comparison between the database certificate and the
                        // filtered store entry.
                        if (itemCertificadoBanco.Item2.Thumbprint.Equals(itemCertificadoWindows.Item2.Thumbprint))
                        {
                            isCertificadoEncontrado = true;
                            // verificar tipo de cripto csp ou cng
                            foreach (X509Certificate2 item in objUserCaStore.Certificates)
                            {
                                try
                                {
                                    if (!ObterCPFCNPJDoCertificado(Convert.ToBase64String(item.RawData)).Equals(String.Empty)
                                        && item.HasPrivateKey)
                                    {
                                        // Only the store entry whose thumbprint equals the matched
                                        // one is inspected.
                                        if (item.Thumbprint.Equals(itemCertificadoWindows.Item2.Thumbprint))
                                        {
                                            uint tamanhoBuffer = 0;
                                            try
                                            {
                                                var handle = item.Handle;
                                                // Calcular o tamanho do buffer
                                                if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref tamanhoBuffer))
                                                {
                                                    IntPtr buffer = IntPtr.Zero;
                                                    try
                                                    {
                                                        buffer = Marshal.AllocHGlobal((int)tamanhoBuffer);
                                                        if (CertGetCertificateContextProperty(handle, CERT_KEY_PROV_INFO_PROP_ID, buffer, ref tamanhoBuffer))
                                                        {
                                                            var cryptKeyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(buffer, typeof(CRYPT_KEY_PROV_INFO));
                                                            if (cryptKeyProvInfo.ProvName != null)
                                                            {
                                                                // Caso seja o Certificado desejado Criar tupla
                                                                if (cryptKeyProvInfo.ProvName.Trim().Equals("Valid Cryptographic Provider"))
                                                                {
                                                                    // This value overwrites any earlier one, so the last
                                                                    // inspected match determines the result.
                                                                    cspCng = "CSP";
                                                                }
                                                                else if (cryptKeyProvInfo.ProvName.Trim().Equals("VALID Key Storage Provider"))
                                                                {
                                                                    // A provider name that equals neither string leaves
                                                                    // cspCng as it was.
                                                                    cspCng = "CNG";
                                                                }
                                                            }
                                                            Marshal.FreeHGlobal(buffer);
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }

                    if (!isCertificadoEncontrado)
                    {
                        // Logs the missing certificate's thumbprint and subject before it is
                        // reinstalled.
                        BLLGlobal.LOG.Info($" Classe:  {nameof(BLLGerenciarCertificado)} --> Método: {MethodBase.GetCurrentMethod().Name} --> " +
                            $"Certificate Not Found - Possibly for being registered as CNG: Thumbprint - {itemCertificadoBanco.Item2.Thumbprint} : {itemCertificadoBanco.Item2.Subject}");
                        // Reinstalls the certificate under the CSP as a side effect; the returned
                        // string still comes only from cspCng.
                        var gravadoSucesso = IsCertificadoGravadoWindowsSucesso(itemCertificadoBanco.Item2, INFOEnum.TIPO_SERVICE_PROVIDER.CSP);
                    }
                }

                // Closed only here, after the second enumeration of the store has finished.
                objUserCaStore.Close();
                objUserCaStore.Dispose();
            }
            catch (Exception error)
            {
                throw error;
            }

            // An empty string means no database certificate matched a CSP-bound store entry.
            return cspCng;
        }
        /// <summary>
        /// Rebinds every certificate returned by ListarCertificadosInstalados to the requested
        /// provider. The result is that of the last rebinding, false for an empty list, and also
        /// false for enum values other than CSP and CNG because nothing is called then.
        /// </summary>
        public bool IsProviderNameChanged(INFOEnum.TIPO_SERVICE_PROVIDER tpServiceProvider)
        {
            bool isSucess = false;
            try
            {
            // Verificar a lista de certificados instalados
            var lstCertificadosCspCng = ListarCertificadosInstalados();

                // ListarCertificadosInstalados may already have reinstalled database certificates
                // under the CSP before this loop rebinds them.
                foreach (var item in lstCertificadosCspCng)
                {
                    if (tpServiceProvider == INFOEnum.TIPO_SERVICE_PROVIDER.CSP)
                    {
                        // Each call adds the certificate again and rewrites its provider property;
                        // it throws on the first binding failure.
                        isSucess = IsCertificadoGravadoWindowsSucesso(item.Item2, INFOEnum.TIPO_SERVICE_PROVIDER.CSP);
                    }
                    else if (tpServiceProvider == INFOEnum.TIPO_SERVICE_PROVIDER.CNG)
                    {
                        isSucess = IsCertificadoGravadoWindowsSucesso(item.Item2, INFOEnum.TIPO_SERVICE_PROVIDER.CNG);
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return isSucess;
        }
        /// <summary>
        /// Retorna True caso remova com sucesso o certificado
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public bool IsCertificadoRemovidoWindowsSucesso(X509Certificate2 certificado)
        {
            // Removes the certificate from the store only; any database record is left alone.
            // Returns true or throws.
            bool isSucesso = false;

            try
            {
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    // OpenExistingOnly makes the call fail instead of creating the store.
                    // ReadWrite is required for Remove.
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    store.Remove(certificado);
                    isSucesso = true;
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            return isSucesso;
        }
        /// <summary>
        /// Retorna se foi bem sucedido
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public bool IsCertificadoRemovidoSucesso(X509Certificate2 certificado)
        {
            // Removes the certificate from the store and, unless isA1 matches, also deletes its
            // database record. An A1 certificate keeps its record, so a later
            // ListarCertificadosInstalados call finds it missing from the store and reinstalls it.
            bool isSucesso = false;

            try
            {
                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();

                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    // The store removal happens before the database delete. If the delete throws,
                    // the certificate is already gone from the store.
                    store.Remove(certificado);
                    // Se não for A1 retiro o registro
                    if (!isA1(certificado))
                    {
                        // The thumbprint is upper-cased before being used as the deletion key.
                        objDalCertificado.RemoverCertificado(certificado.Thumbprint.ToUpper());
                    }
                    isSucesso = true;
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            return isSucesso;
        }
        /// <summary>
        /// Retorna se foi bem sucedido
        /// </summary>        
        /// <returns></returns>
        public bool IsTodosCertificadosRemovidosSucesso()
        {
            // Removes every certificate that ListarCertificadosInstaladosWindows returns, that is,
            // CSP-bound store entries with a CN colon and a private key. An empty list counts as
            // success.
            bool isSucesso = false;

            try
            {
                List<Tuple<string, X509Certificate2>> lstCertificados = ListarCertificadosInstaladosWindows();
                if (lstCertificados.Count == 0)
                {
                    isSucesso = true;
                }
                else
                {
                    foreach (var item in lstCertificados)
                    {
                        // IsCertificadoRemovidoSucesso returns true or throws, so the loop stops
                        // early only through an exception, which is rethrown.
                        isSucesso = IsCertificadoRemovidoSucesso(item.Item2);
                        if (!isSucesso)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }

            return isSucesso;
        }
        /// <summary>
        /// Retorna o certificado X509Certificate2
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public X509Certificate2 ObterCertificado(string base64)
        {
            // Passes the UTF-8 bytes of the text to the X509Certificate2 byte constructor. The
            // text must therefore be in a form that constructor accepts, or it throws.
            X509Certificate2 certificado = null;
            try
            {
                certificado = new X509Certificate2(System.Text.Encoding.UTF8.GetBytes(base64));
            }
            catch (Exception error)
            {
                throw error;
            }
            return certificado;
        }
        /// <summary>
        /// Retorna o cpf/cnpj do certificado X509Certificate2
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public string ObterCPFCNPJDoCertificate(X509Certificate2 certificado)
        {
            // Takes the text after the first ':' in any comma-separated subject part containing
            // "CN="; the last such part wins. For "CN=NAME:12345678909, OU=X" it yields
            // "12345678909". If that value fails ValidarCpfCnpj, the subject alternative name is
            // used instead.
            string cpfCnpj = String.Empty;
            try
            {
                var splitedsubject = certificado.Subject.Split(',');
                foreach (string str in splitedsubject)
                {
                    if (str.Contains("CN=") && str.Contains(":"))
                    {
                        // Index 1 is the text between the first and second colon. Surrounding
                        // quotes or spaces are kept.
                        cpfCnpj = str.Split(':')[1];
                    }
                }

                // SE CERTIFICADO FOR A1 - EXTRAÇÃO DO CPF DO DADO SAN (SubjectAlternativeName)
                if (!ValidarCpfCnpj(cpfCnpj))
                {
                    // Returns null when the certificate has no subject alternative name or no
                    // CPF-type other name entry; that null then becomes the result.
                    cpfCnpj = ExtrairCpfViaSAN(certificado);
                    // Extrair o CPF da string
                    if (cpfCnpj != null && cpfCnpj.Length >= 11)
                    {
                        // Takes 11 characters starting at offset 8, so the value needs at least 19
                        // characters. For "abcdefgh12345678901xyz" this gives "12345678901"; a
                        // value of 11 to 18 characters makes Substring throw.
                        cpfCnpj = cpfCnpj.Substring(8, 11);
                    }
                }
            }
            catch (Exception error)
            {
                // Writes the exception to the debug output before rethrowing it.
                System.Diagnostics.Debug.WriteLine(error.ToString());
                throw error;
            }
            return cpfCnpj;
        }
        /// <summary>
        /// Retorna o cpf/cnpj do certificado X509Certificate2
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public string ObterCPFCNPJDoCertificado(string base64)
        {
            // Parses the certificate from text and applies the same CN-colon rule as
            // ObterCPFCNPJDoCertificate, without validation or the SAN fallback. Returns empty
            // when no CN part contains a colon.
            string cpfCnpj = string.Empty;
            try
            {
                var certificado = ObterCertificado(base64);
                // A comma inside a value also splits it, so only the part holding "CN=" and a
                // colon is read.
                var splitedsubject = certificado.Subject.Split(',');
                foreach (string str in splitedsubject)
                {
                    if (str.Contains("CN=") && str.Contains(":"))
                    {
                        cpfCnpj = str.Split(':')[1];
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return cpfCnpj;
        }
        /// <summary>
        /// Retorna o cpf/cnpj do certificado X509Certificate2
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public string ObterCPFCNPJDoSubjectCertificado(string subject)
        {
            // Same CN-colon rule applied to a subject string that is already available, so no
            // certificate is parsed.
            string cpfCnpj = String.Empty;
            try
            {
                var splitedsubject = subject.Split(',');
                foreach (string str in splitedsubject)
                {
                    if (str.Contains("CN=") && str.Contains(":"))
                    {
                        cpfCnpj = str.Split(':')[1];
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return cpfCnpj;
        }
        /// <summary>
        /// Finds the store entry whose thumbprint equals the argument after ToUpper and Trim and
        /// reads the number from its subject. Returns empty when nothing matches.
        /// </summary>
        public string ObterCPFCNPJDoThumbprint(string thumbprint)
        {
            string cpfCnpj = String.Empty;
            X509Store objUserCaStore = null;
            try
            {                                
                objUserCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                objUserCaStore.Open(OpenFlags.OpenExistingOnly);

                foreach (X509Certificate2 item in objUserCaStore.Certificates)
                {
                    // Thumbprint gives uppercase hex. Trimming and upper-casing the argument lets
                    // lowercase or padded input match, but inner spaces are not removed.
                    if (item.Thumbprint.Equals(thumbprint.ToUpper().Trim()))
                    {
                        cpfCnpj = ObterCPFCNPJDoSubjectCertificado(item.Subject);
                        objUserCaStore.Close();
                        objUserCaStore.Dispose();
                        break;
                    }
                }

                objUserCaStore.Close();
                objUserCaStore.Dispose();
            }
            catch (Exception error)
            {
                throw error;
            }

            return cpfCnpj;
        }
            /// <summary>
            /// Extrai o CPF associado a um certificado digital do tipo A1 (com dado SAN)
            /// </summary>
            /// <param name="cert"></param>
            /// <returns></returns>
            public static string ExtrairCpfViaSAN(X509Certificate2 cert)
        {
            // Throws for a null certificate. Otherwise returns the first CPF-type other name
            // value, trimmed, or null when none is found.
            if (cert == null) throw new ArgumentNullException(nameof(cert));

            // Looks for the subject alternative name extension by its OID; only the first such
            // extension is read.
            var sanExt = cert.Extensions
                .Cast<X509Extension>()
                .FirstOrDefault(e => e.Oid?.Value == "2.5.29.17");

            if (sanExt is null) return null;

            // A extensão é decodificada como OtherName: [0] { type-id OID, value [0] EXPLICIT ANY DEFINED BY ... }
            var reader = new AsnReader(sanExt.RawData, AsnEncodingRules.BER);
            // Reads the outer GeneralNames SEQUENCE. BER rules also accept DER-encoded data.
            var sequence = reader.ReadSequence();

            // Each pass consumes exactly one entry from sequence, so every path through the body
            // moves the loop forward.
            while (sequence.HasData)
            {
                var entryTag = sequence.PeekTag(); // [0] IMPLICIT OtherName
                // Any entry that is not an [0] other name is consumed whole and skipped.
                if (!entryTag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
                {
                    // Pode haver outras entradas (rfc822Name, dNSName, etc.) – consumimos e ignoramos.
                    sequence.ReadEncodedValue();
                    continue;
                }

                // Reading the [0] SEQUENCE consumes the whole other name from the outer reader. A
                // continue further down therefore still moves on to the next entry.
                var otherName = sequence.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)); // [0] é SEQUENCE dentro
                // The type OID decides whether the value is read or skipped.
                var oid = otherName.ReadObjectIdentifier();

                // ICP-Brasil: 2.16.76.1.3.1 = CPF (PF); 2.16.76.1.3.3 = CNPJ (PJ)
                if (oid == "2.16.76.1.3.1")
                {
                    // [0] EXPLICIT ANY -> pode vir como OCTET STRING (Valid) ou UTF8String (outros CAs)
                    // 1) Abra o wrapper [0] EXPLICIT
                    Asn1Tag wrapTag = new Asn1Tag(TagClass.ContextSpecific, 0);
                    // A CPF entry whose value is not wrapped in [0] is ignored, and the loop goes
                    // on to the next name.
                    if (!otherName.PeekTag().HasSameClassAndValue(wrapTag))
                        continue;

                    // Captura o TLV [0] completo (inclui comprimento, se definido)
                    ReadOnlyMemory<byte> wrapTlv = otherName.ReadEncodedValue();

                    // 2) Leia o conteúdo do wrapper
                    var innerReader = new AsnReader(wrapTlv, AsnEncodingRules.BER).ReadSequence(wrapTag);

                    // Alguns emissores (ex.: Valid) usam OCTET STRING:
                    // [0] { OCTET STRING contendo o ASCII "CPFNOME…" }
                    if (innerReader.PeekTag().HasSameClassAndValue(Asn1Tag.PrimitiveOctetString))
                    {
                        // The OCTET STRING bytes are decoded as UTF-8 and trimmed, and this first
                        // match is returned.
                        var octets = innerReader.ReadOctetString();
                        var s = Encoding.UTF8.GetString(octets).Trim();
                        return s;
                    }

                    // Caso comum (ex.: AC CertiSign, Serasa): UTF8String "CPFNOME…"
                    try
                    {
                        // When the content is not a UTF8String, this throws and the empty catch
                        // lets the loop move on to the next entry.
                        var s = innerReader.ReadCharacterString(UniversalTagNumber.UTF8String);
                        return s.Trim();
                    }
                    catch
                    {
                        // Formato incomum: ignora esta entrada
                    }
                }
                else
                {
                    // Other other-name types have their value consumed. ThrowIfNotEmpty then
                    // throws if extra data follows, and that exception leaves this method.
                    otherName.ReadEncodedValue(); // o valor [0] de outro tipo de nome
                    otherName.ThrowIfNotEmpty();
                }
            }
            // Null, not empty, tells callers that no CPF entry was found.
            return null; // não encontrado
        }
        /// <summary>
        /// Retorna o cpf/cnpj do certificado X509Certificate2
        /// </summary>
        /// <param name="certificado"></param>
        /// <returns></returns>
        public string FormatarCPFCNPJ(string cpfcnpj)
        {
            // Formats 11 characters as a CPF and 14 as a CNPJ, and throws for any other length.
            // "01234567890" becomes "012.345.678-90", because the zero placeholders restore the
            // leading zero that UInt64 drops. "11222333000181" becomes "11.222.333/0001-81".
            string cpfCnpj = string.Empty;
            try
            {
                // Length counts every character, so an already punctuated value is rejected.
                // Non-digit content makes UInt64.Parse throw.
                if(cpfcnpj.Length == 11)
                    cpfCnpj = UInt64.Parse(cpfcnpj).ToString(@"000\.000\.000\-00");
                else if(cpfcnpj.Length == 14)
                    cpfCnpj = UInt64.Parse(cpfcnpj).ToString(@"00\.000\.000\/0000\-00");
                else 
                    throw new Exception("CPF ou CNPJ inválido.");
            }
            catch (Exception error)
            {
                throw error;
            }
            return cpfCnpj;
        }
        /// <summary>
        /// Método que valida CPF ou CNPJ.
        /// </summary>
        /// <param name="documento">O valor do documento digitado. Pode conter símbolos de pontuação (".", ",", "-", etc).</param>
        /// <returns>True: Documento válido (CPF ou CNPJ). False: Documento inválido.</returns>
        public static bool ValidarCpfCnpj(string documento)
        {
            // Keeps only the ASCII digits of the input, then validates 11 digits as a CPF and 14
            // as a CNPJ. Any other count, or blank input, returns false. "123.456.789-09" becomes
            // "12345678909" and goes to ValidarCpf.
            if (string.IsNullOrWhiteSpace(documento))
                return false;

            // Keep only digits, preserving leading zeros (we don't normalize/convert).
            var digits = "";
            // Punctuation and other characters are dropped, while leading zeros are kept because
            // the digits stay a string.
            foreach (var ch in documento)
                if (ch >= '0' && ch <= '9')
                    digits += ch;

            // Only these two lengths reach the check digit methods, which rely on every character
            // being a digit.
            if (digits.Length == 11) return ValidarCpf(digits);
            if (digits.Length == 14) return ValidarCnpj(digits);
            return false;
        }

        /// <summary>
        /// Returns true for strings of length 0 or 1 as well. It rejects inputs such as
        /// "11111111111", which would otherwise pass the CPF check digits (both computed digits are
        /// 1).
        /// </summary>
        private static bool TodosCaracteresIguais(string texto)
        {
            for (int i = 1; i < texto.Length; i++)
                if (texto[i] != texto[0]) return false;
            return true;
        }

        /// <summary>
        /// Both check digits use a weighted sum mod 11. For "12345678909", the first nine digits
        /// weighted 10..2 sum to 210, and 210 mod 11 = 1 gives digit 0. Including that digit with
        /// weights 11..2 gives 255, and 255 mod 11 = 2 gives 11 - 2 = 9.
        /// </summary>
        private static bool ValidarCpf(string cpf)
        {
            if (cpf.Length != 11 || TodosCaracteresIguais(cpf))
                return false;

            // Weights: first check digit uses 1st..9th digits with weights 10..2
            int[] weights1 = { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            // Second check digit uses 1st..10th digits with weights 11..2
            int[] weights2 = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

            int sum = 0;
            for (int i = 0; i < 9; i++)
                sum += (cpf[i] - '0') * weights1[i];

            int rest = sum % 11;
            // A remainder of 0 or 1 maps to check digit 0; otherwise the digit is 11 minus the
            // remainder, which falls in 2..9.
            int expectedDigit1 = rest < 2 ? 0 : 11 - rest;

            sum = 0;
            // The second sum also covers the tenth digit, which is the first check digit as
            // written in the input.
            for (int i = 0; i < 10; i++)
                sum += (cpf[i] - '0') * weights2[i];

            rest = sum % 11;
            int expectedDigit2 = rest < 2 ? 0 : 11 - rest;

            // Both written check digits must equal the computed ones.
            return ((cpf[9] - '0') == expectedDigit1) && ((cpf[10] - '0') == expectedDigit2);
        }

        /// <summary>
        /// Uses the same mod 11 rule as ValidarCpf with the CNPJ weight tables. For
        /// "11222333000181", the first twelve digits sum to 102, and 102 mod 11 = 3 gives digit 8.
        /// The thirteen digits then sum to 120, and 120 mod 11 = 10 gives digit 1.
        /// </summary>
        private static bool ValidarCnpj(string cnpj)
        {
            if (cnpj.Length != 14 || TodosCaracteresIguais(cnpj))
                return false;

            // Weights: first check digit uses first 12 digits with weights 5..2,9..2
            int[] weights1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            // Second check digit uses first 13 digits with weights 6..2,9..2
            int[] weights2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            int sum = 0;
            for (int i = 0; i < 12; i++)
                sum += (cnpj[i] - '0') * weights1[i];

            int rest = sum % 11;
            int expectedDigit1 = rest < 2 ? 0 : 11 - rest;

            sum = 0;
            // The second sum includes the thirteenth digit, which is the first check digit as
            // written in the input.
            for (int i = 0; i < 13; i++)
                sum += (cnpj[i] - '0') * weights2[i];

            rest = sum % 11;
            int expectedDigit2 = rest < 2 ? 0 : 11 - rest;

            // Both written check digits must match for the CNPJ to be accepted.
            return ((cnpj[12] - '0') == expectedDigit1) && ((cnpj[13] - '0') == expectedDigit2);
        }

        public string ObterNomeDoSubjectCertificado(string subject)
        {
            // Returns the text before the first ':' in the first part containing "CN=", with "CN="
            // and double quotes removed. For "CN=\"NAME:123\", OU=X" it yields NAME. A leading
            // space in a part that is not first in the subject is kept.
            string nome = String.Empty;
            try
            {
                var splitedsubject = subject.Split(',');
                foreach (string str in splitedsubject)
                {
                    if (str.Contains("CN="))
                    {
                        // Without a colon, the whole part after "CN=" is taken.
                        nome = str.Split(':')[0].Replace("CN=","");
                        nome = nome.Replace("\"","");
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return nome;
        }

        /// <summary>
        /// Retorna uma lista de certiticados
        /// </summary>
        /// <param name="lstBase64"></param>
        /// <returns></returns>
        public List<X509Certificate2> ListarCertificados(List<String> lstBase64)
        {
            // Parses each text in order. One invalid entry throws, and the partially built list is
            // discarded.
            List<X509Certificate2> lstCertificados = null;
            try
            {
                lstCertificados = new List<X509Certificate2>();
                foreach (var itemCert in lstBase64)
                {
                    X509Certificate2 valueCert = new X509Certificate2(System.Text.Encoding.UTF8.GetBytes(itemCert));
                    lstCertificados.Add(valueCert);
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return lstCertificados;
        }

        /// <summary>
        /// obtem o certificado fingerprint do alias
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        public string ObterCertificateFingerprintDoAlias(string alias)
        {
            // Returns the thumbprint of the first database pair whose Item1 equals the trimmed
            // alias. The comparison is exact, and the result is empty when there is no match or
            // the list is null.
            string thumbPrint = string.Empty;
            try
            {
                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();
                List<Tuple<string, X509Certificate2>> lstCertificados = objDalCertificado.ListarCertificadosInstalados();

                if (lstCertificados != null)
                {
                    foreach (var item in lstCertificados)
                    {
                        if (item.Item1.Equals(alias.Trim()))
                        {
                            thumbPrint = item.Item2.Thumbprint;
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return thumbPrint;
        }

        /// <summary>
        /// obtem o alias do thumbprint
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        public string ObterAliasCertificateDoThumbprint(string thumbprint)
        {
            // Returns the Item1 of the first database pair whose thumbprint equals the
            // upper-cased, trimmed argument. Unlike the alias lookup above, a null list throws
            // here.
            string alias = string.Empty;
            try
            {
                if (objDalCertificado == null)
                    objDalCertificado = new DALCertificado();
                List<Tuple<string, X509Certificate2>> lstCertificados = objDalCertificado.ListarCertificadosInstalados();

                if (lstCertificados != null)
                {
                    foreach (var item in lstCertificados)
                    {
                        if (item.Item2.Thumbprint.Equals(thumbprint.ToUpper().Trim()))
                        {
                            alias = item.Item1;
                            break;
                        }
                    }
                }
                else
                {
                    throw new Exception("Não foi possível obter uma lista de certificados.");
                }
            }
            catch (Exception error)
            {
                throw error;
            }
            return alias;
        }

        #region ================================================ JWT TOKEN SERVICE ================================================

        /// <summary>
        /// Inseri a validade do token de um determinado Certificado
        /// </summary>
        /// <param name="validadeToken"></param>
        /// <returns></returns>
        public bool InserirValidadeToken(INFOValidadeToken validadeToken)
        {
            // Removing first and then inserting makes the call replace any record stored under the
            // same fingerprint. The removal result is overwritten, so only the insert's outcome is
            // returned.
            Boolean isSucesso = false;
            // This local shadows the field, so these token methods create a fresh DALCertificado
            // on each call and leave the field untouched.
            DALCertificado objDalCertificado = null;
            try
            {
                objDalCertificado = new DALCertificado();
                isSucesso = objDalCertificado.RemoverValidadeToken(validadeToken.CertificateFingerprint);
                isSucesso = objDalCertificado.InserirValidadeToken(validadeToken);
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return isSucesso;
        }

        /// <summary>
        /// Remove a validade do token de um determinado Certificado
        /// </summary>
        /// <param name="pStrCertificateFingerprint"></param>
        /// <returns></returns>
        public bool RemoverValidadeToken(string pStrCertificateFingerprint)
        {
            Boolean isSucesso = false;
            DALCertificado objDalCertificado = null;
            try
            {
                objDalCertificado = new DALCertificado();
                // Returns whatever the DAL reports for the deletion.
                isSucesso = objDalCertificado.RemoverValidadeToken(pStrCertificateFingerprint);
            }
            catch (Exception erro)
            {
                throw erro;
            }
            return isSucesso;
        }

        /// <summary>
        /// Obtem o vencimento do token para o certificado selecionado
        /// </summary>
        /// <param name="pStrCertificateFingerprint"></param>
        /// <returns></returns>
        public INFOValidadeToken ObterValidadeToken(string pStrCertificateFingerprint)
        {
            DALCertificado objDalCertificado = null;            
            try
            {
                objDalCertificado = new DALCertificado();
                // Hands back the DAL result directly, so what it returns when no record exists is
                // decided in the DAL.
                return objDalCertificado.ObterValidadeToken(pStrCertificateFingerprint);
            }
            catch (Exception erro)
            {
                throw erro;
            }            
        }

        /// <summary>
        /// Obtem a lista do token validado para os certificados
        /// </summary>
        /// <returns></returns>
        public List<INFOValidadeToken> ListarValidadeToken()
        {
            DALCertificado objDalCertificado = null;
            try
            {
                objDalCertificado = new DALCertificado();
                // Returns the DAL list as is, with no filtering.
                return objDalCertificado.ListarValidadeToken();
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        #endregion ================================================ JWT TOKEN SERVICE ================================================
    }
}
