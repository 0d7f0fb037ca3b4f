// Stand-in for the SimpleAI navigation library: namespaces of it that first-commit files import with `using` but
// take no type from.
namespace SimpleAI.Core {}
namespace SimpleAI.ECS {}
