/*
 * Keeps a process-wide cache of SSPI server contexts keyed by a single-sign-on key, so a
 * multi-step Negotiate handshake can reuse the same context across requests. Lookups and
 * maintenance both lock the shared dictionary, and maintenance drops entries whose LastTouch is
 * more than seven days old. An entry can swap its context for just the user name, disposing the
 * context to free its resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NSspi.Contexts;
using NSspi.Credentials;

using log4net;

namespace aqua.BusinessLogic.ServerSide
{
	public class SingleSignOnContextCache
	{
		public static SingleSignOnContextCache Instance { get { return _Instance; } }

		public ServerContext GetServerContextByKey(string _ssoKey)
		{
			return GetServerContextByKey(_ssoKey, true);
		}

		/// <summary>
		/// returns an instance of ServerContext for the key _ssoKey
		/// </summary>
		public ServerContext GetServerContextByKey(string _ssoKey, bool _createIfMissing)
		{
			// Name of the SSPI security package used for the credential of each new server
			// context.
			var programType = "Negotiate";
			ServerContext ssoServerContext = null;
			lock (_ServerContexts)
			{
				if (_ServerContexts.ContainsKey(_ssoKey))
				{
					// An entry that has already been converted to a user name returns null here.
					ssoServerContext = _ServerContexts[_ssoKey].SSOServerContext;
				}
				else
				{
					// When creation is disabled, an unknown key returns null and leaves the cache
					// unchanged.
					if (!_createIfMissing) return null;
					ssoServerContext = new ServerContext(new ServerCredential(programType),
						ContextAttrib.Delegate | ContextAttrib.MutualAuth | ContextAttrib.ReplayDetect | ContextAttrib.SequenceDetect
						| ContextAttrib.Confidentiality | ContextAttrib.Connection | ContextAttrib.AcceptIdentify);
					_ServerContexts[_ssoKey] = new SingleSignOnContextCacheEntry(ssoServerContext);
				}
			}
			return ssoServerContext;
		}

		internal void DoMaintenance()
		{
			// first lock the shared data
			lock (_ServerContexts)
			{
				//find and delete all sso contexts that are older than one week
				var oneWeekAgo = DateTime.Now.AddDays(-7);
				// Keys are copied into a list first, because removing from the dictionary while
				// enumerating it would throw. The null check covers entries that were already
				// converted to user names.
				_ServerContexts.Where(entry => entry.Value.LastTouch < oneWeekAgo).Select(entry => entry.Key).ToList()
					.ForEach(key => { var entry = _ServerContexts[key]; _ServerContexts.Remove(key); if (entry.SSOServerContext != null) { entry.SSOServerContext.Dispose(); } });
			}
		}

		private IDictionary<string, SingleSignOnContextCacheEntry> _ServerContexts = new Dictionary<string, SingleSignOnContextCacheEntry>();
		private static SingleSignOnContextCache _Instance = new SingleSignOnContextCache();

	}

	internal class SingleSignOnContextCacheEntry
	{
		private ServerContext _SSOServerContext;

		public string ContextUserName
		{
			get
			{
				if (_ContextUserName == null)
				{
					ConvertToUsername();
				}
				return _ContextUserName;
			}
		}

		private string _ContextUserName;
		public ServerContext SSOServerContext
		{
			get
			{
				return _SSOServerContext;
			}
		}

		public DateTime LastTouch
		{
			get
			{
				return _LastTouch;
			}
		}
		/// <summary>
		/// Set when the entry is created; only Touch moves it forward, which delays eviction by
		/// DoMaintenance.
		/// </summary>
		private DateTime _LastTouch = DateTime.Now;

		public SingleSignOnContextCacheEntry(ServerContext _SSOServerContext)

		{
			this._SSOServerContext = _SSOServerContext;
		}

		public void Touch()
		{
			this._LastTouch = DateTime.Now;

		}

		public void ConvertToUsername()
		{
			//copy username into tiny string and delete the big server context
			_ContextUserName = _SSOServerContext.ContextUserName;
			_SSOServerContext.Dispose();
			_SSOServerContext = null;

		}

	}
}
