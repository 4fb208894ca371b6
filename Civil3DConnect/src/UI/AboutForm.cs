using System.Windows.Forms;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.UI
{
    /// <summary>
    /// The About box: the connector's version and the versions Quadri reports.
    /// </summary>
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            m_lblConnectorVersion.Text = "Quadri Connector for Civil 3D " + typeof(AboutForm).Assembly.GetName().Version;
            m_lblQuadriVersion.Text = new QuadriVersionProvider().Version().Trim();
        }
    }
}
