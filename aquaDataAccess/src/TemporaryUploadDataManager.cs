/*
 * Reads, writes and deletes TemporaryUpload records through whatever session _nHibernateHelper
 * returns as current, so each call shares that session's unit of work. The date-taking methods
 * reject non-UTC values before querying or saving, so stored and compared timestamps stay in one
 * time base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.TemporaryUploads;

namespace aqua.DataAccess
{
	public class TemporaryUploadDataManager : ITemporaryUploadDataManager
	{
		private readonly INHibernateHelper _nHibernateHelper;
		
		public TemporaryUploadDataManager(INHibernateHelper nHibernateHelper)
		{
			_nHibernateHelper = nHibernateHelper;
		}

		public void DeleteTemporaryUpload(TemporaryUpload temporaryUpload)
		{
			var session = _nHibernateHelper.GetCurrentSession();
			session.Delete(temporaryUpload);
		}

		public TemporaryUpload GetOldestTemporaryUpload(DateTime cutOff)
		{
			var session = _nHibernateHelper.GetCurrentSession();
			if (cutOff.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentException("Date must be UTC", nameof(cutOff));
			}
			// The strict less-than leaves out an upload created exactly at cutOff, and the result
			// is null when nothing older exists.
			return session.Query<TemporaryUpload>().Where(u => u.CreatedAt < cutOff).OrderBy(u => u.CreatedAt).Take(1).SingleOrDefault();
		}
		
		public TemporaryUpload GetTemporaryUploadById(Guid id)
		{
			var session = _nHibernateHelper.GetCurrentSession();
			// Returns null when no record has this id.
			return session.Get<TemporaryUpload>(id);
		}

		public IList<TemporaryUpload> GetTemporaryUploadsByIds(IList<Guid> ids, int userId)
		{
			var session = _nHibernateHelper.GetCurrentSession();
			// Ids that are unknown or belong to another creator are dropped silently, so the list
			// may be shorter than ids.
			return session.Query<TemporaryUpload>().Where(u => ids.Contains(u.Id) && u.CreatorUserId == userId).ToList();
		}

		public void SaveTemporaryUpload(TemporaryUpload temporaryUpload)
		{
			var session = _nHibernateHelper.GetCurrentSession();
			if (temporaryUpload.CreatedAt.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentException("Date must be UTC", nameof(temporaryUpload));
			}
			session.Save(temporaryUpload);
		}
	}
}
