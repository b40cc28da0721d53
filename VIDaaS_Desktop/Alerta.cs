/*
 * A fixed alert dialog that shows a title, a description and an optional warning icon, and runs a
 * caller-supplied action when OK is clicked. Titulo, Descricao and tipo are copied into the
 * controls on Load, so they must be set before the form is shown.
 */
namespace VIDaaS_Desktop
{
    /// <summary>
    /// Janela de alerta: título, descrição e o botão OK, que chama getClickOk e fecha.
    /// </summary>
    public class Alerta : Form
    {
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public VIDaaSTipoAlerta tipo { get; set; }
        public Action getClickOk { get; set; }

        private PictureBox pbIcone;
        private Label lblTitulo;
        private Label lblDescricao;
        private Button btnOk;

        public Alerta()
        {
            InitializeComponent();
        }

        private void Alerta_Load(object sender, EventArgs e)
        {
            lblTitulo.Text = Titulo;
            lblDescricao.Text = Descricao;
            // Only the warning type gets an icon; any other value leaves the picture box empty.
            if (tipo == VIDaaSTipoAlerta.warning)
                pbIcone.Image = SystemIcons.Warning.ToBitmap();
            new ArredondarButton().ArredondaCantosButton(btnOk, 10);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The callback runs before Close, so it still sees the open form; with no callback OK
            // only closes.
            getClickOk?.Invoke();
            this.Close();
        }

        private void InitializeComponent()
        {
            this.pbIcone = new PictureBox();
            this.lblTitulo = new Label();
            this.lblDescricao = new Label();
            this.btnOk = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcone)).BeginInit();
            this.SuspendLayout();
            // 
            // pbIcone
            // 
            this.pbIcone.Location = new Point(20, 20);
            this.pbIcone.Size = new Size(32, 32);
            this.pbIcone.SizeMode = PictureBoxSizeMode.StretchImage;
            // 
            // lblTitulo
            // 
            this.lblTitulo.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            this.lblTitulo.Location = new Point(64, 20);
            this.lblTitulo.Size = new Size(360, 30);
            // 
            // lblDescricao
            // 
            this.lblDescricao.Font = new Font("Segoe UI", 10F);
            this.lblDescricao.Location = new Point(20, 64);
            this.lblDescricao.Size = new Size(404, 60);
            // 
            // btnOk
            // 
            this.btnOk.BackColor = Color.Chartreuse;
            this.btnOk.FlatStyle = FlatStyle.Flat;
            this.btnOk.Location = new Point(172, 136);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(100, 34);
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // Alerta
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(444, 186);
            this.Controls.Add(this.pbIcone);
            this.Controls.Add(this.lblTitulo);
            this.Controls.Add(this.lblDescricao);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "VIDaaS";
            this.Load += new EventHandler(this.Alerta_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcone)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
