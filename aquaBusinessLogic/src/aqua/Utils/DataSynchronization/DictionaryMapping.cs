/*
 * Builds, for each configured dictionary, a mapping between local field value ids and remote
 * values, and answers lookups in both directions by the dictionary's local name. CreateMappings
 * resolves the local field, reads its value set and fetches the remote value table through the
 * RemoteDictionaryProvider callback. It then fills a DictionaryMappingElement either from explicit
 * entries (Custom type) or by matching value names. Mismatches are added to the caller's problem
 * list as SynchronizationProblem records, and a dictionary whose field is missing or whose build
 * throws stays unregistered. GetDictionaryRemoteId and GetDictionaryLocalId translate single
 * values.
 */
using System;
using System.Collections.Generic;
using aqua.Utils.DataSynchronization.Configuration;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;
using aqua.Dto.Utils;
using log4net;

namespace aqua.Utils.DataSynchronization
{
    public class DictionaryMapping
    {
        /// <summary>
        /// Mappings keyed by the dictionary's local name; Add throws ArgumentException when a
        /// second dictionary registers the same name.
        /// </summary>
        private IDictionary<string, DictionaryMappingElement> _Dictionaries = new Dictionary<string, DictionaryMappingElement>();
        private static ILog _Log = LogManager.GetLogger(typeof(DictionaryMapping));

        /// <summary>
        /// Define the callback method
        /// </summary>
        public delegate IDictionary<Object, Object> RemoteDictionaryProvider(string _name, DictionaryType _type);

        public void CreateMappings(DictionaryElement _dictionary, ObjectType _objectType, ProjectTemplate _projectTemplate, ReferenceFieldSet _rfs, RemoteDictionaryProvider _getDictionary, List<SynchronizationProblem> _syncProblems)
        {
            DictionaryMappingElement _dme = new DictionaryMappingElement(_dictionary.MultiChoice);

            // The provider runs outside the try block, so an exception from it leaves this method
            // instead of becoming an Exception problem. The table is keyed by value name; null
            // means no table, and the branches below then use configured remote names or local
            // value names as remote values.
            IDictionary<Object, Object> _remoteDictionary = _getDictionary(_dictionary.RemoteName, _dictionary.DictionaryType);

            try
            {
                string _propname = null;

                // Custom fields are tried first; only when none has this name is a standard field
                // looked up by its title.
                CustomField _field = _projectTemplate.GetBaseObjectTemplateByType(_objectType).GetCustomFieldByName(_dictionary.LocalName);
                if (_field != null)
                {
                    _propname = _field.CustomProperty;
                }
                else
                {
                    AbstractField _af = _rfs.GetFieldForTitle(_objectType, _dictionary.LocalName);
                    if(_af != null && _af.BaseObjectFieldMapping != null)
                    {
                        _propname = _af.BaseObjectFieldMapping.Name;
                    }
                }

                // Without a property name the values can't be read, so a LocalFieldMissing problem
                // is recorded and the dictionary stays unregistered.
                if(_propname == null)
                {
                    _Log.Error("Local field " + _dictionary.LocalName + " does not exist");
                    _syncProblems.Add(new SynchronizationProblem() 
                            { LocalField = _dictionary.LocalName , Type = SynchronizationProblem.Problem.LocalFieldMissing});
                    return;
                }

                FieldValueSet _valueDic = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_projectTemplate,
                                                        _objectType, _propname);
                if (_valueDic == null)
                {
                    // A field without a value set is treated as having no values.
                    _valueDic = new FieldValueSet();
                }
               
 
                // Custom type: only the configured entries are mapped, each from a local value
                // name to a remote name.
                if (_dictionary.DictionaryType == DictionaryType.Custom)
                {
                    HashSet<Int32> _isEntrySet = new HashSet<Int32>();
                    Int32 _iconvertLocal;
                    
                    foreach(DictionaryEntryElement _entry in _dictionary)
                    {
  
                        FieldValue _fv  = _valueDic.GetValueByName(_entry.LocalName);
                        if(_fv == null)
                        {
                           
                            // The literal --null-- stands for the empty local value and maps to id
                            // 0.
                            if("--null--" == _entry.LocalName)
                            {
                                _iconvertLocal = 0;
                            }
                            else
                            {
                                _Log.Error("Value '" + _entry.LocalName + "' does not exist in local dictionary " + _dictionary.LocalName);
                                _syncProblems.Add(new SynchronizationProblem() 
                                    { LocalField = _dictionary.LocalName ,LocalValue = _entry.LocalName ,Type = SynchronizationProblem.Problem.LocalConfiguredValueMissing });
                               // An unknown local value skips the whole entry, so neither
                               // direction learns it.
                               continue;
                            }
                        }else
                        {

                            _iconvertLocal = _fv.Id;
                        }

                        Object _remote;
                        if (_remoteDictionary != null)
                        {
                            if (!_remoteDictionary.TryGetValue(_entry.RemoteName, out _remote))
                            {
                              
                                // On the remote side, --null-- maps to a null remote value. It is
                                // checked only after the table lookup, so a remote key with that
                                // exact text wins.
                                if ("--null--" == _entry.RemoteName)
                                {
                                    _remote = null;
                                }
                                else
                                {
                                    _Log.Error("Value '" + _entry.RemoteName + "' does not exist in remote dictionary " + _dictionary.RemoteName);
                                    _syncProblems.Add(new SynchronizationProblem()
                                            { RemoteField = _dictionary.RemoteName, RemoteValue = _entry.RemoteName, Type = SynchronizationProblem.Problem.RemoteConfiguredValueMissing});
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            if ("--null--" == _entry.RemoteName)
                            {
                                _remote = null;
                            }
                            else
                            {
                                // Without a remote table, the configured remote name itself is the
                                // remote value.
                                _remote = _entry.RemoteName;
                            }
                        } 

                        _dme.AddMapping(_iconvertLocal, _remote); 
                        // Remembered so the pass below adds no second mapping for an already
                        // configured local id; a --null-- entry records id 0.
                        _isEntrySet.Add(_iconvertLocal);
                    }

                    // Blank-named local values that no entry mapped are mapped to null.
                    foreach (FieldValue _fv in _valueDic.FieldValues)
                    {
                        //if emtpy entry is not already added
                        if (!_isEntrySet.Contains(_fv.Id) && (_fv.Name == null || _fv.Name.Trim().Length == 0))
                        {
                            _dme.AddMapping(_fv.Id,null);
                        }
                    }
                }
                else
                {
                    if (_remoteDictionary == null)
                    {
                        // Each value maps to its own name. Active values are added first, and
                        // deleted ones are offered afterwards through AddMappingIfNotDuplicate.
                        foreach (FieldValue _fv in _valueDic.FieldValues)
                        {
                            if (!_fv.Deleted)
                            {
                                _dme.AddMapping(_fv.Id, _fv.Name);
                            }
                        }
                        foreach (FieldValue _fv in _valueDic.FieldValues)
                        {
                            if (_fv.Deleted)
                            {
                                _dme.AddMappingIfNotDuplicate(_fv.Id, _fv.Name);
                            }
                        }
                    }
                    else
                    {
                        string _localValue;

                        foreach (FieldValue _fv in _valueDic.FieldValues)
                        {
                            if (!_fv.Deleted)
                            {
                              _localValue = _fv.Name;
                              // A null name is looked up as the empty string.
                              if (_localValue == null) _localValue = "";

                              if (_remoteDictionary.ContainsKey(_localValue))
                              {
                                  _dme.AddMapping(_fv.Id, _remoteDictionary[_localValue]);
                              }
                              else
                              {
                                  //Special treatment for empty entries
                                  if (_localValue.Trim().Length == 0) 
                                      _dme.AddMapping(_fv.Id, null);

                                  // Recorded for every active local value the remote table lacks,
                                  // including a blank one that was just mapped to null.
                                  _syncProblems.Add(new SynchronizationProblem()
                                      { RemoteField = _dictionary.RemoteName, LocalField = _dictionary.LocalName, LocalValue = _fv.Name, Type = SynchronizationProblem.Problem.RemoteImplicitValueMissing});

                              }
                            }
                        }

                        // Reverse check: each remote value for which ExistsLocal finds no mapping
                        // is reported as LocalImplicitValueMissing, with the key's text as
                        // RemoteValue. Deleted local values play no part in this branch.
                        foreach (Object _value in _remoteDictionary.Keys)
                        {
                            Object _remoteId = _remoteDictionary[_value];

                            //Compare _remote
                            if (!_dme.ExistsLocal(_remoteId))
                            {
                                _syncProblems.Add(new SynchronizationProblem()
                                            { RemoteField = _dictionary.RemoteName, LocalField = _dictionary.LocalName, RemoteValue = _value.ToString(), Type = SynchronizationProblem.Problem.LocalImplicitValueMissing});

                            }
                        }    
                    }
                }
            }
            catch (Exception _ex)
            {
                // Any failure while building is recorded as an Exception problem carrying the
                // exception, and the dictionary is not registered.
                _Log.Error("Cannot create mapping for dictionary with local name " + _dictionary.LocalName,_ex);
                _syncProblems.Add(new SynchronizationProblem()
                                            { RemoteField = _dictionary.RemoteName, LocalField = _dictionary.LocalName, Ex = _ex, Type = SynchronizationProblem.Problem.Exception});
                return;

            }
            
            _Dictionaries.Add(_dictionary.LocalName, _dme);
        }

        public Object GetDictionaryRemoteId(string _dictionary, Object _localId)
        {
            // The check only logs; for an unregistered name, such as one whose CreateMappings
            // failed, the indexer on the next line then throws KeyNotFoundException.
            if(!_Dictionaries.ContainsKey(_dictionary)) _Log.ErrorFormat("No dictionary {0} defined", _dictionary);
            return _Dictionaries[_dictionary].GetRemote(_localId);
        }

        public Object GetDictionaryLocalId(string _dictionary, Object _remoteId)
        {
            // As in GetDictionaryRemoteId, an unknown name is logged and the indexer then throws
            // KeyNotFoundException.
            if(!_Dictionaries.ContainsKey(_dictionary)) _Log.ErrorFormat("No dictionary {0} defined", _dictionary);
            return _Dictionaries[_dictionary].GetLocal(_remoteId);
        }
    }
}
