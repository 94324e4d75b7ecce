namespace aqua.Utils
{
    public static class CloneHelper
    {
        /// <summary>
        /// A deep copy of a serializable object (made by binary serialization); null for null.
        /// </summary>
        public static T Clone<T>(T _object)
        {
            if (_object == null)
                return default(T);
            return (T)SerializationHelper.DeserializeObjectFromByteArray(SerializationHelper.SerializeObjectToByteArray(_object));
        }
    }
}
