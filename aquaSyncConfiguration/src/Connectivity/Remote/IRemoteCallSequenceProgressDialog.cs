/*
 * Contract for a disposable modal dialog that shows a remote call sequence's progress, with
 * settable description text.
 */
using System;
using System.Windows.Forms;
namespace aquaSyncConfiguration.Connectivity.Remote
{
    public interface IRemoteCallSequenceProgressDialog : IDisposable
    {
        DialogResult ShowDialog();
        bool RemoteCallFinished { set; }
        void SetDescription(string _str);
    }
}
