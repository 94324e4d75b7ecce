/*
 * Plain holder for a transition's source status, target status and action id.
 */
namespace aquaSyncConfiguration.Common.Jira
{
  public class JiraTransitionHolder
  {
    public long StatusFrom;
    public long StatusTo;
    public string ActionId;
  }
}
