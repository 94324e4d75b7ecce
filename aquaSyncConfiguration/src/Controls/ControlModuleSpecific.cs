/*
 * Defines a DevExpress user control that adds no members or layout beyond its base.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Controls
{
    public class ControlModuleSpecific : XtraUserControl
    {
        public ControlModuleSpecific()
        {
        }
    }
}
