namespace VIDaaS_Desktop
{
    partial class principal
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(principal));
            panel1 = new System.Windows.Forms.Panel();
            LB_Alerta = new System.Windows.Forms.Label();
            img_certificado = new System.Windows.Forms.PictureBox();
            rb_certificadoEmNuvem = new System.Windows.Forms.RadioButton();
            rb_certificadoA1 = new System.Windows.Forms.RadioButton();
            Bt_Continuar = new Button();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)img_certificado).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.DarkOliveGreen;
            panel1.Controls.Add(LB_Alerta);
            panel1.Controls.Add(img_certificado);
            panel1.Controls.Add(rb_certificadoEmNuvem);
            panel1.Controls.Add(rb_certificadoA1);
            panel1.Controls.Add(Bt_Continuar);
            panel1.Location = new System.Drawing.Point(50, 35);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(1598, 828);
            panel1.TabIndex = 1;
            panel1.Paint += panel1_Paint;
            // 
            // LB_Alerta
            // 
            LB_Alerta.AutoSize = true;
            LB_Alerta.Font = new System.Drawing.Font("Times New Roman", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            LB_Alerta.ForeColor = System.Drawing.Color.Chartreuse;
            LB_Alerta.Location = new System.Drawing.Point(5, 120);
            LB_Alerta.Name = "LB_Alerta";
            LB_Alerta.Size = new System.Drawing.Size(561, 73);
            LB_Alerta.TabIndex = 4;
            LB_Alerta.Text = "Defina o método de assinatura:";
            // 
            // img_certificado
            // 
            img_certificado.Image = Properties.Resources.emitirCertificado1;
            img_certificado.Location = new System.Drawing.Point(226, 240);
            img_certificado.Name = "img_certificado";
            img_certificado.Size = new System.Drawing.Size(1146, 496);
            img_certificado.SizeMode = PictureBoxSizeMode.StretchImage;
            img_certificado.TabIndex = 3;
            img_certificado.TabStop = false;
            // 
            // rb_certificadoEmNuvem
            // 
            rb_certificadoEmNuvem.AutoSize = true;
            rb_certificadoEmNuvem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            rb_certificadoEmNuvem.Location = new System.Drawing.Point(928, 200);
            rb_certificadoEmNuvem.Name = "rb_certificadoEmNuvem";
            rb_certificadoEmNuvem.Size = new System.Drawing.Size(328, 40);
            rb_certificadoEmNuvem.TabIndex = 1;
            rb_certificadoEmNuvem.TabStop = true;
            rb_certificadoEmNuvem.Text = "Assinar em Nuvem - A3";
            rb_certificadoEmNuvem.UseVisualStyleBackColor = true;
            rb_certificadoEmNuvem.CheckedChanged += rb_certificadoA3_CheckedChanged;
            // 
            // rb_certificadoA1
            // 
            rb_certificadoA1.AutoSize = true;
            rb_certificadoA1.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            rb_certificadoA1.Location = new System.Drawing.Point(553, 200);
            rb_certificadoA1.Name = "rb_certificadoA1";
            rb_certificadoA1.Size = new System.Drawing.Size(292, 40);
            rb_certificadoA1.TabIndex = 0;
            rb_certificadoA1.TabStop = true;
            rb_certificadoA1.Text = "Assinar no Desktop - A1";
            rb_certificadoA1.UseVisualStyleBackColor = true;
            rb_certificadoA1.CheckedChanged += rb_certificadoA1_CheckedChanged;
            // 
            // Bt_Continuar
            // 
            Bt_Continuar.BackColor = System.Drawing.Color.Chartreuse;
            Bt_Continuar.Cursor = System.Windows.Forms.Cursors.Hand;
            Bt_Continuar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Bt_Continuar.Font = new System.Drawing.Font("Times New Roman", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            Bt_Continuar.Location = new System.Drawing.Point(653, 768);
            Bt_Continuar.Name = "Bt_Continuar";
            Bt_Continuar.Size = new System.Drawing.Size(296, 51);
            Bt_Continuar.TabIndex = 2;
            Bt_Continuar.Text = "Continuar";
            Bt_Continuar.UseVisualStyleBackColor = true;
            Bt_Continuar.Click += Bt_Continuar_Click;
            // 
            // principal
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            ClientSize = new System.Drawing.Size(1701, 873);
            Controls.Add(panel1);
            Cursor = System.Windows.Forms.Cursors.Default;
            Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(2);
            Name = "principal";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "VIDaaS";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)img_certificado).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rb_certificadoEmNuvem;
        private System.Windows.Forms.RadioButton rb_certificadoA1;
        private System.Windows.Forms.PictureBox img_certificado;
        private System.Windows.Forms.Label LB_Alerta;
        private System.Windows.Forms.Button Bt_Continuar;
    }
}
