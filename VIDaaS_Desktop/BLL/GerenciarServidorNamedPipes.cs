/*
 * Runs a local named-pipe server called "VIDaaS" that accepts one client at a time. It reads a
 * JSON signing request, looks up the certificate's CPF/CNPJ and alias from its thumbprint, and
 * hands the request to the main form on the UI thread. The background task from StartServer then
 * waits about one second per step until the form's stopSignLoop callback fires,
 * continuaCountDownTime is cleared, or the time runs out. RetornoAssinaturaDigital sends the
 * signed JSON back and disconnects. If the wait ends with the client still connected, a failure
 * text is sent instead. StopServer closes the shared server field and sets it to null, so later
 * calls reach a null server.
 */
using INFO;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BLL
{
    public class GerenciarServidorNamedPipes
    {
        /// <summary>
        /// Created during type initialization with at most one instance, in both directions and in
        /// byte mode. A second client can only be served after the current one is disconnected.
        /// </summary>
        private static NamedPipeServerStream server = new NamedPipeServerStream("VIDaaS", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, (PipeOptions)0x20000000 /* PipeOptions.CurrentUserOnly, ausente nos assemblies de referência do net48 */);
        /// <summary>
        /// Shared between the pipe task and other callers without locking. The countdown loop in
        /// StartServer runs only while this is true. RetornoAssinaturaDigital and the error
        /// handlers set it to false to end the wait.
        /// </summary>
        public static bool continuaCountDownTime = false;
        /// <summary>
        /// Wraps the same server object, so reads and writes go through the single pipe instance.
        /// </summary>
        private static StreamString streamString = new StreamString(server);
        /// <summary>
        /// Closes the pipe and drops the reference. Any error while closing is only logged.
        /// </summary>
        public static void StopServer()
        {
            if (server != null)
            {
                try
                {
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Stoping the server...");
                    server.Close();
                    server = null;
                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Server stopped...");
                }
                catch (Exception ex)
                {
                    BLLGlobal.LOG.Error($" Formulário: frmPrincipal || Método:  frmPrincipal() -->  {ex.Message}");
                }
            }
        }

        
        
        /// <summary>
        /// Returns as soon as the task is queued. Each loop pass serves one request. An exception
        /// from the first WaitForConnection reaches the task's outer catch and ends the task after
        /// it is logged.
        /// </summary>
        public static void StartServer()
        {

            try 
            {
                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Servidor Iniciado com sucesso.");

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Aguardando conexão...");
                        server.WaitForConnection();
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Cliente conectado com sucesso...");


                        while (true)
                        {
                            try
                            {

                                // After a client leaves, the pipe is reset and the task blocks
                                // here until the next client connects.
                                if (!server.IsConnected)
                                {
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Aguardando conexão...");
                                    try { server.Disconnect(); } catch (InvalidOperationException) { } // o cliente fechou o pipe sem que o servidor desconectasse: libera o pipe quebrado
                                    server.WaitForConnection();
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Cliente conectado com sucesso...");
                                }

                                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Aguardando recebimento de dados...");
                                // Blocks until a complete JSON text arrives. It returns an empty
                                // string if the client closes the pipe or a read fails, and then
                                // no request is processed.
                                string textEntrada = streamString.ReadString();

                                if (textEntrada != string.Empty)
                                {
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Dados recebidos: {textEntrada}");

                                    INFONamedPipe objNamedPipe = JsonConvert.DeserializeObject<INFONamedPipe>(textEntrada);

                                    BLLGerenciarCertificado objBLLGerenciarCertificado = new BLLGerenciarCertificado();

                                    string CPFCNPJ = objBLLGerenciarCertificado.ObterCPFCNPJDoThumbprint(objNamedPipe.Thumbprint);
                                    string AliasCertificate = objBLLGerenciarCertificado.ObterAliasCertificateDoThumbprint(objNamedPipe.Thumbprint);

                                    // Throwing here sends control to the catch below, which writes
                                    // this message back to the client before disconnecting.
                                    if (CPFCNPJ == string.Empty)
                                    {
                                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info("Não foi possível obter o CPF a partir do certificado digital. Tente novamente");
                                        throw new Exception("Não foi possível obter o CPF a partir do certificado digital. Tente novamente!");
                                    }                                    

                                        // The delegate below captures this local, so the form can
                                        // end the wait from the UI thread by calling stopSignLoop.
                                        bool exit = false;

                                        // Invoke is synchronous: the pipe thread stays blocked
                                        // until the form has shown itself and started the request.
                                        VIDaaS_Desktop.Program.frmPrincipal.Invoke(new MethodInvoker(delegate
                                        {
                                            if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info("Call requisitarAssinaturaDigital.....");
                                            // Registered before requisitarAssinaturaDigital runs,
                                            // so the form can already signal completion during
                                            // that call. The result argument is ignored.
                                            VIDaaS_Desktop.Program.frmPrincipal.stopSignLoop = (result)=> exit = true;
                                            VIDaaS_Desktop.Program.frmPrincipal.Show();
                                            VIDaaS_Desktop.Program.frmPrincipal.WindowState = FormWindowState.Normal;
                                            VIDaaS_Desktop.Program.frmPrincipal.requisitarAssinaturaDigital(CPFCNPJ, AliasCertificate, objNamedPipe);

                                        }));

                                        continuaCountDownTime = true;
                                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info("Call requisitarAssinaturaDigital.....");

                                        // With TempoEspera 60, i runs from 70 down to 0, giving at
                                        // most 71 one-second sleeps, about 71 seconds.
                                        for (long i = BLLGlobal.Instance.TempoEspera + 10; i >= 0 && continuaCountDownTime; i--)
                                        {
                                            
                                            if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($"Call CountDownTime Loop {i} - {continuaCountDownTime}.....");
                                            System.Threading.Thread.Sleep(1000);
                                            
                                            // Checked after each sleep, so a stop from the form is
                                            // noticed within about a second.
                                            if (exit)
                                            {
                                                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($"Stop CountDownTime Loop {i} - {continuaCountDownTime}.....");
                                                break;
                                            }
                                        }

                                }

                                // If RetornoAssinaturaDigital has already replied and
                                // disconnected, this is skipped. It is reached with the client
                                // still connected after a timeout, an empty read, or a stop with
                                // no reply, and then the client receives the failure text.
                                if (server.IsConnected)
                                {
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Não foi possível realizar a assinatura.");
                                    streamString.WriteString("Não foi possível realizar a assinatura.");
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectando...");
                                    server.Disconnect();
                                    if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectado...");
                                }


                            }
                            catch (Exception ex)
                            {
                                // Stops any countdown, then tries to send the error text and
                                // disconnect. Errors here are swallowed so the while loop keeps
                                // serving clients.
                                continuaCountDownTime = false;
                                BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
                                if (server.IsConnected)
                                {
                                    try
                                    {
                                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectando...");
                                        streamString.WriteString(ex.Message);
                                        server.Disconnect();
                                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectado...");
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
                    }

                });
            }
            catch (Exception ex)
            {
                BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
            }
            
        }
        
        /// <summary>
        /// Writes the result only if a client is still connected. It then clears
        /// continuaCountDownTime, so the countdown loop stops at its next check, and disconnects.
        /// Failures are logged and followed by another disconnect attempt.
        /// </summary>
        public static void RetornoAssinaturaDigital(string jsonAssinaturaDigital)
        {
            try
            {
                if (server.IsConnected)
                {
                    if (streamString != null)
                    {
                        streamString.WriteString(jsonAssinaturaDigital);
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Dados retornados ao cliente: {jsonAssinaturaDigital}");
                                                
                    }
                }
                continuaCountDownTime = false;
                 if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Setting GerenciarServidorNamedPipes.continuaCountDownTime to: {continuaCountDownTime}");
                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectando...");
                server.Disconnect();
                if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectado...");

            }
            catch (Exception ex)
            {
                // Cleared here too, so a failed reply still releases the waiting pipe task.
                continuaCountDownTime = false;
                BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
                if (server.IsConnected)
                {
                    try
                    {
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectando...");
                        server.Disconnect();
                        if (BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLLGlobal.LOG.Info($" Classe:  GerenciarServidorNamedPipes() --> Desconectado...");
                    }
                    catch (Exception)
                    { }
                }
            }

        }

        /// <summary>
        /// Send and receive data that are strings
        /// </summary>
        private class StreamString
        {
            private Stream ioStream;
            private UTF8Encoding streamEncoding;

            public StreamString(Stream ioStream)
            {
                this.ioStream = ioStream;
                streamEncoding = new UTF8Encoding();
            }
            
            /// <summary>
            /// Reads chunks of up to 100000 bytes into a growing buffer and returns as soon as the
            /// text so far forms complete JSON. If the stream ends first, any partial data is
            /// dropped and an empty string is returned.
            /// </summary>
            public string ReadString()
            {
                try
                {
                    MemoryStream objRecebidos = new MemoryStream();
                    while (true)
                    {
                        byte[] bytLidos = new byte[100000];
                        int quantidadeBytesRead = ioStream.Read(bytLidos, 0, bytLidos.Length);
                        if (quantidadeBytesRead == 0)
                            break;

                        // A requisição pode chegar em mais de uma leitura: junta os bytes até o JSON fechar
                        objRecebidos.Write(bytLidos, 0, quantidadeBytesRead);
                        // Decoding the whole buffer each time, rather than each chunk, keeps a
                        // multi-byte UTF-8 character split across two reads intact once its
                        // remaining bytes arrive.
                        string strRecebido = System.Text.Encoding.UTF8.GetString(objRecebidos.ToArray());
                        if (IsJsonCompleto(strRecebido))
                            return strRecebido;
                    }
                }
                catch(Exception ex)
                {
                    BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
                }


                return "";
            }

            /// <summary>
            /// True quando as chaves e colchetes abertos fora de strings já se fecharam (ou o texto não abre nenhum).
            /// </summary>
            private static bool IsJsonCompleto(string strTexto)
            {
                // Tracks nesting depth outside quoted strings, skipping the character after a
                // backslash inside a string. For {"a":"}"} the brace inside quotes is ignored, and
                // the final } brings the depth back to 0, so the result is true.
                int intProfundidade = 0;
                bool blnString = false, blnEscape = false;
                foreach (char c in strTexto)
                {
                    if (blnEscape) blnEscape = false;
                    else if (blnString) { if (c == '\\') blnEscape = true; else if (c == '"') blnString = false; }
                    else if (c == '"') blnString = true;
                    else if (c == '{' || c == '[') intProfundidade++;
                    else if ((c == '}' || c == ']') && --intProfundidade == 0) return true;
                }
                return intProfundidade == 0 && !blnString;
            }

            /// <summary>
            /// Sends the raw UTF-8 bytes with no length prefix or terminator. It returns the number
            /// of bytes written, or 0 after logging a failure.
            /// </summary>
            public int WriteString(string outString)
            {

                int quantidadeBytesEscritos = 0 ;

                try
                {
                    byte[] outBytes = System.Text.Encoding.UTF8.GetBytes(outString);
                    server.Write(outBytes, 0, outBytes.Length);
                    ioStream.Flush();
                    quantidadeBytesEscritos = outBytes.Length;
                }
                catch(Exception ex)
                {
                    BLLGlobal.LOG.Error($" Classe:  GerenciarServidorNamedPipes() -->  {ex.Message}");
                }

                return quantidadeBytesEscritos;
            }
        }
    }
}
