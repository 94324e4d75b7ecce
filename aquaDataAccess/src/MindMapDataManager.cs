/*
 * Works on the MindMaps collection of an aquaBaseObject through NHibernate, and treats a null
 * collection as nothing to do. One helper loads the collection if it is still lazy. Another makes
 * each mind map present in the current session, and a third deletes each mind map along with its
 * links and objects.
 */
using aqua.Dto;
using aqua.Dto.MindMaps;
using NHibernate;

namespace aqua.DataAccess
{
    public class MindMapDataManager
    {
        /// <summary>
        /// Initializes the list of MindMaps of this object
        /// </summary>
        /// <param name="_baseObject"></param>
        public static void InitializeMindMaps(aquaBaseObject _baseObject)
        {
            if (_baseObject.MindMaps == null)
            {
                return;
            }
            if (!NHibernateUtil.IsInitialized(_baseObject.MindMaps))
            {
                NHibernateUtil.Initialize(_baseObject.MindMaps);
            }
        }

        public static void EnsureMindMapsAreInSession(aquaBaseObject _baseObject)
        {
            if (_baseObject.MindMaps == null)
            {
                return;
            }

            ISession session = NHibernateHelper.GetCurrentSession();

            foreach (MindMap mindMap in _baseObject.MindMaps)
            {
                if (mindMap == null) continue;
                // The Get result is discarded. The call only makes the session hold this MindMap,
                // returning the instance it already has or loading it by Id.
                session.Get<MindMap>(mindMap.Id);  
            }
        }

        /// <summary>
        /// Deletes mind maps and their objects and links
        /// </summary>
        /// <param name="_baseObject"></param>
        public static void DeleteMindMaps(aquaBaseObject _baseObject)
        {
            if (_baseObject.MindMaps == null)
            {
                return;
            }
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (MindMap mindMap in _baseObject.MindMaps)
            {
                // Iterating Links and Objects loads them if they are lazy, and each link and
                // object is deleted before its map.
                foreach (MindMapLink mindMapLink in mindMap.Links)
                {
                    session.Delete(mindMapLink);
                }
                foreach (MindMapObject mindMapObject in mindMap.Objects)
                {
                    session.Delete(mindMapObject);
                }
                session.Delete(mindMap);
            }
        }
    }
}
