using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace VIDaaS.Tests.Helpers
{
    /// <summary>
    /// Mostra uma janela na única thread de interface dos testes (o Mono liga o contexto de sincronização das janelas à
    /// primeira thread que as cria). Toda outra janela que abrir (caixas de mensagem, diálogos) é anotada com os seus
    /// textos e fechada depois de dblEsperaSegundos: nenhum teste fica preso numa janela modal.
    /// </summary>
    public class InterfaceTeste
    {
        /// <summary>
        /// One invoker for the whole process. It marks the UI thread and is set only once its
        /// handle exists.
        /// </summary>
        private static Control objInvocador;
        /// <summary>
        /// Only the most recently constructed instance has its extra windows closed by the timer.
        /// </summary>
        private static InterfaceTeste objAtual;

        private readonly List<string> lstJanelas = new List<string>();
        /// <summary>
        /// Records when each extra window was first seen. A window is closed only after it has been
        /// seen for dblEsperaSegundos.
        /// </summary>
        private readonly Dictionary<Form, DateTime> dicVistas = new Dictionary<Form, DateTime>();
        private readonly ManualResetEvent objMostrada = new ManualResetEvent(false);
        private readonly ManualResetEvent objFechada = new ManualResetEvent(false);
        private readonly double dblEsperaSegundos;
        public Form Janela { get; private set; }

        private static void IniciarThreadInterface()
        {
            if (objInvocador != null)
                return;
            // As configurações são lidas primeiro fora da thread de interface, como o programa as lê no início (Main).
            _ = global::BLL.BLLGlobal.Instance;
            var objPronta = new ManualResetEvent(false);
            var objThread = new Thread(() =>
            {
                var objControle = new Control();
                // Forcing the handle lets other threads BeginInvoke on this control.
                objControle.CreateControl();
                // A WinForms timer also ticks inside a modal loop, so a message box shown from the
                // window still gets closed.
                var tmr = new System.Windows.Forms.Timer() { Interval = 100 };
                tmr.Tick += (s, e) => objAtual?.FecharOutrasJanelas();
                tmr.Start();
                // Published before Set, so the waiting constructor never reads null.
                objInvocador = objControle;
                objPronta.Set();
                Application.Run();
            }) { IsBackground = true };
            // WinForms windows and dialogs need an STA thread.
            objThread.SetApartmentState(ApartmentState.STA);
            objThread.Start();
            objPronta.WaitOne();
        }

        public InterfaceTeste(Func<Form> criar, double dblEsperaSegundos = 0.4)
        {
            this.dblEsperaSegundos = dblEsperaSegundos;
            // The lock keeps two tests from starting two UI threads.
            lock (typeof(InterfaceTeste))
                IniciarThreadInterface();
            objAtual = this;
            objInvocador.BeginInvoke(new Action(() =>
            {
                Janela = criar();
                Janela.Shown += (s, e) => objMostrada.Set();
                Janela.FormClosed += (s, e) => objFechada.Set();
                Janela.Show();
            }));
            // Returns on Shown or FormClosed, so a window that closes itself during loading also
            // releases the wait. After 30 s it returns anyway.
            WaitHandle.WaitAny(new WaitHandle[] { objMostrada, objFechada }, 30000);
        }

        private void FecharOutrasJanelas()
        {
            // ToList copies OpenForms first, because Close changes that collection while it is
            // being enumerated.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Janela && f.Visible).ToList())
            {
                if (!dicVistas.ContainsKey(f))
                    dicVistas[f] = DateTime.Now;
                else if ((DateTime.Now - dicVistas[f]).TotalSeconds >= dblEsperaSegundos)
                {
                    // The description is taken before Close, while the fields and controls still
                    // hold their text.
                    lock (lstJanelas) lstJanelas.Add(Descrever(f));
                    f.Close();
                }
            }
        }

        /// <summary>Chama a ação na thread da janela sem esperar (a ação pode abrir uma janela modal).</summary>
        public void Acionar(Action<Form> acao)
        {
            Janela.BeginInvoke(new Action(() => acao(Janela)));
        }

        public List<string> Janelas()
        {
            lock (lstJanelas) return lstJanelas.ToList();
        }

        public static bool Esperar(Func<bool> condicao, int intSegundos = 60)
        {
            // Polls every 100 ms. One last check after the deadline still counts a condition that
            // has just become true.
            for (DateTime dtFim = DateTime.Now.AddSeconds(intSegundos); DateTime.Now < dtFim; Thread.Sleep(100))
                if (condicao()) return true;
            return condicao();
        }

        /// <summary>Espera a janela fechar (fecha-a antes, quando fecharJanela) e devolve as janelas anotadas.</summary>
        public List<string> Encerrar(bool fecharJanela = true, int intSegundos = 60)
        {
            // Close is queued to the UI thread. With fecharJanela false, the window must close by
            // itself.
            if (fecharJanela && !objFechada.WaitOne(0))
                objInvocador.BeginInvoke(new Action(() => Janela.Close()));
            if (!objFechada.WaitOne(intSegundos * 1000))
                throw new TimeoutException("A janela " + Janela?.GetType().Name + " não fechou.");
            return Janelas();
        }

        /// <summary>Tipo, título e textos da janela: os dos controles e os campos de texto da própria classe (a caixa de mensagem desenha o seu).</summary>
        private static string Descrever(Form f)
        {
            var lstTextos = new List<string>() { f.GetType().Name, f.Text };
            // Stops before Form, so only fields declared by the window's own classes are read.
            for (Type t = f.GetType(); t != typeof(Form); t = t.BaseType)
                lstTextos.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(c => c.FieldType == typeof(string)).Select(c => (string)c.GetValue(f)));
            lstTextos.AddRange(Textos(f.Controls));
            return string.Join(" | ", lstTextos.Where(x => !string.IsNullOrEmpty(x)));
        }

        private static IEnumerable<string> Textos(Control.ControlCollection controles)
        {
            foreach (Control c in controles)
            {
                yield return c.Text;
                foreach (string s in Textos(c.Controls)) yield return s;
            }
        }
    }
}
