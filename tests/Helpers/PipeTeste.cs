using BLL;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using VIDaaS_Desktop;

namespace VIDaaS.Tests.Helpers
{
    /// <summary>O outro lado do named pipe "VIDaaS": o servidor do programa é iniciado uma vez, como Program.Main o inicia.</summary>
    public static class PipeTeste
    {
        /// <summary>
        /// Set once under the lock. The server is never restarted for later calls.
        /// </summary>
        private static bool blnIniciado;

        public static void DefinirJanelaPrincipal(principal frm)
        {
            typeof(principal).Assembly.GetType("VIDaaS_Desktop.Program").GetField("frmPrincipal", BindingFlags.Public | BindingFlags.Static).SetValue(null, frm);
        }

        /// <summary>Envia a requisição (em duas escritas, com uma pausa entre elas, quando blnEmDuasPartes) e devolve a resposta.</summary>
        public static string Enviar(string strJson, bool blnEmDuasPartes = false)
        {
            lock (typeof(PipeTeste))
            {
                if (!blnIniciado)
                {
                    GerenciarServidorNamedPipes.StartServer();
                    // parado no fim, como Program.Main o para: a thread que espera conexão não segura o fim dos testes
                    AppDomain.CurrentDomain.DomainUnload += (s, e) => GerenciarServidorNamedPipes.StopServer();
                    blnIniciado = true;
                }
            }
            using (var pipe = new NamedPipeClientStream(".", "VIDaaS", PipeDirection.InOut))
            {
                // Fails after 10 s if the server does not accept the connection.
                pipe.Connect(10000);
                byte[] bytPedido = Encoding.UTF8.GetBytes(strJson);
                // In two parts, the first write is half the bytes rounded down, for example 101
                // bytes as 50 then 51. The rest follows 500 ms later, so the server must join two
                // reads.
                int intPrimeira = blnEmDuasPartes ? bytPedido.Length / 2 : bytPedido.Length;
                pipe.Write(bytPedido, 0, intPrimeira);
                pipe.Flush();
                Thread.Sleep(blnEmDuasPartes ? 500 : 0);
                pipe.Write(bytPedido, intPrimeira, bytPedido.Length - intPrimeira);
                pipe.Flush();
                using (var ms = new MemoryStream())
                {
                    // Reads until the server closes its end, because the reply carries no length.
                    pipe.CopyTo(ms);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }
    }
}
