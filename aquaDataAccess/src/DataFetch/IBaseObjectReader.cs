/*
 * Declares the reader that fetches items of several types for one request, inside a session that
 * the caller supplies.
 */
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Fields;
using aqua.Glossary;
using DevExpress.Data.Filtering;
using Newtonsoft.Json;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Touples;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Reads items of several types for one request.
    /// </summary>
    public interface IBaseObjectReader
    {
        /// <summary>
        /// The session comes from the caller rather than from the reader, and statusIds may be left
        /// out.
        /// </summary>
        BaseObjectDataFetchResult GetItems(ISession session, IUserRightsInCustomer rights, BaseObjectDataFetchRequest request, int[] statusIds = null);
    }
}
