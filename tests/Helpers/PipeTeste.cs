using BLL;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using VIDaaS_Desktop;

namespace VIDaaS.Tests.Helpers
{
    /// <summary>O outro lado do named pipe "VIDaaS": o servidor do programa é iniciado uma vez, como Program.Main o inicia.</summary>
    public static class PipeTeste
    {
        private static bool blnIniciado;

        public static void DefinirJanelaPrincipal(principal frm)
        {
            typeof(principal).Assembly.GetType("VIDaaS_Desktop.Program").GetField("frmPrincipal", BindingFlags.Public | BindingFlags.Static).SetValue(null, frm);
        }

        public static string Enviar(string strJson)
        {
            lock (typeof(PipeTeste))
            {
                if (!blnIniciado)
                {
                    GerenciarServidorNamedPipes.StartServer();
                    blnIniciado = true;
                }
            }
            using (var pipe = new NamedPipeClientStream(".", "VIDaaS", PipeDirection.InOut))
            {
                pipe.Connect(10000);
                byte[] bytPedido = Encoding.UTF8.GetBytes(strJson);
                pipe.Write(bytPedido, 0, bytPedido.Length);
                pipe.Flush();
                using (var ms = new MemoryStream())
                {
                    pipe.CopyTo(ms);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }
    }
}
