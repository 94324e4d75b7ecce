/*
 * Holds a requirement's data: its place in the tree, coverage and mind map flags, and text fields
 * for linked items and scope. The constructor sets ObjectType, so new instances, the lazy-load
 * proxy included, start marked as a requirement.
 */
using System;
using aqua.Dto.Interfaces;
using aqua.Dto.Attachments;
using System.Collections.Generic;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// A requirement. Requirements form a tree through <see cref="Parent"/>; ChildPosition orders
    /// the children of a parent.
    /// </summary>
    [Serializable]
    public class Requirement : aquaBaseObject, IAttachable, IObjectWithId
    {
        public Requirement()
        {
            ObjectType = ObjectType.Requirement;
        }

        public virtual HierarchyStatus HierarchyStatus { get; set; }

        public virtual Requirement Parent { get; set; }

        public virtual bool HasTestCoverage { get; set; }

        /// <summary>
        /// RequirementHierarchyInfo copies this together with the parent's id, or 0 when Parent is
        /// null.
        /// </summary>
        public virtual int ChildPosition { get; set; }

        public virtual bool HasMindMap { get; set; }

        public virtual string LinkedTestCases { get; set; }

        public virtual string LinkedTestScenarios { get; set; }

        public virtual string UmlDiagrams { get; set; }

        public virtual string ImplementedIn { get; set; }

        public virtual string ValidFor { get; set; }
    }
}
