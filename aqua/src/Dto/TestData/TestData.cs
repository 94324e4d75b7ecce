using System;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// A test data with its content.
    /// </summary>
    [Serializable]
    public class TestData : TestDataInfo
    {
        public virtual byte[] Data { get; set; }

        /// <summary>
        /// Stamps the change (and, for a new test data, the creation) with the user and time.
        /// </summary>
        public virtual void BeforeSave(User _user)
        {
            DateTime now = DateTime.Now;
            if (Id == 0)
            {
                if (Creator == null)
                {
                    Creator = _user;
                }
                if (DateCreated == default(DateTime))
                {
                    DateCreated = now;
                }
            }
            LastModified = now;
            LastModifiedBy = _user;
        }

        /// <summary>
        /// Called on an unsaved copy: it gets no id and the copying user as creator.
        /// </summary>
        public virtual void OnCreatingCopy(User _user)
        {
            Id = 0;
            Version = 0;
            Creator = _user;
            DateCreated = DateTime.Now;
            LastModified = DateCreated;
            LastModifiedBy = _user;
        }
    }
}
