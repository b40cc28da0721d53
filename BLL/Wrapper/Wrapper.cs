using System;
using System.Runtime.InteropServices;

namespace BLL.Wrapper
{
    /// <summary>
    /// Classe Wrapper. Declarações da crypt32.dll para gravar e ler as informações do provedor da chave privada no contexto do certificado.
    /// </summary>
    public class Wrapper
    {
        /// <summary>
        /// This is passed as dwPropId to read or write the CRYPT_KEY_PROV_INFO that links a
        /// certificate to its private key container.
        /// </summary>
        public const uint CERT_KEY_PROV_INFO_PROP_ID = 2;

        /// <summary>
        /// Field order and Unicode strings must match the native structure exactly, because it is
        /// marshalled by layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CRYPT_KEY_PROV_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ProvName;
            public uint ProvType;
            public uint Flags;
            public uint ProvParam;
            public IntPtr rgProvParam;
            public uint KeySpec;
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertSetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, uint dwFlags, IntPtr pvData);

        /// <summary>
        /// Call first with pvData set to IntPtr.Zero to get the required size in pcbData, then
        /// allocate that size and call again.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);
    }
}
