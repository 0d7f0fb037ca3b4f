/// <summary>
/// A record whose building grants resources (such as population) when built.
/// </summary>
public interface IProtoResourceGranter : IProtoData
{
	ProtoItemAmount[] grantedResources { get; }
	ProtoItemAmount[] grantedResourcesMax { get; }
	bool grantToCap { get; }
}
