// STAND-IN for the update bucket (update_configuration.json and the packages) and the update web service
// (api/Atualizacao/RegistrarVersao/, api/Atualizacao/RemoverVersaoAtualizacao/) that BLLGerenciarAtualizacaoAutomatica calls.
// It holds the packages registered with it, in memory.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Servidor
{
    public static class Atualizacao
    {
        private static readonly List<(string Versao, string Arquivo, byte[] Conteudo, bool Obrigatoria)> lstPacotes = new();

        public static void Mapear(WebApplication app)
        {
            app.MapGet("/atualizacao/update_configuration.json", () =>
            {
                lock (lstPacotes)
                {
                    if (lstPacotes.Count == 0) return Results.Json(new { windows = (object)null, apple = (object)null, other_information = "" });
                    var p = lstPacotes[^1];
                    return Results.Json(new
                    {
                        windows = new
                        {
                            version = new
                            {
                                name = "VIDaaS Desktop", file = p.Arquivo, hash_file = Convert.ToHexString(SHA512.HashData(p.Conteudo)), number = p.Versao,
                                type = p.Obrigatoria ? "mandatory" : "optional", publication_date = DateTime.UtcNow.ToString("yyyy-MM-dd"),
                                compatible_versions = lstPacotes.Select(x => x.Versao).ToList(), compatible_systems = new[] { "windows" }, description = "Versão " + p.Versao
                            }
                        },
                        apple = (object)null,
                        other_information = ""
                    });
                }
            });

            app.MapGet("/atualizacao/{arquivo}", (string arquivo) =>
            {
                lock (lstPacotes)
                {
                    var p = lstPacotes.FirstOrDefault(x => x.Arquivo == arquivo);
                    return p.Conteudo == null ? Results.NotFound() : Results.File(p.Conteudo, "application/zip");
                }
            });

            app.MapPost("/atualizacao/api/Atualizacao/RegistrarVersao/", async (HttpRequest req) =>
            {
                var objCorpo = JsonDocument.Parse(await new StreamReader(req.Body).ReadToEndAsync()).RootElement;
                string strVersao = objCorpo.GetProperty("Versao").GetString();
                // RegistrarVersao sends the package's base64 text encoded once more as base64.
                byte[] bytPacote = Convert.FromBase64String(Encoding.ASCII.GetString(Convert.FromBase64String(objCorpo.GetProperty("ArquivoAtualizacaoBase64").GetString())));
                lock (lstPacotes)
                    lstPacotes.Add((strVersao, "vidaas_versao_" + strVersao.Replace('.', '_') + ".zip", bytPacote, objCorpo.GetProperty("IsAtualizacaoObrigatoria").GetBoolean()));
                return Results.Ok(true);
            });

            app.MapGet("/atualizacao/api/Atualizacao/RemoverVersaoAtualizacao/", () =>
            {
                lock (lstPacotes) lstPacotes.Clear();
                return Results.Ok(true);
            });
        }
    }
}
