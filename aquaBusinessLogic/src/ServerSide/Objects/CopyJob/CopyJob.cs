/*
 * Persisted record of a folder copy between projects: initiator, source and target project and
 * folder ids, status, and two pieces of working data. Each piece of working data is kept both as
 * an object and as an XML string, and the setters keep the two in step. Setting the XML rebuilds
 * the object, and setting the object rewrites the XML. The XML properties are the stored form; the
 * object properties are the form code works with.
 */
using aqua.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Objects.CopyJob
{
    public class CopyJob
    {
        public CopyJob(User initiator, int sourceProjectId, int sourceProjectFolderId, int targetProjectId, int targetProjectFolderId)
        {
            _Initiator = initiator;
            _SourceProjectId = sourceProjectId;
            _SourceProjectFolderId = sourceProjectFolderId;
            _TargetProjectId = targetProjectId;
            _TargetProjectFolderId = targetProjectFolderId;
        }

        /// <summary>
        /// Parameterless constructor, which the lazy-load proxy subclass calls through base().
        /// </summary>
        public CopyJob() { }

        #region Fields

        /// <summary>
        /// Folder ids, old to new as read from each IdMapping; kept in step with _FolderMappingXml.
        /// </summary>
        private IDictionary<int, int> _FolderMapping;
        private CopyJobProcessingState _ProcessingState;

        private int _Id;
        private CopyJobStatus _Status;
        private User _Initiator;
        private int _SourceProjectId;
        private int _SourceProjectFolderId;
        private int _TargetProjectId;
        private int _TargetProjectFolderId;

        private string _FolderMappingXml;
        private string _ProcessingStateXml;
        #endregion

        #region Property

        public virtual int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public virtual CopyJobStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public virtual User Initiator
        {
            get { return _Initiator; }
            set { _Initiator = value; }
        }

        public virtual int SourceProjectId
        {
            get { return _SourceProjectId; }
            set { _SourceProjectId = value; }
        }

        public virtual int SourceProjectFolderId
        {
            get { return _SourceProjectFolderId; }
            set { _SourceProjectFolderId = value; }
        }

        public virtual int TargetProjectId
        {
            get { return _TargetProjectId; }
            set { _TargetProjectId = value; }
        }

        public virtual int TargetProjectFolderId
        {
            get { return _TargetProjectFolderId; }
            set { _TargetProjectFolderId = value; }
        }

        public virtual string FolderMappingXml
        {
            get { return _FolderMappingXml; }
            // Assigning XML reparses it at once and replaces FolderMapping. A repeated OldId in
            // the XML makes Dictionary.Add throw here.
            set
            {
                _FolderMappingXml = value;
                GetMappingFromXml();
            }
        }

        public virtual string ProcessingStateXml
        {
            get { return _ProcessingStateXml; }
            // CreateFromXML returns null for null or empty XML, so an empty state is put in place;
            // this setter never leaves ProcessingState null.
            set
            {
                _ProcessingStateXml = value;
                _ProcessingState = CopyJobProcessingState.CreateFromXML(_ProcessingStateXml);
                if (_ProcessingState == null)
                {
                    _ProcessingState = new CopyJobProcessingState();
                }
            }
        }

        [Obsolete("Unused. Can be removed after RQ048354 has been deployed to production.")]
        public virtual bool Interactive
        {
            get;
            set;
        }

        [Obsolete("Unused. Can be removed after RQ048354 has been deployed to production.")]
        public virtual bool RecreateDependenciesInCopyJob
        {
            get;
            set;
        }

        #endregion

        #region Derived Properties
        public virtual IDictionary<int, int> FolderMapping
        {
            get { return _FolderMapping; }
            // Replacing the dictionary regenerates FolderMappingXml, so the value must not be
            // null. Later edits made to the same dictionary are not written to the XML until it is
            // assigned again.
            set
            {
                _FolderMapping = value;
                GetXmlFromMapping();
            }
        }


        private void GetMappingFromXml()
        {
            IdMappings mappings = aquaElement.FromXml<IdMappings>(_FolderMappingXml);
            // The capacity is preset to the entry count. An entry with OldId 5 and NewId 12 makes
            // FolderMapping[5] return 12.
            _FolderMapping = new Dictionary<int, int>(mappings.Mappings.Count);
            foreach (IdMapping item in mappings.Mappings)
            {
                _FolderMapping.Add(item.OldId, item.NewId);
            }
        }

        private void GetXmlFromMapping()
        {
            var mappings = new IdMappings();
            foreach (var item in _FolderMapping)
            {
                var idMapping = new IdMapping(item.Key, item.Value);
                mappings.Mappings.Add(idMapping);
            }
            _FolderMappingXml = mappings.ToXml();
        }

        public virtual CopyJobProcessingState ProcessingState
        {
            get
            {
                // A missing state is created through the property setter, not the field, so
                // ProcessingStateXml also receives the serialized empty state.
                if (_ProcessingState == null)
                {
                    this.ProcessingState = new CopyJobProcessingState();
                }
                return _ProcessingState;
            }
            set
            {
                _ProcessingState = value;
                // Clearing the state stores an empty string, which the XML setter later turns back
                // into a fresh empty state.
                _ProcessingStateXml = _ProcessingState == null ? "" : _ProcessingState.ToXML();
            }
        }

        #endregion




    }
}
