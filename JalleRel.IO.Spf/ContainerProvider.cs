using LightCore;

namespace Evravan.Industrie.LightCore
{
	/// <summary>
	/// Holds the container that the program's start builds, for the classes that are not built by
	/// the container themselves.
	/// </summary>
	public static class ContainerProvider
	{
		private static IContainer _container;

		public static IContainer Get() {
			return _container;
		}

		public static void Set(IContainer container) {
			_container = container;
		}
	}
}
