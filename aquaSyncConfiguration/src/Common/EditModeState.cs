/*
 * Enumerates three states: read-only, edit and create.
 */
namespace aquaSyncConfiguration.Common
{
  public enum EditModeState
  {
    ReadOnly,
    Edit,
    Create
  }
}
