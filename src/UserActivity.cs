/// <summary>
/// Data record of one user activity: optional user id, kind, action and display text.
/// </summary>
public class UserActivity
{
    public enum ActivityType
    {
        boosted,
        shared,
        created
    }

    public int? user;
    public ActivityType type;
    public UserAction action;
    public string displayString;
}
