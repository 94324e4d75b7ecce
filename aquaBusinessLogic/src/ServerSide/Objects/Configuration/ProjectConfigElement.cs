/*
 * Persisted configuration entry for a project: element, customer and project ids, a path, a
 * ConfigElementType and a byte payload with a Compressed flag. Nothing here compresses the data or
 * checks it against the flag. The members are virtual so the lazy-load proxy subclass can derive
 * from it.
 */
using System;

namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
	public class ProjectConfigElement
	{
		#region Fields

		private int _Id;
		private int _CustomerId;
		private int _ProjectId;
		private string _Path;
		private ConfigElementType _Type;
		private byte[] _Data;
		private bool _Compressed;

		#endregion

		#region Property

		public virtual int Id
		{
			get { return _Id; }
			set { _Id = value; }
		}

		public virtual int CustomerId
		{
			get { return _CustomerId; }
			set { _CustomerId = value; }
		}

		public virtual int ProjectId
		{
			get { return _ProjectId; }
			set { _ProjectId = value; }
		}

		public virtual string Path
		{
			get { return _Path; }
			set { _Path = value; }
		}

		public virtual ConfigElementType Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		public virtual byte[] Data
		{
			get { return _Data; }
			set { _Data = value; }
		}

		public virtual bool Compressed
		{
			get { return _Compressed; }
			set { _Compressed = value; }
		}

		#endregion
	}
}
