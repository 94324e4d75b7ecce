/*
 * Bundles a dashboard with its loaded widget data and the user's favourite flag so they can be
 * sent as one piece.
 */
using System;
using System.Collections.Generic;
using aqua.DashboardNG.Widget.Data;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class TransferDashboardNG
    {
        public virtual DashboardNG Dashboard { get; set; }
        public virtual bool IsFavourite { get; set; }
        public virtual IList<BaseWidgetData> Data { get; set; }
    }
}
