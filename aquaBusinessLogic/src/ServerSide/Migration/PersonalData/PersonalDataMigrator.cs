/*
 * Replaces user full names with user ids in records flagged ReqPersDataMigr: the enclosure XML
 * held in defect descriptions, and the property changes in history entries. Each public method
 * first reads the ordered flagged ids and builds a full-name-to-user map in a read-only session.
 * It then works through the ids in parts of 500, each in its own read-write session that is
 * committed at the end. An exception for any record is rethrown, so that part is not committed and
 * the remaining parts are not processed; earlier parts stay committed. The flag is cleared on each
 * record that is handled, so a later run picks up only what is left. A name with no matching user
 * is mapped to User.UnknownUser's id, and a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using log4net;
using NHibernate.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration.PersonalData
{
    public class PersonalDataMigrator : IPersonalDataMigrator
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof (PersonalDataMigrator));

        /// <summary>
        /// Migration of personal data associated to defects' enclosures.
        /// This migration processes all defects having ReqPersDataMigr flag set to true.
        /// Migration is performed in own transaction
        /// </summary>
        public void DoMigrationEnclosuresInOwnTransactions()
        {
            IList<int> ids;
            IDictionary<string, User> usersInCustomerByOldFullname;
            using (var ss = new ReadOnlySessionScope())  // only for getting initial list of IDs
            {
                ids = (from df in ss.Session.Query<aquaThinBaseObject>() where df.ReqPersDataMigr == true orderby df.Id select df.Id).ToList();
                usersInCustomerByOldFullname = new Dictionary<string, User>();
                foreach (var user in UserDataManager.GetAllUsers())  // Get all users (because a Defect might refer to a user that has been deleted)
                {
                    // When two users share the same SurnameFirstName, the first one returned by
                    // GetAllUsers wins and later ones are ignored.
                    if (!usersInCustomerByOldFullname.ContainsKey(user.SurnameFirstName))
                        usersInCustomerByOldFullname[user.SurnameFirstName] = user;
                }
            }

            _Log.DebugFormat("Migration RQ033933 - enclosures: {0} items to migrate.", ids.Count);
            if (ids.Count == 0)  // nothing to migrate
                return;

            // For example, 1200 ids are handled as parts of 500, 500 and 200, each committed on
            // its own.
            var partSize = 500;
            while (ids.Count > 0)
            {
                var part = ids.Take(partSize).ToList();
                ids = ids.Skip(partSize).ToList();

                // Because ids are ordered by Id, First and Last are the smallest and largest ids
                // in the part.
                _Log.DebugFormat("Migration RQ033933 - enclosures: Processing a part of {0} defects. MinId:{1}, MaxId:{2}", part.Count, part.First(), part.Last());

                using (var ss = new ReadWriteSessionScope())
                {
                    foreach (var defect in ss.Session.Query<Defect>().Where(df => part.Contains(df.Id)).ToList())
                    {
                        try
                        {
                            // A blank description is left unchanged, but the flag is still cleared
                            // below.
                            if (!string.IsNullOrWhiteSpace(defect.Description))
                            {
                                var reader = new StringReader(defect.Description);
                                var ideXML = new dsDefectEnclosures();
                                ideXML.ReadXml(reader);
                                foreach (var enclosure in ideXML.Enclosures)
                                {
                                    // An enclosure with no editor name gets EditorId 0 rather than
                                    // the unknown user's id.
                                    if (enclosure.IsEditorNameNull())
                                        enclosure.EditorId = 0;
                                    else
                                    {
                                        enclosure.EditorId = FindUserByUserNameForDefect(enclosure.EditorName, defect, usersInCustomerByOldFullname);
                                    }
                                    // The name is removed so that only the id remains in the
                                    // rewritten XML.
                                    enclosure.EditorName = null;
                                }
                                using (StringWriter sw = new StringWriter())
                                {
                                    ideXML.WriteXml(sw);
                                    defect.Description = sw.ToString();
                                }
                            }
                            defect.ReqPersDataMigr = false;
                        }
                        catch (Exception ex)
                        {
                            _Log.ErrorFormat("Migration RQ033933 - enclosures: failure for defect.Id:{0}. Details: {1}", defect.Id, ex.ToString());
                            // Rethrowing leaves this part uncommitted and stops the whole
                            // migration.
                            throw;
                        }
                    }
                    ss.Commit();
                }
            }
            _Log.DebugFormat("Migration RQ033933 - enclosures: finished.");
        }

        /// <summary>
        /// Looks up the name in the prebuilt map. An unmatched name returns the unknown user's id
        /// after a warning, and the caller never receives a null.
        /// </summary>
        private int FindUserByUserNameForDefect(string fullName, Defect defect, IDictionary<string, User> usersInCustomerByOldFullname)
        {
            if (usersInCustomerByOldFullname.ContainsKey(fullName))
                return usersInCustomerByOldFullname[fullName].Id;
            _Log.WarnFormat("Migration RQ033933: Cannot find user '{0}' referenced in Defect.Id:{1}", fullName, defect.Id);
            return User.UnknownUser.Id;
        }

        /// <summary>
        /// Migration of personal data associated to history entries.
        /// This migration processes all history entries having ReqPersDataMigr flag set to true.
        /// Migration is performed in own transaction
        /// </summary>
        public void DoMigrationHistoryInOwnTransactions()
        {
            IList<int> ids;
            IDictionary<string, User> usersInCustomerByOldFullname;
            using (var ss = new ReadOnlySessionScope())  // only for getting initial list of IDs
            {
                ids = (from he in ss.Session.Query<HistoryEntry>() where he.ReqPersDataMigr == true orderby he.Id select he.Id).ToList();
                usersInCustomerByOldFullname = new Dictionary<string, User>();
                foreach (var user in UserDataManager.GetAllUsers())   // Get all users (because a Defect might refer to a user that has been deleted)
                {
                    if (!usersInCustomerByOldFullname.ContainsKey(user.SurnameFirstName))
                        usersInCustomerByOldFullname[user.SurnameFirstName] = user;
                }
            }

            _Log.DebugFormat("Migration RQ033933 - history entries: {0} items to migrate.", ids.Count);
            if (ids.Count == 0)  // nothing to migrate
                return;

            var partSize = 500;
            while (ids.Count > 0)
            {
                var part = ids.Take(partSize).ToList();
                ids = ids.Skip(partSize).ToList();

                _Log.DebugFormat("Migration RQ033933 - history entries: Processing a part of {0} items. MinId:{1}, MaxId:{2}", part.Count, part.First(), part.Last());

                using (var ss = new ReadWriteSessionScope())
                {
                    foreach (var he in ss.Session.Query<HistoryEntry>().Where(he => part.Contains(he.Id)).ToList())
                    {
                        // An entry that failed to parse is deleted if its exception text contains
                        // "AquaAgentJobTypes". Any other parse failure is thrown, which ends the
                        // migration before this part is committed.
                        if (he.ParsingException != null)
                        {
                            if (he.ParsingException.ToString().Contains("AquaAgentJobTypes"))
                            {
                                _Log.ErrorFormat("Migration RQ033933 - history entries: failure for HistoryEntry.Id:{0}. The entry will be deleted. Details: {1}", he.Id, he.ParsingException.ToString());
                                ss.Session.Delete(he);

                            }
                            else
                            {
                                _Log.ErrorFormat("Migration RQ033933 - history entries: failure for HistoryEntry.Id:{0}. Details: {1}", he.Id, he.ParsingException.ToString());
                                throw he.ParsingException;
                            }
                           
                        }
                        else
                        {
                            try
                            {
                                // Only HistoryPropertyChanged elements are handled. Both property
                                // helpers are called for each one, but their name checks never
                                // both match, because the single-user check excludes the
                                // CustomUserMultiChoice prefix.
                                foreach (var element in he.ChangedElements)
                                {
                                    if (element is HistoryPropertyChanged)
                                    {
                                        var hpc = element as HistoryPropertyChanged;
                                        TryMigrateSingleUserProperty(he.ObjectId, he.Id, hpc, usersInCustomerByOldFullname);
                                        TryMigrateMultiUserProperty(he.ObjectId, he.Id, hpc, usersInCustomerByOldFullname);
                                    }
                                }
                                he.ReqPersDataMigr = false;
                            }
                            catch (Exception ex)
                            {
                                _Log.ErrorFormat("Migration RQ033933 - history entries: failure for HistoryEntry.Id:{0}. Details: {1}", he.Id, ex.ToString());
                                throw;
                            }
                        }
                    }
                    ss.Commit();
                }
            }
            _Log.DebugFormat("Migration RQ033933 - history entries: finished.");
        }

        /// <summary>
        /// Returns null for null or empty input. A value that parses as an integer is taken to be
        /// an id already and is returned in normalized form, so "007" becomes "7". Otherwise the
        /// value is looked up as a full name, falling back to the unknown user's id.
        /// </summary>
        private string ResolveSingleUserId(int itemId, int entryId, string originalValue, IDictionary<string, User> usersInCustomerByOldFullname)
        {
            if (string.IsNullOrEmpty(originalValue))
                return null;

            int userId;
            if (int.TryParse(originalValue, out userId))
                return userId.ToString();

            if (usersInCustomerByOldFullname.ContainsKey(originalValue))
                return usersInCustomerByOldFullname[originalValue].Id.ToString();

            _Log.WarnFormat("Migration RQ033933 - history entries: Cannot find user '{0}' referenced in Item.Id:{1}, HistoryEntry.Id:{2}", originalValue, itemId, entryId);
            return User.UnknownUser.Id.ToString();
        }

        private string ResolveManyUsersIds(int itemId, int entryId, string originalValue, IDictionary<string, User> usersInCustomerByOldFullname)
        {
            if (string.IsNullOrEmpty(originalValue))
                return null;

            // Empty entries are dropped, so "Smith John;;Doe Jane" yields two parts.
            var splited = originalValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var parsedInts = splited.Select(part => int.TryParse(part, out var userId) ? userId : -1).ToArray();
            // The value is kept as ids only if every part parses to a positive integer. A "0" or a
            // non-number sends all parts, including any numeric ones, through the name lookup
            // below; for example, in "12;Smith John" the part "12" is also looked up as a name.
            if (parsedInts.All(id => id > 0))
                return MultiValuesHelper.FormatMultiValues<int>(parsedInts);

            return MultiValuesHelper.FormatMultiValues<int>(splited.Select(part =>
                                      {
                                          if (usersInCustomerByOldFullname.ContainsKey(part))
                                              return usersInCustomerByOldFullname[part].Id;
                                          else
                                          {
                                              _Log.WarnFormat("Migration RQ033933 - history entries: Cannot find user '{0}' referenced in Item.Id:{1}, HistoryEntry.Id:{2}", part, itemId, entryId);
                                              return User.UnknownUser.Id;
                                          }
                                      }).ToArray());
        }

        /// <summary>
        /// Checks if the change of single user property should be migrated (converted from
        /// name to Id). If yes, does the migration.
        /// </summary>
        /// <param name="hpc">HistoryPropertyChanged</param>
        private void TryMigrateSingleUserProperty(int itemId, int entryId, HistoryPropertyChanged hpc,
                                                  IDictionary<string, User> usersInCustomerByOldFullname)
        {
            // Single-user properties are AssignedTo, Owner, LastEditor, and any name starting with
            // CustomUser except those starting with CustomUserMultiChoice.
            switch (hpc.PropertyName)
            {
                case null:
                    return;  // nothing to do here
                case "AssignedTo":
                case "Owner":
                case "LastEditor":
                    break;  // continue below
                default:
                    if (hpc.PropertyName.StartsWith("CustomUser") && !hpc.PropertyName.StartsWith("CustomUserMultiChoice"))
                        break;    // continue below

                    return;  // nothing to do here (because not single user property)
            }

            // Both the displayed and the original values are replaced, and the new value is always
            // computed from the original one.
            hpc.ValueBefore = hpc.OriginalValueBefore = ResolveSingleUserId(itemId, entryId, hpc.OriginalValueBefore, usersInCustomerByOldFullname);
            hpc.ValueAfter = hpc.OriginalValueAfter = ResolveSingleUserId(itemId, entryId, hpc.OriginalValueAfter, usersInCustomerByOldFullname);
        }


        private void TryMigrateMultiUserProperty(int itemId, int entryId, HistoryPropertyChanged hpc,
                                                 IDictionary<string, User> usersInCustomerByOldFullname)
        {
            // Only properties whose name starts with CustomUserMultiChoice hold lists of users.
            switch (hpc.PropertyName)
            {
                case null:
                    return;  // nothing to do here
                default:
                    if (hpc.PropertyName.StartsWith("CustomUserMultiChoice"))
                        break;    // continue below

                    return;  // nothing to do here (because not multi user property)
            }

            // As with single users, the Value and OriginalValue pairs both receive the result
            // computed from the original value.
            hpc.ValueBefore = hpc.OriginalValueBefore = ResolveManyUsersIds(itemId, entryId, hpc.OriginalValueBefore, usersInCustomerByOldFullname);
            hpc.ValueAfter = hpc.OriginalValueAfter = ResolveManyUsersIds(itemId, entryId, hpc.OriginalValueAfter, usersInCustomerByOldFullname);
        }
    }
}
