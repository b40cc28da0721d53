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
            if (tipo == VIDaaSTipoAlerta.warning)
                pbIcone.Image = SystemIcons.Warning.ToBitmap();
            new ArredondarButton().ArredondaCantosButton(btnOk, 10);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            getClickOk?.Invoke();
            this.Close();
        }

        private void InitializeComponent()
        {
            this.pbIcone = new PictureBox() { Location = new Point(20, 20), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.StretchImage };
            this.lblTitulo = new Label() { Location = new Point(64, 20), Size = new Size(360, 30), Font = new Font("Segoe UI", 14F, FontStyle.Bold) };
            this.lblDescricao = new Label() { Location = new Point(20, 64), Size = new Size(404, 60), Font = new Font("Segoe UI", 10F) };
            this.btnOk = new Button() { Name = "btnOk", Text = "OK", Location = new Point(172, 136), Size = new Size(100, 34), BackColor = Color.Chartreuse, FlatStyle = FlatStyle.Flat };
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.Controls.AddRange(new Control[] { this.pbIcone, this.lblTitulo, this.lblDescricao, this.btnOk });
            this.BackColor = Color.White;
            this.ClientSize = new Size(444, 186);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "VIDaaS";
            this.Load += new EventHandler(this.Alerta_Load);
        }
    }
}
