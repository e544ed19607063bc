using System.ComponentModel;
using System.Windows.Forms;

namespace PS_VelraRen
{
    public partial class frmProceso : Form
    {
        public frmProceso()
        {
            InitializeComponent();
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
