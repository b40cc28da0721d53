namespace VIDaaS_Desktop.Properties
{
    /// <summary>
    ///  A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///  Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VIDaaS_Desktop.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///  Overrides the current thread's CurrentUICulture property for all
        ///  resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static global::System.Drawing.Bitmap GetBitmap(string name)
        {
            object obj = ResourceManager.GetObject(name, resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap _0_2_vidaas => GetBitmap("0.2 vidaas");

        internal static global::System.Drawing.Bitmap _0_3_duvidas => GetBitmap("0.3 duvidas");

        internal static global::System.Drawing.Bitmap _1_1_vidaas_logo => GetBitmap("1.1 vidaas logo");

        internal static global::System.Drawing.Bitmap _1_2_headline_instalar_certificado => GetBitmap("1.2 headline instalar certificado");

        internal static global::System.Drawing.Bitmap _1_3_instalar_A1 => GetBitmap("1.3 instalar A1");

        internal static global::System.Drawing.Bitmap _1_3_instalar_A1_PC => GetBitmap("_1_3_instalar_A1_PC");

        internal static global::System.Drawing.Bitmap _1_4_instalar_nuvem => GetBitmap("1.4 instalar nuvem");

        internal static global::System.Drawing.Bitmap _2_1_vidaas_logo => GetBitmap("2.1 vidaas logo");

        internal static global::System.Drawing.Bitmap _2_2_heading_A1 => GetBitmap("2.2 heading A1");

        internal static global::System.Drawing.Bitmap _3_1_vidaas_logo => GetBitmap("3.1 vidaas logo");

        internal static global::System.Drawing.Bitmap _5_1_vidaas_logo => GetBitmap("5.1 vidaas logo");

        internal static global::System.Drawing.Bitmap aguarde => GetBitmap("aguarde");

        internal static global::System.Drawing.Bitmap blue_loading_gif_transparent => GetBitmap("blue-loading-gif-transparent");

        internal static global::System.Drawing.Bitmap certificado1 => GetBitmap("certificado1");

        internal static global::System.Drawing.Bitmap certificadoEmNuvem => GetBitmap("certificadoEmNuvem");

        internal static global::System.Drawing.Bitmap Chip_icon => GetBitmap("Chip_icon");

        internal static global::System.Drawing.Bitmap Close_Button => GetBitmap("Close_Button");

        internal static global::System.Drawing.Bitmap duvidas => GetBitmap("duvidas");

        internal static global::System.Drawing.Bitmap emitirCertificado1 => GetBitmap("emitirCertificado1");

        internal static global::System.Drawing.Bitmap _validoA1 => GetBitmap("_validoA1");

        internal static global::System.Drawing.Bitmap validoA3 => GetBitmap("validoA3");

        internal static global::System.Drawing.Bitmap emitirCertificadoA1 => GetBitmap("emitirCertificadoA1");

        internal static global::System.Drawing.Bitmap emitirCertificadoA3 => GetBitmap("emitirCertificadoA3");

        internal static global::System.Drawing.Bitmap error => GetBitmap("error");

        internal static global::System.Drawing.Bitmap exclamation => GetBitmap("exclamation");

        internal static global::System.Drawing.Bitmap info => GetBitmap("info");

        internal static global::System.Drawing.Bitmap instalarcertificado => GetBitmap("instalarcertificado");

        internal static global::System.Drawing.Bitmap logo => GetBitmap("logo");

        internal static global::System.Drawing.Bitmap meuscertificados => GetBitmap("meuscertificados");

        internal static global::System.Drawing.Bitmap novoinstalarCertificado => GetBitmap("novoinstalarCertificado");

        internal static global::System.Drawing.Bitmap novomeusCertificados => GetBitmap("novomeusCertificados");

        internal static global::System.Drawing.Bitmap novotestarConexao => GetBitmap("novotestarConexao");

        internal static global::System.Drawing.Bitmap novovidaaslogo => GetBitmap("novovidaaslogo");

        internal static global::System.Drawing.Bitmap ok => GetBitmap("ok");

        internal static global::System.Drawing.Bitmap question => GetBitmap("question");

        internal static global::System.Drawing.Bitmap redball => GetBitmap("redball");

        internal static global::System.Drawing.Bitmap settings => GetBitmap("settings");

        internal static global::System.Drawing.Bitmap spinner_loading => GetBitmap("spinner_loading");

        internal static global::System.Drawing.Bitmap sucess => GetBitmap("sucess");

        internal static global::System.Drawing.Bitmap validico => GetBitmap("validico");

        internal static global::System.Drawing.Bitmap voltar => GetBitmap("voltar");

        internal static global::System.Drawing.Bitmap voltar1 => GetBitmap("voltar1");

        internal static global::System.Drawing.Bitmap warning => GetBitmap("warning");
    }
}
