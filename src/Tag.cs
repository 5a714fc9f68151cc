/// <summary>
/// Pairs a tag's name and display name with its Tunable.
/// </summary>
public class Tag
{
   public string name;
   public string displayName;
   public Tunable tunable;
}
