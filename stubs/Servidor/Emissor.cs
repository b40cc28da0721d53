// STAND-IN for the certificate issuer that frmInstalarCertificadoA1/A3 call: the REST auth token (user and password),
// the SOAP RA endpoint (ticket, passphrase, CSR and token: a certificate issued from the CSR by the stand-in's own CA,
// or a message for an unknown ticket or a wrong passphrase) and the request endpoint that hands an issued certificate
// again. The tickets it knows come from dados.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servidor
{
    public static class Emissor
    {
        private static readonly ConcurrentDictionary<string, bool> dicTokens = new();
        private static readonly ConcurrentDictionary<string, string> dicEmitidos = new();

        public static void Mapear(WebApplication app, JsonElement objDados, AutoridadeCertificadora objAc)
        {
            var objServico = objDados.GetProperty("emissor");
            var dicTickets = objDados.GetProperty("tickets").EnumerateArray().ToDictionary(t => t.GetProperty("ticket").GetString());

            app.MapPost("/emissor/auth/token", async (HttpRequest req) =>
            {
                var objCorpo = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                if ((string)objCorpo?["user"] != objServico.GetProperty("user").GetString() || (string)objCorpo["password"] != objServico.GetProperty("password").GetString())
                    return Results.Json(new { message = "usuário ou senha inválidos" }, statusCode: 401);
                string strToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                dicTokens[strToken] = true;
                return Results.Json(new { token = strToken });
            });

            app.MapPost("/emissor/ra/CertificateRequest", async (HttpRequest req) =>
            {
                string strEnvelope = await new StreamReader(req.Body).ReadToEndAsync();
                string Campo(string strNome) => System.Net.WebUtility.HtmlDecode(Regex.Match(strEnvelope, $@"<(?:\w+:)?{strNome}>(.*?)</(?:\w+:)?{strNome}>", RegexOptions.Singleline).Groups[1].Value);
                string strTicket = Campo("ticket");

                string strResposta;
                if (!dicTokens.ContainsKey(Campo("token")))
                    strResposta = "<ax21:code>2</ax21:code><ax21:message>Token de serviço inválido</ax21:message>";
                else if (!dicTickets.TryGetValue(strTicket, out var objTicket) || objTicket.GetProperty("senha").GetString() != Campo("passphrase"))
                    strResposta = "<ax21:code>1</ax21:code><ax21:message>Ticket ou senha de emissão inválidos</ax21:message>";
                else
                {
                    var objCsr = CertificateRequest.LoadSigningRequestPem(Campo("certificateRequestFromPSCB64"), HashAlgorithmName.SHA256);
                    string strTipo = req.Headers["SOAPAction"].ToString().Contains("A3") ? "A3" : "A1";
                    var objRequisicao = new CertificateRequest(new X500DistinguishedName($"CN={objTicket.GetProperty("nome").GetString()}:{objTicket.GetProperty("documento").GetString()}, OU=Certificado {strTipo}, O=ICP-Brasil, C=BR"), objCsr.PublicKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    string strCertB64 = Convert.ToBase64String(objAc.Emitir(objRequisicao).RawData);
                    dicEmitidos[strTicket] = strCertB64;
                    strResposta = "<ax21:code>0</ax21:code><ax21:certB64>" + strCertB64 + "</ax21:certB64>";
                }
                string strXml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><ns:certificateRequestResponse xmlns:ns=\"http://service.certificaterequest.ws.integration.mobile.ra.example\" xmlns:ax21=\"http://bean.ra.example/xsd\"><ns:return>"
                    + strResposta + "</ns:return></ns:certificateRequestResponse></soapenv:Body></soapenv:Envelope>";
                return Results.Content(strXml, "text/xml");
            });

            app.MapGet("/emissor/request/certificate/ticket/{ticket}/token/{token}/passphrase/{senha}", (string ticket, string token, string senha) =>
            {
                if (!dicTokens.ContainsKey(token) || !dicTickets.TryGetValue(ticket, out var objTicket) || objTicket.GetProperty("senha").GetString() != senha || !dicEmitidos.TryGetValue(ticket, out var strCert))
                    return Results.NotFound();
                return Results.Json(new { b64 = strCert });
            });
        }
    }
}
