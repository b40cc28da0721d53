using BLL;

namespace VIDaaS_Desktop
{
    internal static class Program
    {
        /// <summary>
        /// A janela principal, que o servidor de named pipes "VIDaaS" chama a cada requisição de assinatura.
        /// </summary>
        public static principal frmPrincipal;

        /// <summary>
        /// Início do programa. Com o argumento "ticket" (A1) ou "ticketA3" (A3) abre a emissão de certificado por ticket.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0 && (args[0] == "ticket" || args[0] == "ticketA3"))
            {
                Application.Run(new frmTicket(Screen.PrimaryScreen.WorkingArea, args[0] == "ticketA3"));
                return;
            }

            // frmPrincipal is set before the pipe server starts because each signing request is
            // routed to this window. The server is stopped only after the window has closed.
            frmPrincipal = new principal();
            GerenciarServidorNamedPipes.StartServer();
            Application.Run(frmPrincipal);
            GerenciarServidorNamedPipes.StopServer();
        }
    }
}
