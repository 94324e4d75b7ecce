/*
 * Names the scopes a notification applies to: base objects or project plans.
 */
namespace aqua.Dto.Notification
{
    public enum NotificationScope
    {
        BaseObject = 1,
        ProjectPlan = 2,
    }
}
