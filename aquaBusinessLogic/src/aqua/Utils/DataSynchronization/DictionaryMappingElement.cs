/*
 * Holds a two-way map between local integer ids and remote values, used to translate a field value
 * in either direction. Local id 0 and remote null act as null markers: mapping 0 sets the remote
 * value returned for a local null, and mapping a null remote sets the local id returned for a
 * remote null. In multi-choice mode values are semicolon-separated id strings, translated one id
 * at a time. A missing key logs every known key and rethrows the KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;

namespace aqua.Utils.DataSynchronization
{
    internal class DictionaryMappingElement
    {
        private static ILog _Log = LogManager.GetLogger(typeof(DictionaryMappingElement));

        // mapping remote -> aqua
        private IDictionary<object, int> _RemoteToLocal = new Dictionary<object, int>();

        // mapping aqua -> remote
        private IDictionary<int, object> _LocalToRemote = new Dictionary<int, object>();


        // remote value that serves as equivalent of local NULL
        private object _OnLocalNull = "-1";

        // local value that serves as equivalent of remote NULL
        private int _OnRemoteNull;

        /// <summary>
        /// When true, GetRemote and GetLocal treat values as semicolon-separated id lists instead
        /// of single ids.
        /// </summary>
        private bool _MultiChoice;

        public DictionaryMappingElement( bool _multiChoice )
        {

            _MultiChoice = _multiChoice;
        }


      /// <summary>
      /// Like AddMapping, but a repeated key keeps its first mapping without a warning; the null
      /// markers are still overwritten by the latest pair.
      /// </summary>
      public void AddMappingIfNotDuplicate( int _local, object _remote )
        {
            // Local 0 is never stored in _LocalToRemote; it only sets the remote value returned
            // for a local null, and the last such pair wins.
            if( _local == 0 )
            {
                _OnLocalNull = _remote;
            }
            else
            {
                if( !_LocalToRemote.ContainsKey( _local ) )
                {
                    _LocalToRemote.Add( _local, _remote );
                }
            }
            // A non-null remote from a pair such as (0, "n/a") still goes into _RemoteToLocal, so
            // "n/a" maps back to 0.
            if( _remote == null )
            {
                _OnRemoteNull = _local;
            }
            else
            {

                if( !_RemoteToLocal.ContainsKey( _remote ) )
                {
                    _RemoteToLocal.Add( _remote, _local );
                }
            }
        }

        /// <summary>
        /// Duplicates are logged and ignored in each direction separately, so a pair can be kept
        /// one way and dropped the other.
        /// </summary>
        public void AddMapping( int _local, object _remote )
        {
            if( _local == 0 )
            {
                _OnLocalNull = _remote;
            }
            else
            {
              if( _LocalToRemote.ContainsKey( _local ) )
                {
                    _Log.Warn( "Local (aqua) entry " + _local +
                         " is already present in dictionary (it is mapped to remote entry " + _remote + "). " +
                        "Make sure your dictionary does not contain duplicate entries. Ignoring it now." );
                }
                else
                {
                    _LocalToRemote.Add( _local, _remote );
                }
            }
            if( _remote == null )
            {
                _OnRemoteNull = _local;
            }
            else
            {
               if( _RemoteToLocal.ContainsKey( _remote ) )
                {
                    _Log.Warn( "Remote entry " + _remote + " is already present in dictionary (it is mapped to local entry " + _local + "). " +
                        "Make sure your dictionary does not contain duplicate entries. Ignoring it now." );
                }
                else
                {

                    _RemoteToLocal.Add( _remote, _local );
                }
            }
        }
      /// <summary>
      /// Checks whether the given value is a key of the remote-to-local map; null remotes are never
      /// stored there.
      /// </summary>
      public bool ExistsLocal( object _remote )
		{
            return _RemoteToLocal.ContainsKey(_remote);
			
		}
      /// <summary>
      /// _local is a boxed int in single mode and a string such as "3;5" in multi-choice mode.
      /// </summary>
      public object GetRemote( object _local )
        {
            try
            {
                if( _MultiChoice )
                {
                    if( _local == null )
                        return _OnLocalNull;

                    string _choiceIds = _local as string;
                    // An empty or blank string returns the local-null marker itself, not an array.
                    if( _choiceIds.Length == 0 || _choiceIds.Trim().Length == 0 )
                        return _OnLocalNull;

                    string[] _ids = _choiceIds.Split( ';' );
                    List<string> _list = new List<string>();
                    foreach( string _id in _ids )
                    {
                        // Each segment must parse as an integer. Example: with 3 mapped to "A" and
                        // marker "-1", "3;0" gives ["A", "-1"]; remote values that are not strings
                        // become null through the as-cast.
                        if( Int32.Parse( _id ) == 0 )
                            _list.Add( _OnLocalNull as string );
                        else
                            _list.Add( _LocalToRemote[ Int32.Parse( _id ) ] as string );
                    }
                    return _list.ToArray();
                }
                else
                {
                    // Unboxing requires a boxed int; local 0 maps to the local-null marker.
                    if( ( int ) _local == 0 )
                    {
                        return _OnLocalNull;
                    }
                    return _LocalToRemote[ ( int ) _local ];
                }
            }
            catch( KeyNotFoundException )
            {
                StringBuilder _builder = new StringBuilder();
                _builder.AppendLine( string.Format( "{0} not found in remote Dictionary, found keys:", _local ) );
                bool _first = true;
                foreach( int _key in _LocalToRemote.Keys )
                {
                    Object _keyObject = _key;
                    if( !_first )
                    {
                        _builder.Append( ';' );
                    }
                    _first = false;
                    _builder.Append( _keyObject.ToString() );
                }
                _Log.Error( _builder.ToString() );
                // Logs a line such as "7 not found in remote Dictionary, found keys:" followed by
                // 3;5, then rethrows the original exception.
                throw;
            }
        }

      public object GetLocal( object _remote )
        {
            try
            {
                if( _MultiChoice )
                {
                    // In multi-choice mode a null remote maps to an empty string, while single
                    // mode returns _OnRemoteNull.
                    if( _remote == null )
                    {
                        return "";
                    }
                    string _choiceIds = _remote as string;

                    string _result = "";
                    string[] _ids = _choiceIds.Split( ';' );
                    foreach( string _id in _ids )
                    {
                        // Empty segments are skipped. Example: with "A"→3 and "B"→5, "A;B;" gives
                        // "3;5"; segments are looked up as strings, so only string keys can match.
                        if( !string.IsNullOrEmpty( _id ) )
                        {
                            if( _result.Length > 0 )
                                _result += ";";
                            _result += _RemoteToLocal[ _id ];
                        }
                    }
                    return _result;
                }
                else
                {
                    if( _remote == null )
                    {
                        // Returns the local id last mapped to a null remote, or 0 if none was.
                        return _OnRemoteNull;
                    }
                    return _RemoteToLocal[ _remote ];
                }
            }
            catch( KeyNotFoundException )
            {
                StringBuilder _builder = new StringBuilder();
                _builder.AppendLine( string.Format( "{0} not found in local Dictionary, found keys:", _remote ) );
                bool _first = true;
                foreach( object _key in _RemoteToLocal.Keys )
                {
                    if( !_first )
                    {
                        _builder.Append( ';' );
                    }
                    _first = false;
                    _builder.Append( _key.ToString() );
                }
                _Log.Error( _builder.ToString() );
                throw;
            }
        }

    }
}
