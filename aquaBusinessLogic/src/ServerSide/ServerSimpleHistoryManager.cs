/*
 * Writes one simple-history row per call, built from the new object's state, saves it through the
 * current session and returns its id. The static method does the work, and the explicit interface
 * member forwards to it. Callers pass null as the old object when an item is created or moved to
 * the recycle bin.
 */
using aqua.DataAccess;
using System;
using System.Configuration;
using System.Globalization;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerSimpleHistoryManager : IServerSimpleHistoryManager
    {
        public static int SaveItemSimpleHistory(Dto.aquaThinBaseObject _boOld, Dto.aquaThinBaseObject _boNew)
        {
            NHibernate.ISession session = NHibernateHelper.GetCurrentSession();

            Dto.SimpleHistory.ItemSimpleHistory itemSimpleHistory = new Dto.SimpleHistory.ItemSimpleHistory(_boNew);

            var forcedDate = ConfigurationManager.AppSettings["SimpleHistoryForceDate"];
            if (forcedDate != null)
            {
                if (DateTime.TryParse(forcedDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var forcedDateTime))
                {
                    // The date comes from the setting and the time of day from the original
                    // creation date; an unparsable setting leaves the date unchanged.
                    itemSimpleHistory.CreationDate = forcedDateTime.Date.Add(itemSimpleHistory.CreationDate.TimeOfDay);
                }
            }

            session.Save(itemSimpleHistory);
            if (_boOld != null)
            {
                var oldStatus = _boOld.Status;
                var newStatus = _boNew.Status;

                Dto.Customization.FieldValue oldValue = BaseObjectDataManager.GetFieldValue(oldStatus);
                Dto.Customization.FieldValue newValue = BaseObjectDataManager.GetFieldValue(newStatus);
            }

            return itemSimpleHistory.Id;
        }
        int IServerSimpleHistoryManager.SaveItemSimpleHistory(Dto.aquaThinBaseObject boOld, Dto.aquaThinBaseObject boNew)
        {
            return ServerSimpleHistoryManager.SaveItemSimpleHistory(boOld, boNew);
        }
    }
}
