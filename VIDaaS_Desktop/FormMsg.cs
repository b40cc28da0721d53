/*
 * Dialog that shows text in a large scrolling multiline box through MsgValue and closes when its
 * single button is clicked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VIDaaS_Desktop
{
    public partial class FormMsg : Form
    {
        /// <summary>
        /// Keeps the designer from writing this property's value into InitializeComponent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MsgValue { get => textBox1.Text; set => textBox1.Text = value; }
        public FormMsg()
        {
            InitializeComponent();

        }
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
