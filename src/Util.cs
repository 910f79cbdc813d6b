/*
 * Declares an empty Util class with only a parameterless constructor.
 */
namespace lj2blogger
{
	public class Util
	{
		public Util()
		{
		}
	}
}
