/*
 * Dirty check for binary blob properties that compares lengths only. When either value is null or
 * not a byte array, the base BinaryBlobType check decides. Two byte arrays of equal length count
 * as unchanged without their contents being compared.
 */
using NHibernate;
using NHibernate.Engine;
using System;

namespace NHibernateSupport.Types
{
    /// <summary>
    /// Generated binary blob types can not correctly detect if they are dirty. This one must override the key method for checking
    /// the dirty state
    /// </summary>
    [Serializable]
    public class NoContentCheckBinaryBlobType : NHibernate.Type.BinaryBlobType
    {

        #region NHibernate overrides
        public override bool IsDirty(object old, object current, ISessionImplementor session)
        {

            #region Verify
            if (old == null && current != null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old != null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old == null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (old == null && current == null)
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (!(old is byte[]))
            {
                return base.IsDirty(old, current, session);
            }
            else
            if (!(current is byte[]))
            {
                return base.IsDirty(old, current, session);
            }
            #endregion


            byte[] dbArray = old as byte[];
            byte[] inMemoryArray = current as byte[];


            // A stored 10-byte array and an in-memory 10-byte array with other bytes give false,
            // so no update is issued. Comparing 10 bytes against 12 goes to base.IsDirty.
            return dbArray.Length == inMemoryArray.Length ? false : base.IsDirty(old, current, session);



        }
        #endregion



    }
}
