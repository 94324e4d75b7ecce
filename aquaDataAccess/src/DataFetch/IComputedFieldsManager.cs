using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Requirements;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Fills fields of fetched items that are computed rather than stored.
    /// </summary>
    public interface IComputedFieldsManager
    {
        void FillRequirementLinkedDependencies(ISession _session, IList<aquaBaseObject> resultItems);
    }
}
