/*
 * A form that takes a numeric ticket and an issuance password and starts a certificate
 * installation, either the A1 flow or, in A3 mode, a flow tied to a smartcard or token key storage
 * provider. In A3 mode, loading the form calls fillA3Providers. That method gathers three things:
 * the card readers and whether each holds a card (through winscard), the provider rules in
 * providers.json, and the CNG key storage providers installed on the machine (through ncrypt).
 * addProviders matches these and fills the combo box plus three dictionaries keyed by the same
 * display text. btnInstalar_Click later reads those dictionaries to build the A3 installation
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Text.Json;

namespace VIDaaS_Desktop
{
    /// <summary>
    /// Designer-style form. The constructor arguments must be set before Load runs, because Load
    /// decides between A1 and A3 mode from them.
    /// </summary>
    public class frmTicket : Form
    {
        /// <summary>
        /// One entry of providers.json. providerName is matched as a prefix of a CNG provider name.
        /// tags is a comma-separated list of substrings searched for in reader names. providerText
        /// becomes the combo text and dictionary key. providerCapiName and capi are passed
        /// unchanged to the A3 dialog.
        /// </summary>
        public class Provider
        {
            public string providerName { get; set; }
            public string providerText { get; set; }
            public string tags { get; set; }
            public string providerCapiName { get; set; }
            public bool capi { get; set; }
        }
        /// <summary>
        /// Deserialized with default JsonSerializer options, so property names must match the JSON
        /// keys exactly, including case.
        /// </summary>
        public class Root
        { 
            public List<Provider> providers { get; set; }
        }

        /// <summary>
        /// Passed in by the caller and forwarded to the installation dialogs. Load also treats it
        /// as a flag: a non-empty value means the form should be repositioned.
        /// </summary>
        Rectangle workingArea;
        /// <summary>
        /// True selects the token/smartcard flow; false selects the A1 flow.
        /// </summary>
        Boolean A3;

        private PictureBox pbLogo;
        private Button btnVoltar;
        private Button btnInstalar;
        private Label label1;
        private TextBox txtTicket;
        private TextBox txtSenha;
        private Label label2;
        private CheckBox chkKeychain;
        private Label lblA3;
        private ComboBox cboA3;
        private CheckBox chkA3todos;
        private Button btnDuvidas;
        private System.ComponentModel.IContainer components = null;

        public frmTicket(Rectangle workingArea, Boolean A3)
        {
            this.workingArea = workingArea;
            this.A3 = A3;
            InitializeComponent();
        }

        /// <summary>
        /// Positions the form, sets which controls are visible for the mode, and in A3 mode closes
        /// the form at once if no provider matched. Any exception is logged (when full logging is
        /// on) and shown to the user instead of escaping Load.
        /// </summary>
        private void frmTicket_Load(object sender, EventArgs e)
        {
            try
            {
                // The caller's rectangle is replaced by the working area of the screen the form is
                // on, so the position follows that monitor.
                if (workingArea != Rectangle.Empty)
                {
                    workingArea = Screen.GetWorkingArea(this);
                    // The form is kept flush with the bottom and set back from the right edge by
                    // 1.15 times its width. For example, with width 372, height 548 and a working
                    // area ending at 1920 by 1040: x = 1920 - 427 = 1493, y = 1040 - 548 = 492.
                    this.Location = new Point((workingArea.Right - (int)(this.Size.Width * 1.15)), (workingArea.Bottom - this.Size.Height));
                }

                if (A3)
                {
                    cboA3.Visible = true;
                    lblA3.Visible= true;
                    chkA3todos.Visible = false;
                    chkKeychain.Visible = false;

                    fillA3Providers();
                    // No matching provider means there is nothing the user could pick, so the form
                    // warns and closes from inside Load.
                    if (dictProviders.Count==0)
                    {
                        MessageBox.Show("Nenhum token/smartcard encontrado!", "Verifique se o dispositivo está conectado e tente novamente!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.Close();
                    }
                } else
                {
                    cboA3.Visible = false;
                    lblA3.Visible = false;
                    chkA3todos.Visible = false;
                    chkKeychain.Visible = false;
                }

                // Trace lines are written only when the global full-log setting is exactly "Y".
                if (BLL.BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLL.BLLGlobal.LOG.Info(" Formulário: frmTicket || Método: frmTicket_Load");

            }
            catch (Exception ex)
            {
                if (BLL.BLLGlobal.Instance.GravaLogCompleto.Equals("Y")) BLL.BLLGlobal.LOG.Info(" Formulário: frmTicket || Método:  frmTicket_Load() -->  " + ex.Message);
                MsgBox.Show(ex.Message, "Erro", MsgBox.Buttons.OK, MsgBox.Icon.Error, MsgBox.AnimateStyle.FadeIn, this.Location);
            }
        }

        /// <summary>
        /// These three dictionaries are filled together in addProviders under the same combo text
        /// key, so they always share keys. If two providers produce the same text, Add throws
        /// ArgumentException.
        /// </summary>
        readonly Dictionary<string, string> dictProviders = new Dictionary<string, string>();
        readonly Dictionary<string, string> dictCapiProviders = new Dictionary<string, string>();
        readonly Dictionary<string, bool>   dictCapi = new Dictionary<string, bool>();

        /// <summary>
        /// Rebuilds the provider list from scratch each time it is called. A failure while reading
        /// the readers is only printed, which leaves readers null, and then no provider is added.
        /// providers.json is read relative to the current directory; if the file is missing, the
        /// read exception propagates to the caller.
        /// </summary>
        void fillA3Providers()
        {
            cboA3.Items.Clear();
            dictProviders.Clear();
            dictCapiProviders.Clear();
            dictCapi.Clear();

            List<ReaderInfo> readers = null;
            bool cartaoPresente = false;

            try
            {
                readers = GetReadersWithCardStatus();
                if (readers.Count == 0)
                {
                    Debug.WriteLine("Nenhuma leitora de smartcard encontrada.");
                }
                else
                {
                    foreach (ReaderInfo r in readers)
                    {
                        Debug.WriteLine("Leitora: " + r.Name);
                        Debug.WriteLine("  Cartão inserido: " + (r.CardPresent ? "Sim" : "Não"));
                        if (r.CardPresent)
                            cartaoPresente = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Erro: " + ex.Message);
            }

            //Read Json

            string jsonString = File.ReadAllText("providers.json");

            Root root = JsonSerializer.Deserialize<Root>(jsonString);
            // Providers are considered only when the JSON has a list and at least one reader
            // exists.
            if (root?.providers != null && readers!=null && readers.Count>0)
            {
                addProviders(root, readers, false);

                // The first pass requires a reader with a card whose name contains one of the
                // provider's tags. If that pass finds nothing while some card is present, the
                // forced pass accepts any provider whose name prefix matches. Because the forced
                // pass runs only when the first added nothing, the two passes cannot insert the
                // same key twice.
                if (dictProviders.Count==0 && cartaoPresente)
                {
                    addProviders(root, readers, true);
                }
            }
            else
            {
                Debug.WriteLine("JSON providers.json nao encontrado");
            }
        }

        void addProviders(Root root, List<ReaderInfo> readers, bool force)
        {
            List<string> names = ListCngProviders();

            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i]; //Microsoft Smart Card Key Storage Provider
                string text = name;
                string capi = "";
                bool isCapi = false;

                bool encontrado=false;

                if(chkA3todos.Checked)
                    encontrado = true;
                else
                {
                    foreach (Provider provider in root.providers)
                    {
                        if (name.StartsWith(provider.providerName))
                        {
                            if (force)
                            {
                                encontrado = true;
                                text = provider.providerText;
                                capi = provider.providerCapiName;
                                isCapi = provider.capi;
                                break;
                            }
                            else
                            {
                                // Tags are split on commas without trimming, so any spaces become
                                // part of the tag. Matching is case-insensitive: the tag "token"
                                // matches the reader "USB Token Reader 0" only while a card is
                                // present in it.
                                string[] tags = provider.tags.Split(',');
                                foreach (string tag in tags)
                                {
                                    foreach (ReaderInfo r in readers)
                                    {
                                        if (r.CardPresent && r.Name.ToLower().Contains(tag.ToLower()))
                                        {
                                            encontrado = true;
                                            text = provider.providerText;
                                            capi = provider.providerCapiName;
                                            isCapi = provider.capi;
                                            break;
                                        }
                                    }
                                    if (encontrado)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Without this break, a later rule with the same prefix could overwrite
                        // the text and CAPI values already chosen.
                        if (encontrado)
                        {
                            break;
                        }
                    }
                }

                if (encontrado)
                {

                    cboA3.Items.Add(text);
                    dictProviders.Add(text, name);
                    dictCapiProviders.Add(text, capi);
                    dictCapi.Add(text, isCapi);
                }
            }
            // A single entry is selected automatically. With several entries none is selected, so
            // the user must choose, since btnInstalar rejects index -1.
            if (dictProviders.Count==1)
            {
                cboA3.SelectedIndex = 0;
            }
            else if(dictProviders.Count>1)
            {
                cboA3.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Mirrors the native provider-name record of two string pointers. Its marshaled size is
        /// the stride used to walk the returned array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NCryptProviderName
        {
            public IntPtr pszName;
            public IntPtr pszComment;
        }

        /// <summary>
        /// On success, ncrypt allocates the array and the strings it points to. That memory must go
        /// back through NCryptFreeBuffer.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptEnumStorageProviders(
            out int providerCount,
            out IntPtr providerList, // retorna um ponteiro que precisa ser liberado
            int flags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFreeBuffer(IntPtr buffer);

        /// <summary>
        /// Throws CryptographicException on any nonzero status. Each name is copied into a managed
        /// string before the finally block frees the native buffer. For example, with a 16-byte
        /// record on 64-bit, entry 2 is read at buffer + 32.
        /// </summary>
        private static List<string> ListCngProviders()
        {
            var list = new List<string>();

            int count;
            IntPtr buffer;
            int result = NCryptEnumStorageProviders(out count, out buffer, 0);
            if (result != 0)
                throw new CryptographicException($"Erro ao enumerar provedores CNG: {result}");

            try
            {
                int structSize = Marshal.SizeOf(typeof(NCryptProviderName));
                for (int i = 0; i < count; i++)
                {
                    // 64-bit address arithmetic keeps the offset correct in both 32-bit and 64-bit
                    // processes.
                    IntPtr itemPtr = new IntPtr(buffer.ToInt64() + (i * structSize));
                    var prov = Marshal.PtrToStructure<NCryptProviderName>(itemPtr);
                    if (prov.pszName != IntPtr.Zero)
                    {
                        string name = Marshal.PtrToStringUni(prov.pszName);
                        Debug.WriteLine("Provedor detectado: " + name);
                        list.Add(name);
                    }
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero) NCryptFreeBuffer(buffer);
            }

            return list;
        }

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                BLL.BLLGlobal.LOG.Error(" Formulário: frmTicket || Método:  frmTicket_Click(object sender, EventArgs e) -->  " + ex.Message);
                MsgBox.Show(ex.Message, "Erro", MsgBox.Buttons.OK, MsgBox.Icon.Error, MsgBox.AnimateStyle.FadeIn, this.Location);
            }
        }

        private void chkA3todos_CheckedChanged(object sender, EventArgs e)
        {
            fillA3Providers();
        }

        /// <summary>
        /// The ticket and password must each be at least 6 characters, and A3 mode also needs a
        /// combo selection. The dictionaries are then indexed by the selected text, which is always
        /// a key because both were added together.
        /// </summary>
        private void btnInstalar_Click(object sender, EventArgs e)
        {
            if (txtTicket.Text.Length < 6 || txtSenha.Text.Length < 6 || (A3 && cboA3.SelectedIndex==-1))
            {
                MessageBox.Show("Campos inválidos", "Revise os campos e tente novamente", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (A3)
            {
                string provider = dictProviders[cboA3.SelectedItem.ToString()];
                string capi = dictCapiProviders[cboA3.SelectedItem.ToString()];
                bool isCapi = dictCapi[cboA3.SelectedItem.ToString()];

                // The dialog runs modally. This form closes only when the dialog reports success;
                // otherwise it stays open so the fields can be corrected and retried.
                frmInstalarCertificadoA3 frmInstalarCertificadoA3 = new frmInstalarCertificadoA3(workingArea, txtTicket.Text, txtSenha.Text, provider, capi, isCapi);
                frmInstalarCertificadoA3.ShowDialog();
                frmInstalarCertificadoA3.Dispose();
                if (frmInstalarCertificadoA3.success)
                {
                    try
                    {
                        frmInstalarCertificadoA3.Close();
                    }
                    catch (Exception)
                    { 

                    }
                    frmInstalarCertificadoA3 = null;
                    this.Close();
                }
            }
            else
            {
                // The A1 flow passes the keychain checkbox, which starts checked and stays hidden,
                // so its default value is what gets passed.
                frmInstalarCertificadoA1 frmInstalarCertificado = new frmInstalarCertificadoA1(workingArea, txtTicket.Text, txtSenha.Text, chkKeychain.Checked);
                frmInstalarCertificado.ShowDialog();
                frmInstalarCertificado.Dispose();
                if (frmInstalarCertificado.success)
                {
                    try
                    {
                        frmInstalarCertificado.Close();
                    }
                    catch (Exception)
                    {

                    }
                    frmInstalarCertificado = null;
                    this.Close();
                }
            }
        }

        private void txtTicket_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace are let through so editing still works, while
            // every other non-digit key is swallowed.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void btnDuvidas_Click(object sender, EventArgs e)
        {
            // Shell execute is needed so the default browser opens the address; otherwise it would
            // be launched as an executable file.
            var psi = new ProcessStartInfo
            {
                FileName = "https://certificates.example/pages/certificado-em-nuvem",
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        //SCARD

        public class ReaderInfo
        {
            public string Name { get; set; }
            public bool CardPresent { get; set; }
        }

        #region PInvoke - winscard.dll
        /// <summary>
        /// Marshaled as Unicode so szReader goes as a wide string. rgbAtr must hold exactly 36
        /// bytes to match SizeConst.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SCARD_READERSTATE
        {
            public string szReader;
            public IntPtr pvUserData;
            public uint dwCurrentState;
            public uint dwEventState;
            public uint cbAtr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] rgbAtr;
        }

        const uint SCARD_SCOPE_USER = 0x00000000;
        const uint SCARD_SCOPE_SYSTEM = 0x00000002;

        const uint SCARD_STATE_EMPTY = 0x0010;
        /// <summary>
        /// This is the only state bit read back; a reader counts as holding a card when it is set.
        /// </summary>
        const uint SCARD_STATE_PRESENT = 0x0020;

        const uint SCARD_S_SUCCESS = 0x00000000;
        const uint INFINITE = 0xFFFFFFFF;

        [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
        static extern int SCardEstablishContext(
            uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
        static extern int SCardReleaseContext(IntPtr hContext);

        [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
        static extern int SCardListReaders(
            IntPtr hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders);

        [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
        static extern int SCardGetStatusChange(
            IntPtr hContext,
            uint dwTimeout,
            [In, Out] SCARD_READERSTATE[] rgReaderStates,
            uint cReaders);
        #endregion
        /// <summary>
        /// Uses a new user-scope context for each call, released in finally even when a step
        /// throws. Any nonzero status from a winscard call becomes an exception that carries the
        /// code in hex.
        /// </summary>
        public static List<ReaderInfo> GetReadersWithCardStatus()
        {
            var result = new List<ReaderInfo>();

            IntPtr hContext;

            int status = SCardEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out hContext);
            if (status != SCARD_S_SUCCESS) throw new Exception($"SCardEstablishContext falhou com código 0x{status:X8}");

            try
            {
                // 1. Ler o tamanho necessário
                int bufferSize = 0;
                // A null buffer makes this call report the needed length, counted in characters,
                // through bufferSize.
                status = SCardListReaders(hContext, null, null, ref bufferSize);
                if (status != SCARD_S_SUCCESS) throw new Exception($"SCardListReaders (1) falhou com código 0x{status:X8}");

                if (bufferSize == 0) return result;

                // 2. Ler realmente os nomes
                byte[] buffer = new byte[bufferSize * 2];
                // The buffer is twice the character count because each UTF-16 character takes two
                // bytes.
                status = SCardListReaders(hContext, null, buffer, ref bufferSize);
                if (status != SCARD_S_SUCCESS) throw new Exception($"SCardListReaders (2) falhou com código 0x{status:X8}");

                string allReaders = Encoding.Unicode.GetString(buffer);
                // Reader names come as one NUL-separated string ending in an extra NUL.
                // RemoveEmptyEntries drops the empty tails, so "R1\0R2\0\0" becomes R1 and R2.
                string[] readerNames = allReaders.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

                // 3. Montar array para SCardGetStatusChange
                SCARD_READERSTATE[] readerStates = new SCARD_READERSTATE[readerNames.Length];
                for (int i = 0; i < readerNames.Length; i++)
                {
                    readerStates[i].szReader = readerNames[i];
                    // A current state of zero and a timeout of zero make the status query report
                    // each reader's actual state right away instead of waiting for a change.
                    readerStates[i].dwCurrentState = 0;
                    readerStates[i].rgbAtr = new byte[36];
                }

                status = SCardGetStatusChange(hContext, 0, readerStates, (uint)readerStates.Length);
                if (status != SCARD_S_SUCCESS) throw new Exception($"SCardGetStatusChange falhou com código 0x{status:X8}");

                for (int i = 0; i < readerStates.Length; i++)
                {
                    bool inserted = (readerStates[i].dwEventState & SCARD_STATE_PRESENT) == SCARD_STATE_PRESENT;
                    result.Add(new ReaderInfo { Name = readerStates[i].szReader, CardPresent = inserted });
                }

                return result;
            }
            finally
            {
                // The release status is discarded, so a cleanup failure cannot hide an exception
                // already thrown.
                _ = SCardReleaseContext(hContext);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTicket));
            this.pbLogo = new PictureBox();
            this.btnVoltar = new Button();
            this.btnInstalar = new Button();
            this.label1 = new Label();
            this.txtTicket = new TextBox();
            this.txtSenha = new TextBox();
            this.label2 = new Label();
            this.chkKeychain = new CheckBox();
            this.lblA3 = new Label();
            this.cboA3 = new ComboBox();
            this.chkA3todos = new CheckBox();
            this.btnDuvidas = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.pbLogo.BackColor = Color.Transparent;
            this.pbLogo.Image = VIDaaS_Desktop.Properties.Resources.novovidaaslogo;
            this.pbLogo.Location = new Point(88, 60);
            this.pbLogo.Margin = new Padding(2);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(180, 55);
            this.pbLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbLogo.TabIndex = 17;
            this.pbLogo.TabStop = false;
            // 
            // btnVoltar
            // 
            this.btnVoltar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnVoltar.BackColor = Color.Transparent;
            this.btnVoltar.BackgroundImage = VIDaaS_Desktop.Properties.Resources.voltar1;
            this.btnVoltar.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnVoltar.FlatAppearance.BorderSize = 0;
            this.btnVoltar.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnVoltar.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnVoltar.FlatStyle = FlatStyle.Flat;
            this.btnVoltar.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnVoltar.ForeColor = SystemColors.ControlLightLight;
            this.btnVoltar.Location = new Point(12, 11);
            this.btnVoltar.Margin = new Padding(3, 2, 3, 2);
            this.btnVoltar.Name = "btnVoltar";
            this.btnVoltar.Size = new Size(107, 24);
            this.btnVoltar.TabIndex = 16;
            this.btnVoltar.UseVisualStyleBackColor = false;
            this.btnVoltar.Click += new EventHandler(this.btnVoltar_Click);
            // 
            // btnInstalar
            // 
            this.btnInstalar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnInstalar.BackColor = Color.White;
            this.btnInstalar.BackgroundImage = VIDaaS_Desktop.Properties.Resources.novoinstalarCertificado;
            this.btnInstalar.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnInstalar.FlatAppearance.BorderSize = 0;
            this.btnInstalar.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnInstalar.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnInstalar.FlatStyle = FlatStyle.Flat;
            this.btnInstalar.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnInstalar.ForeColor = SystemColors.ControlLightLight;
            this.btnInstalar.Location = new Point(20, 380);
            this.btnInstalar.Margin = new Padding(3, 2, 3, 2);
            this.btnInstalar.Name = "btnInstalar";
            this.btnInstalar.Size = new Size(321, 66);
            this.btnInstalar.TabIndex = 18;
            this.btnInstalar.UseVisualStyleBackColor = false;
            this.btnInstalar.Click += new EventHandler(this.btnInstalar_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(51, 194);
            this.label1.Name = "label1";
            this.label1.Size = new Size(111, 15);
            this.label1.TabIndex = 19;
            this.label1.Text = "Número do Ticket:";
            // 
            // txtTicket
            // 
            this.txtTicket.Location = new Point(51, 212);
            this.txtTicket.MaxLength = 20;
            this.txtTicket.Name = "txtTicket";
            this.txtTicket.Size = new Size(201, 23);
            this.txtTicket.TabIndex = 20;
            this.txtTicket.KeyPress += new KeyPressEventHandler(this.txtTicket_KeyPress);
            // 
            // txtSenha
            // 
            this.txtSenha.Location = new Point(51, 261);
            this.txtSenha.Name = "txtSenha";
            this.txtSenha.PasswordChar = '*';
            this.txtSenha.Size = new Size(201, 23);
            this.txtSenha.TabIndex = 22;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.label2.Location = new Point(51, 243);
            this.label2.Name = "label2";
            this.label2.Size = new Size(107, 15);
            this.label2.TabIndex = 21;
            this.label2.Text = "Senha de Emissão:";
            // 
            // chkKeychain
            // 
            this.chkKeychain.AutoSize = true;
            this.chkKeychain.Checked = true;
            this.chkKeychain.CheckState = CheckState.Checked;
            this.chkKeychain.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.chkKeychain.Location = new Point(51, 303);
            this.chkKeychain.Name = "chkKeychain";
            this.chkKeychain.Size = new Size(135, 19);
            this.chkKeychain.TabIndex = 23;
            this.chkKeychain.Text = "Instalar na keychian";
            this.chkKeychain.UseVisualStyleBackColor = true;
            // 
            // lblA3
            // 
            this.lblA3.AutoSize = true;
            this.lblA3.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.lblA3.Location = new Point(51, 146);
            this.lblA3.Name = "lblA3";
            this.lblA3.Size = new Size(161, 15);
            this.lblA3.TabIndex = 24;
            this.lblA3.Text = "Provedor Criptográfico (A3)";
            // 
            // cboA3
            // 
            this.cboA3.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboA3.FormattingEnabled = true;
            this.cboA3.Location = new Point(51, 164);
            this.cboA3.Name = "cboA3";
            this.cboA3.Size = new Size(201, 23);
            this.cboA3.TabIndex = 25;
            // 
            // chkA3todos
            // 
            this.chkA3todos.AutoSize = true;
            this.chkA3todos.Location = new Point(258, 166);
            this.chkA3todos.Name = "chkA3todos";
            this.chkA3todos.Size = new Size(57, 19);
            this.chkA3todos.TabIndex = 26;
            this.chkA3todos.Text = "Todos";
            this.chkA3todos.UseVisualStyleBackColor = true;
            this.chkA3todos.Visible = false;
            this.chkA3todos.CheckedChanged += new EventHandler(this.chkA3todos_CheckedChanged);
            // 
            // btnDuvidas
            // 
            this.btnDuvidas.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.btnDuvidas.BackColor = Color.Transparent;
            this.btnDuvidas.BackgroundImage = VIDaaS_Desktop.Properties.Resources.duvidas;
            this.btnDuvidas.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnDuvidas.FlatAppearance.BorderSize = 0;
            this.btnDuvidas.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnDuvidas.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnDuvidas.FlatStyle = FlatStyle.Flat;
            this.btnDuvidas.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnDuvidas.ForeColor = SystemColors.ControlLightLight;
            this.btnDuvidas.Location = new Point(20, 471);
            this.btnDuvidas.Margin = new Padding(3, 2, 3, 2);
            this.btnDuvidas.Name = "btnDuvidas";
            this.btnDuvidas.Size = new Size(112, 27);
            this.btnDuvidas.TabIndex = 27;
            this.btnDuvidas.UseVisualStyleBackColor = false;
            this.btnDuvidas.Click += new EventHandler(this.btnDuvidas_Click);
            // 
            // frmTicket
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.White;
            this.ClientSize = new Size(356, 509);
            this.Controls.Add(this.btnDuvidas);
            this.Controls.Add(this.chkA3todos);
            this.Controls.Add(this.cboA3);
            this.Controls.Add(this.lblA3);
            this.Controls.Add(this.chkKeychain);
            this.Controls.Add(this.txtSenha);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtTicket);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnInstalar);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.btnVoltar);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(381, 620);
            this.Name = "frmTicket";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Load += new EventHandler(this.frmTicket_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
