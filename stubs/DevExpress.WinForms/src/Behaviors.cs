// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.ComponentModel;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.Utils.Behaviors
{
    /// <summary>
    /// A behavior that a BehaviorManager attaches to a control or view.
    /// </summary>
    public abstract class Behavior
    {
        internal abstract void Attach(object target);
    }

    /// <summary>
    /// Attaches behaviors to their targets.
    /// </summary>
    public class BehaviorManager : Component, ISupportInitialize
    {
        public BehaviorManager()
        {
        }

        public BehaviorManager(IContainer container)
        {
            container?.Add(this);
        }

        public void SetBehaviors(object target, Behavior[] behaviors)
        {
            foreach (Behavior behavior in behaviors)
            {
                behavior.Attach(target);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.Utils.Behaviors.Common
{
    /// <summary>
    /// Asks whether the cells of a record (data source index) are disabled.
    /// </summary>
    public class ProcessCellEventArgs : EventArgs
    {
        public ProcessCellEventArgs(int recordId)
        {
            RecordId = recordId;
        }

        public int RecordId { get; }

        public bool Disabled { get; set; }
    }

    /// <summary>
    /// The events of a DisabledCellBehavior.
    /// </summary>
    public class DisabledCellEvents : Component
    {
        public DisabledCellEvents()
        {
        }

        public DisabledCellEvents(IContainer container)
        {
            container?.Add(this);
        }

        public event EventHandler<ProcessCellEventArgs> ProcessingCell;

        internal void RaiseProcessingCell(object sender, ProcessCellEventArgs e)
        {
            ProcessingCell?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// Disables the cells of the grid rows that ProcessingCell marks: they are drawn with the
    /// given appearance and cannot be edited.
    /// </summary>
    public class DisabledCellBehavior : Behavior
    {
        private AppearanceObject _appearance;
        private DisabledCellEvents _events;

        public static Behavior Create(Type sourceType, string expression, AppearanceObject appearance, DisabledCellEvents events)
        {
            return new DisabledCellBehavior { _appearance = appearance, _events = events };
        }

        internal override void Attach(object target)
        {
            if (target is GridView view)
            {
                view.DisabledCellEvents = _events;
                view.DisabledAppearance = _appearance;
            }
        }
    }
}
