/// <summary>
/// Anything that has a resource type, which is either Soft or Hard.
/// </summary>
public interface IResource
{
    ResourceType Type { get; }
}

public enum ResourceType
{
    Soft,
    Hard
}
