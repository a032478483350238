/*
 * Each button hands its job to Executar, which disables all three buttons and runs the job on a
 * background thread. Any exception is logged through DB_Util.gravalog. The thread then reloads the
 * returned-products list itself and posts back to the UI thread to rebind the grid and re-enable
 * the buttons. gravalog can be called from any thread; off the UI thread it reposts itself with
 * BeginInvoke. On load, the form creates indexes and fills the grid once.
 */
using SincronizadorImendes.DAL;
using System;
using System.Threading;
using System.Windows.Forms;

namespace SincronizadorImendes
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // InitializeComponent must run first, because it sets Text and this line appends the
            // version to it.
            Text += " " + AppVersion.Version;
        }

        public void gravalog(string linha)
        {
            // A call from a worker thread is queued to the UI thread and returns at once, so the
            // caller never waits for the line to appear.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(gravalog), linha);
                return;
            }
            lstLog.Items.Add(linha);
            // Scrolls so that the newest line stays visible.
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            TSLIMENDES_DAL.criar_indices();
            dgvDevolvidos.DataSource = FUNC_DAL.lista_devolvidos();
        }

        private void btnSincronizar_Click(object sender, EventArgs e)
        {
            Executar(Sincronizar);
        }

        private void btnRequisitarTodos_Click(object sender, EventArgs e)
        {
            // Both steps run in sequence on the same worker thread, so Sincronizar starts only
            // after req_todos returns.
            Executar(() =>
            {
                TSLIMENDES_DAL.req_todos();
                Sincronizar();
            });
        }

        private void btnRemoverDevolvidos_Click(object sender, EventArgs e)
        {
            Executar(FUNC_DAL.remove_devolvidos);
        }

        private void Sincronizar()
        {
            // These steps run in a fixed order. An exception in any step skips the steps after it
            // and is caught in Executar.
            TSLIMENDES_DAL.inserir_produtos();
            FUNC_DAL.imposto_produtos_imendes(0);
            FUNC_DAL.alterados_imendes();
            FUNC_DAL.imposto_produtos_imendes(9);
            TSLIMENDES_DAL.atualiza_tslc003();
        }

        private void Executar(Action tarefa)
        {
            // The buttons stay disabled until the final BeginInvoke, so a second click cannot
            // start an overlapping job; the tests' Clicar waits on Enabled for the same reason.
            HabilitarBotoes(false);
            new Thread(() =>
            {
                try
                {
                    tarefa();
                }
                catch (Exception ex)
                {
                    DB_Util.gravalog("Erro: " + ex.Message);
                }
                // Runs after a failure too, and runs off the UI thread; only the grid assignment
                // is marshalled back.
                var devolvidos = FUNC_DAL.lista_devolvidos();
                BeginInvoke(new Action(() =>
                {
                    dgvDevolvidos.DataSource = devolvidos;
                    HabilitarBotoes(true);
                }));
            }) { IsBackground = true }.Start();
        }

        private void HabilitarBotoes(bool habilitar)
        {
            btnSincronizar.Enabled = habilitar;
            btnRequisitarTodos.Enabled = habilitar;
            btnRemoverDevolvidos.Enabled = habilitar;
        }
    }
}
