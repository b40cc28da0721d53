// STAND-IN for the Valid Cryptographic Provider, which on Windows sends signature requests down the named pipe "VIDaaS":
// sends one INFONamedPipe JSON to the running program and prints its answer.
// Usage: ClientePipe <ACAONamedPipe 1|2|3> <Thumbprint> <ValorBase64> [HashAlgorithm] [SignatureFormat] [PaddingMethod]
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

if (args.Length < 3)
{
    Console.Error.WriteLine("uso: ClientePipe <acao 1|2|3> <thumbprint> <valorBase64> [hashAlgorithm] [signatureFormat] [paddingMethod]");
    return 2;
}

string strJson = JsonSerializer.Serialize(new
{
    ACAONamedPipe = int.Parse(args[0]),
    Thumbprint = args[1],
    ValorBase64 = args[2],
    HashAlgorithm = args.Length > 3 ? args[3] : null,
    SignatureFormat = args.Length > 4 ? args[4] : null,
    PaddingMethod = args.Length > 5 ? args[5] : null,
});

using var pipe = new NamedPipeClientStream(".", "VIDaaS", PipeDirection.InOut);
pipe.Connect(10000);
byte[] bytPedido = Encoding.UTF8.GetBytes(strJson);
pipe.Write(bytPedido, 0, bytPedido.Length);
pipe.Flush();

// The program answers once, then disconnects.
using var ms = new MemoryStream();
byte[] bytBuffer = new byte[100000];
int intLidos;
while ((intLidos = pipe.Read(bytBuffer, 0, bytBuffer.Length)) > 0)
    ms.Write(bytBuffer, 0, intLidos);
Console.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
return 0;
