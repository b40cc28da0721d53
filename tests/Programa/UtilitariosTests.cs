/*
 * Tests two desktop helpers: a message form shows its text and closes from its button, and
 * rounding a button clips its region at the corners.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VIDaaS.Tests.Helpers;
using VIDaaS_Desktop;
using Xunit;

namespace VIDaaS.Tests.Programa
{
    public class UtilitariosTests
    {
        [Fact]
        public void FormMsg_mostra_a_mensagem_e_Fechar_fecha()
        {
            var ui = new InterfaceTeste(() => new FormMsg() { MsgValue = "linha 1\r\nlinha 2" });
            // The text box is private, so reflection reads it from the open window.
            Assert.Equal("linha 1\r\nlinha 2", ((TextBox)typeof(FormMsg).GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui.Janela)).Text);

            ui.Acionar(f => ((Button)typeof(FormMsg).GetField("button1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).PerformClick());
            ui.Encerrar(false, 10);
        }

        [Fact]
        public void ArredondarButton_corta_os_cantos_da_regiao_do_botao()
        {
            var btn = new Button() { Size = new Size(120, 40) };

            new ArredondarButton().ArredondaCantosButton(btn, 20);

            // On a 120x40 button rounded with 20, points near opposite corners fall outside the
            // region.
            Assert.False(btn.Region.IsVisible(1, 1));
            Assert.False(btn.Region.IsVisible(118, 38));
            // The centre and top-edge middle stay inside, so only corners are cut.
            Assert.True(btn.Region.IsVisible(60, 20));
            Assert.True(btn.Region.IsVisible(60, 1));
        }
    }
}
