// Stand-in for Stan's Assets SA.Common.Pattern.Singleton: the plugin managers are plain objects made on first use.
namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new T();
				}
				return instance;
			}
		}
	}
}
