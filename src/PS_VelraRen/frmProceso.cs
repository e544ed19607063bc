using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace PS_VelraRen
{
    public partial class frmProceso : Form
    {
        // Se toma antes de que el Form instale el suyo; ShowDialog lo devuelve al hilo que llamó, porque bajo Mono
        // las llamadas a PSServicioMP que siguen en ese hilo esperan para siempre un contexto que ya nadie atiende.
        private readonly SynchronizationContext contextoAnterior = SynchronizationContext.Current;

        public frmProceso()
        {
            InitializeComponent();
        }

        public new DialogResult ShowDialog()
        {
            DialogResult resultado = base.ShowDialog();
            SynchronizationContext.SetSynchronizationContext(contextoAnterior);
            return resultado;
        }

        private void frmProceso_Shown(object sender, System.EventArgs e)
        {
            bgwProceso.RunWorkerAsync();
        }

        private void bgwProceso_DoWork(object sender, DoWorkEventArgs e)
        {
            VelraRen.accion();
        }

        private void bgwProceso_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }
    }
}
