using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// A dependency between two items was added, changed or removed.
    /// </summary>
    [Serializable]
    public class HistoryDependencyChanged : HistoryEntryElement
    {
        public HistoryDependencyChanged()
        {
        }

        public HistoryDependencyChanged(DependencyOperation _operation, int _participantAId, string _participantA, string _participantB, DependencyType? _oldType, DependencyType? _newType, bool _newTypeReversed)
        {
            Operation = _operation;
            ParticipantAId = _participantAId;
            ParticipantA = _participantA;
            ParticipantB = _participantB;
            OldType = _oldType ?? _newType ?? default(DependencyType);
            NewType = _newType;
            NewTypeReversed = _newTypeReversed;
        }

        public virtual DependencyOperation Operation { get; set; }

        public virtual int ParticipantAId { get; set; }

        public virtual string ParticipantA { get; set; }

        public virtual string ParticipantB { get; set; }

        /// <summary>
        /// The type before the change (for an insert the inserted type).
        /// </summary>
        public virtual DependencyType OldType { get; set; }

        public virtual DependencyType? NewType { get; set; }

        /// <summary>
        /// True if the new dependency points from B to A.
        /// </summary>
        public virtual bool NewTypeReversed { get; set; }
    }
}
