/*
 * Declares lookups of field values by id and a bulk fill that reads through the NHibernate session
 * the caller passes in.
 */
using aqua.DataAccess.Databases;
using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using log4net;
using NHibernate;
using System;
using System.Collections.Generic;
using aqua.LazyLoadSupport;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Field values by id.
    /// </summary>
    public interface IFieldValueCache
    {
        FieldValue GetFieldValue(int _id);
        int GetCount();
        void FillCompleteFieldValuesAndDictionary(ISession session);
    }
}
