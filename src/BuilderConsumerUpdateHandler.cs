/// <summary>
/// Raised when a builder consumer starts or finishes using a builder.
/// </summary>
public delegate void BuilderConsumerUpdateHandler();
