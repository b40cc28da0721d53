// STAND-IN, not the real servers: one local process that answers for the VIDaaS API (v0/oauth/...),
// the VIDaaS trusted services (trusted-services/...), the update bucket and update web service (atualizacao/...),
// and, as a plain HTTP forward proxy, for the foreign redirect target (http://www.empresa.example) that the
// authorization redirects to, and the certificate issuer (emissor/...) of the issuance by ticket. It binds 127.0.0.1
// only. Its users, applications and tickets come from dados.json; the keys and certificates it makes are kept in the folder "estado" of its working directory.
using Servidor;

string strPorta = args.Length > 0 ? args[0] : "5080";
string strEstado = Path.GetFullPath("estado");
var app = WebApplication.CreateBuilder().Build();

var objDados = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json"))).RootElement;
var objAc = new AutoridadeCertificadora(strEstado);

// Forward proxy: a request whose target is another host is the authorization's redirect target.
app.Use(async (ctx, next) =>
{
    string strHost = ctx.Request.Host.Host;
    if (strHost != "127.0.0.1" && strHost != "localhost")
    {
        ctx.Response.ContentType = "text/plain";
        await ctx.Response.WriteAsync("Redirect target " + ctx.Request.Host + ctx.Request.Path + ctx.Request.QueryString);
        return;
    }
    await next();
});

VidaasApi.Mapear(app, objDados, objAc);
Atualizacao.Mapear(app);
Emissor.Mapear(app, objDados, objAc);

app.Run("http://127.0.0.1:" + strPorta);
