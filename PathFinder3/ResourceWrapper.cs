/*
 * Empty sealed class with only a public parameterless constructor and no state.
 */
namespace PathFinder3
{
	public sealed class ResourceWrapper
	{
		public ResourceWrapper() { }
	}
}
