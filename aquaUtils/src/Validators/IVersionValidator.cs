/*
 * Contract with one check of whether a version string is valid.
 */
namespace aqua.Utils.Validators
{
    public interface IVersionValidator
    {
        bool ValidateVersion(string validatingVersion);
    }
}
