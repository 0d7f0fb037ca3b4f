/// <summary>
/// Something that occupies a builder while it builds, and can be rushed. It reports when it starts and finishes
/// using one, and which buildable data it builds.
/// </summary>
public interface IBuilderConsumer : IRushable
{
	IProtoBuildable BuildableData { get; }

	event BuilderConsumerUpdateHandler StartedUsingBuilder;

	event BuilderConsumerUpdateHandler FinishedUsingBuilder;
}
