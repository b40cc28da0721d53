/*
 * Loads the program's appSettings once into a single shared object and owns the log4net logger
 * that the other classes write to. The first read of Instance copies the settings and sets the
 * Criptografia key and IV; every later read returns that same object, so settings changed
 * afterwards are not seen. TokenAcesso, DescricaoAplicacao and CodeVerifier are not read from
 * configuration but set while the program runs and read by other classes.
 */
using log4net;
using System;
using System.Configuration;

namespace BLL
{
    /// <summary>
    /// Classe BLLGlobal. Guarda as configurações do programa (appSettings) e os valores obtidos durante a execução.
    /// </summary>
    public class BLLGlobal
    {
        public static readonly ILog LOG;
        private static BLLGlobal objInstance;

        /// <summary>
        /// A static constructor runs before any static member is touched, so LOG is ready even when
        /// a class logs before it has ever read Instance.
        /// </summary>
        static BLLGlobal()
        {
            log4net.Config.XmlConfigurator.Configure();
            LOG = LogManager.GetLogger(typeof(BLLGlobal));
        }

        public static BLLGlobal Instance
        {
            get
            {
                if (objInstance == null)
                {
                    var appSettings = ConfigurationManager.AppSettings;
                    objInstance = new BLLGlobal()
                    {
                        GravaLogCompleto = appSettings["GravaLogCompleto"] ?? "N",
                        UrlVidas = appSettings["UrlVidas"],
                        UrlTrustedServices = appSettings["UrlTrustedServices"],
                        UrlAtualizacao = appSettings["UrlAtualizacao"],
                        ClientId = appSettings["ClientId"],
                        ClientSecret = appSettings["ClientSecret"],
                        TempoEspera = Convert.ToInt64(appSettings["TempoEspera"] ?? "0"),
                        UrlEmissorAutenticacao = appSettings["UrlEmissorAutenticacao"],
                        UrlEmissorRA = appSettings["UrlEmissorRA"],
                        UrlEmissorRequisicao = appSettings["UrlEmissorRequisicao"],
                        UsuarioEmissor = appSettings["UsuarioEmissor"],
                        SenhaEmissor = appSettings["SenhaEmissor"]
                    };
                    // The IV is read only when a key is configured, and both must be valid Base64
                    // or Convert.FromBase64String throws here.
                    if (appSettings["ChaveCriptografia"] != null)
                    {
                        BLL.Criptografia.Criptografia.Key = Convert.FromBase64String(appSettings["ChaveCriptografia"]);
                        BLL.Criptografia.Criptografia.IV = Convert.FromBase64String(appSettings["VetorCriptografia"]);
                    }
                }
                return objInstance;
            }
        }

        public string GravaLogCompleto { get; set; }
        public string UrlVidas { get; set; }
        public string UrlTrustedServices { get; set; }
        public string UrlAtualizacao { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TokenAcesso { get; set; }
        public string DescricaoAplicacao { get; set; }
        public string CodeVerifier { get; set; }
        /// <summary>
        /// Used by the cloud signing form as the number of one-second polls, so it works out to
        /// roughly a wait in seconds.
        /// </summary>
        public long TempoEspera { get; set; }
        public string UrlEmissorAutenticacao { get; set; }
        public string UrlEmissorRA { get; set; }
        public string UrlEmissorRequisicao { get; set; }
        public string UsuarioEmissor { get; set; }
        public string SenhaEmissor { get; set; }
    }
}
