/*
 * Empty serializable type for one customer statistics entry that holds no data.
 */
using System;

namespace aqua.Dto.Management.CustomerManagement
{
    [Serializable]
    public class CustomerStatisticsEntry
    {

    }
}
