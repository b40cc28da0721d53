// STAND-IN for the VIDaaS API (v0/oauth/...) and the VIDaaS trusted services (trusted-services/...), written from
// what BLL sends and reads: application registration, authorization by QR code (PKCE S256), the phone that approves
// it (fetching the QR code approves the request), token exchange, signature, encryption and certificate discovery.
using System.Collections.Concurrent;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using QRCoder;

namespace Servidor
{
    public static class VidaasApi
    {
        private class Autorizacao
        {
            public string Jti, ClientId, Documento, Scope, Challenge, RedirectUri, Codigo;
            public int Lifetime;
            public bool Aprovada, Trocada;
        }

        private class TokenAcesso
        {
            public string Documento, Scope;
            public DateTime Expira;
            public bool Usado;
        }

        private static readonly ConcurrentDictionary<string, (string Secret, string Nome)> dicAplicacoes = new();
        private static readonly ConcurrentDictionary<string, Autorizacao> dicAutorizacoes = new();
        private static readonly ConcurrentDictionary<string, TokenAcesso> dicTokens = new();
        private static readonly byte[] bytChaveJwt = RandomNumberGenerator.GetBytes(32);

        public static void Mapear(WebApplication app, JsonElement objDados, AutoridadeCertificadora objAc)
        {
            var dicUsuarios = objDados.GetProperty("usuarios").EnumerateArray().ToDictionary(u => u.GetProperty("documento").GetString(), u => u.GetProperty("nome").GetString());
            foreach (var a in objDados.GetProperty("aplicacoes").EnumerateArray())
                dicAplicacoes[a.GetProperty("client_id").GetString()] = (a.GetProperty("client_secret").GetString(), a.GetProperty("name").GetString());

            string Alias(string strDocumento) => "VIDAAS-" + strDocumento;
            (X509Certificate2 Certificado, RSA Chave) Usuario(string strDocumento) => objAc.CertificadoUsuario(strDocumento, dicUsuarios[strDocumento]);
            IResult Erro(int intStatus, string strMensagem) => Results.Json(strMensagem, statusCode: intStatus);

            app.MapPost("/v0/oauth/application/", async (HttpRequest req) =>
            {
                var objApp = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                string strNome = (string)objApp?["name"];
                if (string.IsNullOrEmpty(strNome) || objApp["redirect_uris"] is not JsonArray)
                    return Erro(400, "name and redirect_uris are required");
                string strId = Guid.NewGuid().ToString("N"), strSecret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
                dicAplicacoes[strId] = (strSecret, strNome);
                return Results.Json(new { client_id = strId, client_secret = strSecret, status = "S", message = "Aplicação registrada." });
            });

            app.MapGet("/v0/oauth/authorize/", (HttpRequest req) =>
            {
                var q = req.Query;
                string strScope = q["scope"];
                if (!dicAplicacoes.TryGetValue(q["client_id"].ToString(), out var objApp)) return Erro(401, "client_id desconhecido");
                if (q["response_type"] != "code") return Erro(400, "response_type deve ser code");
                if (!dicUsuarios.ContainsKey(q["login_hint"].ToString())) return Erro(404, "Nenhum certificado para o login_hint informado");
                if (q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"])) return Erro(400, "code_challenge S256 obrigatório");
                int.TryParse(q["lifetime"], out int intLifetime);
                if (strScope != "single_signature" && !(strScope == "signature_session" && intLifetime > 0)) return Erro(400, "scope inválido");

                var objAut = new Autorizacao
                {
                    Jti = Guid.NewGuid().ToString(), ClientId = q["client_id"], Documento = q["login_hint"], Scope = strScope,
                    Lifetime = intLifetime, Challenge = q["code_challenge"], RedirectUri = q["redirect_uri"]
                };
                dicAutorizacoes[objAut.Jti] = objAut;
                string strJwt = Jwt(new { jti = objAut.Jti, applicationName = objApp.Nome, sub = objAut.Documento, iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                return Results.Redirect(objAut.RedirectUri + "?code=" + strJwt);
            });

            app.MapGet("/trusted-services/authorizations/qrcodes", (string token) =>
            {
                string strJti = LerJwt(token);
                if (strJti == null || !dicAutorizacoes.TryGetValue(strJti, out var objAut)) return Results.NotFound();
                objAut.Aprovada = true; // the phone scans the code and approves
                objAut.Codigo ??= Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                using var objGerador = new QRCodeGenerator();
                byte[] bytPng = new PngByteQRCode(objGerador.CreateQrCode(token, QRCodeGenerator.ECCLevel.M)).GetGraphic(4);
                return Results.File(bytPng, "image/png");
            });

            app.MapGet("/trusted-services/authentications/", (string code) =>
            {
                if (!dicAutorizacoes.TryGetValue(code ?? "", out var objAut)) return Results.NotFound();
                if (!objAut.Aprovada) return Results.StatusCode(202);
                return Results.Json(new { authorizationToken = objAut.Codigo, redirectUrl = objAut.RedirectUri + "?code=" + objAut.Codigo });
            });

            app.MapPost("/v0/oauth/token", async (HttpRequest req) =>
            {
                var f = await req.ReadFormAsync();
                IResult Recusa(string strDescricao) => Results.Json(new { error = "invalid_grant", error_description = strDescricao }, statusCode: 400);
                if (f["grant_type"] != "authorization_code") return Recusa("grant_type não suportado");
                if (!dicAplicacoes.TryGetValue(f["client_id"].ToString(), out var objApp) || objApp.Secret != f["client_secret"]) return Recusa("cliente inválido");
                var objAut = dicAutorizacoes.Values.FirstOrDefault(a => a.Codigo != null && a.Codigo == f["code"]);
                if (objAut == null || objAut.Trocada || objAut.ClientId != f["client_id"]) return Recusa("código inválido");
                if (objAut.RedirectUri != f["redirect_uri"]) return Recusa("redirect_uri diferente");
                string strChallenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString())));
                if (strChallenge != objAut.Challenge) return Recusa("code_verifier não confere");

                objAut.Trocada = true;
                int intExpira = objAut.Scope == "signature_session" ? objAut.Lifetime : 300;
                string strToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                dicTokens[strToken] = new TokenAcesso { Documento = objAut.Documento, Scope = objAut.Scope, Expira = DateTime.UtcNow.AddSeconds(intExpira) };
                return Results.Json(new
                {
                    access_token = strToken, token_type = "Bearer", expires_in = intExpira, scope = objAut.Scope,
                    authorized_identification_type = objAut.Documento.Length == 11 ? "CPF" : "CNPJ", authorized_identification = objAut.Documento
                });
            });

            TokenAcesso Token(HttpRequest req)
            {
                string strAuth = req.Headers.Authorization.ToString();
                if (!strAuth.StartsWith("Bearer ") || !dicTokens.TryGetValue(strAuth.Substring(7), out var objToken)) return null;
                return objToken.Expira > DateTime.UtcNow && !objToken.Usado ? objToken : null;
            }

            async Task<IResult> Assinar(HttpRequest req, bool blnComHash)
            {
                var objToken = Token(req);
                if (objToken == null) return Erro(401, "Token inválido ou expirado");
                var objCorpo = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                if ((string)objCorpo["certificate_alias"] != Alias(objToken.Documento)) return Erro(403, "Certificado não autorizado para este token");
                var objChave = Usuario(objToken.Documento).Chave;
                var lstAssinaturas = new List<object>();
                foreach (var objHash in objCorpo["hashes"].AsArray())
                {
                    byte[] bytDados = Convert.FromBase64String((string)objHash["hash"]);
                    byte[] bytAssinatura;
                    if (blnComHash)
                    {
                        var objAlg = AlgoritmoHash((string)objHash["hash_algorithm"]);
                        if (objAlg == null) return Erro(400, "hash_algorithm não suportado");
                        bytAssinatura = objChave.SignHash(bytDados, objAlg.Value, RSASignaturePadding.Pkcs1);
                    }
                    else
                        bytAssinatura = AssinarSemHash(objChave, bytDados);
                    lstAssinaturas.Add(new { id = (string)objHash["id"], raw_signature = Convert.ToBase64String(bytAssinatura) });
                }
                if (objToken.Scope == "single_signature") objToken.Usado = true;
                return Results.Json(new { certificate_alias = (string)objCorpo["certificate_alias"], signatures = lstAssinaturas });
            }

            app.MapPost("/v0/oauth/signature/", (HttpRequest req) => Assinar(req, true));
            app.MapPost("/v0/oauth/signature-without-hashing-cryptographic-alg/", (HttpRequest req) => Assinar(req, false));

            app.MapPost("/v0/oauth/encrypt/", async (HttpRequest req) =>
            {
                var objToken = Token(req);
                if (objToken == null) return Erro(401, "Token inválido ou expirado");
                var objCorpo = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                if ((string)objCorpo["certificate_alias"] != Alias(objToken.Documento)) return Erro(403, "Certificado não autorizado para este token");
                using var objPublica = Usuario(objToken.Documento).Certificado.GetRSAPublicKey();
                byte[] bytCifrado = objPublica.Encrypt(Convert.FromBase64String((string)objCorpo["data"]), RSAEncryptionPadding.Pkcs1);
                return Results.Json(new { data = Convert.ToBase64String(bytCifrado), certificate_alias = (string)objCorpo["certificate_alias"] });
            });

            app.MapGet("/v0/oauth/certificate-discovery-authorization/", (HttpRequest req) =>
            {
                var objToken = Token(req);
                if (objToken == null) return Erro(401, "Token inválido ou expirado");
                var objCert = Usuario(objToken.Documento).Certificado;
                return Results.Json(new { status = "S", certificates = new[] { new { alias = Alias(objToken.Documento), certificate = objCert.ExportCertificatePem() } } });
            });
        }

        private static HashAlgorithmName? AlgoritmoHash(string strAlgoritmo)
        {
            switch ((strAlgoritmo ?? "").ToUpperInvariant().Replace("-", ""))
            {
                case "SHA1": case "1.3.14.3.2.26": return HashAlgorithmName.SHA1;
                case "SHA256": case "2.16.840.1.101.3.4.2.1": return HashAlgorithmName.SHA256;
                case "SHA384": case "2.16.840.1.101.3.4.2.2": return HashAlgorithmName.SHA384;
                case "SHA512": case "2.16.840.1.101.3.4.2.3": return HashAlgorithmName.SHA512;
                default: return null;
            }
        }

        /// <summary>NONEwithRSA: PKCS#1 v1.5 block type 1 over the bytes given, then the private operation.</summary>
        private static byte[] AssinarSemHash(RSA objChave, byte[] bytDados)
        {
            var p = objChave.ExportParameters(true);
            int intTamanho = p.Modulus.Length;
            if (bytDados.Length > intTamanho - 11) throw new CryptographicException("dados longos demais");
            byte[] bytBloco = new byte[intTamanho];
            bytBloco[1] = 1;
            for (int i = 2; i < intTamanho - bytDados.Length - 1; i++) bytBloco[i] = 0xFF;
            Buffer.BlockCopy(bytDados, 0, bytBloco, intTamanho - bytDados.Length, bytDados.Length);
            var m = new BigInteger(bytBloco, true, true);
            var s = BigInteger.ModPow(m, new BigInteger(p.D, true, true), new BigInteger(p.Modulus, true, true));
            byte[] bytS = s.ToByteArray(true, true), bytSaida = new byte[intTamanho];
            Buffer.BlockCopy(bytS, 0, bytSaida, intTamanho - bytS.Length, bytS.Length);
            return bytSaida;
        }

        private static string Base64Url(byte[] bytDados) => Convert.ToBase64String(bytDados).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static string Jwt(object objPayload)
        {
            string strCorpo = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(JsonSerializer.SerializeToUtf8Bytes(objPayload));
            return strCorpo + "." + Base64Url(HMACSHA256.HashData(bytChaveJwt, Encoding.ASCII.GetBytes(strCorpo)));
        }

        /// <summary>The jti of a JWT this stand-in signed, or null.</summary>
        private static string LerJwt(string strJwt)
        {
            var partes = (strJwt ?? "").Split('.');
            if (partes.Length != 3 || Base64Url(HMACSHA256.HashData(bytChaveJwt, Encoding.ASCII.GetBytes(partes[0] + "." + partes[1]))) != partes[2]) return null;
            string strPayload = partes[1].Replace('-', '+').Replace('_', '/');
            strPayload += new string('=', (4 - strPayload.Length % 4) % 4);
            return (string)JsonNode.Parse(Convert.FromBase64String(strPayload))["jti"];
        }
    }
}
