/*
 * Pairs one widget with its loaded data for sending as one piece.
 */
using System;
using aqua.DashboardNG.Widget.Data;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class TransferDashboardNGWidget
    {
        public virtual DashboardNGWidget Widget { get; set; }
        public virtual BaseWidgetData Data { get; set; }
    }
}
