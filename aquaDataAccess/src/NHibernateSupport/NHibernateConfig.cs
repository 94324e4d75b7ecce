/*
 * Wraps an NHibernate Configuration so callers can read and set properties, replace merge
 * listeners and build a session factory through the INHibernateConfig interface. The nested
 * listener wrapper reads and writes straight through to the configuration's own EventListeners
 * object, so changes made via EventListeners land on the same Configuration that
 * BuildSessionFactory uses.
 */
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Event;

namespace aqua.DataAccess.NHibernateSupport
{
	internal class NHibernateConfig : INHibernateConfig
	{
        internal interface INHibernateEventListeners
        {
            IMergeEventListener[] MergeEventListeners { get; set; }
        }

        private readonly Configuration _configuration;
        private readonly NHibernateEventListeners _eventListeners;

		public NHibernateConfig(Configuration configuration)
        {
            this._configuration = configuration;
			_eventListeners = new NHibernateEventListeners(configuration.EventListeners);
		}

		public Configuration Configuration
		{
			get { return _configuration; }
		}

		/// <summary>
		/// Property and listener changes must be made before this call; the factory is built from
		/// the configuration as it stands at this point.
		/// </summary>
		public ISessionFactory BuildSessionFactory()
		{
			return _configuration.BuildSessionFactory();
		}

		public string GetProperty(string name)
		{
			return _configuration.GetProperty(name);
		}

		public void SetProperty(string name, string value)
		{
			_configuration.SetProperty(name, value);
		}

        public INHibernateEventListeners EventListeners 
			=> _eventListeners;

        private sealed class NHibernateEventListeners : INHibernateEventListeners
		{
			private readonly EventListeners _eventListeners;

			public NHibernateEventListeners(
                EventListeners eventListeners)
			{
				_eventListeners = eventListeners;
			}

            /// <summary>
            /// Setting replaces the whole array, so any listener left out of the new array is no
            /// longer registered.
            /// </summary>
            public IMergeEventListener[] MergeEventListeners
			{
				get { return _eventListeners.MergeEventListeners; }
				set { _eventListeners.MergeEventListeners = value; }
			}
		}
	}
}
