using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.Services.Lookup
{
    /// <summary>
    /// Looks up users and field values by id (cached on the server).
    /// </summary>
    public interface ILookupService
    {
        User GetUserById(int _userId);

        FieldValue GetFieldValueById(int _fieldValueId);
    }
}
