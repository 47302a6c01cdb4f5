// Stand-in for the maker's licence manager, which can't be had: it refuses every key.
namespace GalvoRix
{
	public class LicenseManager
	{
		public static readonly LicenseManager Instance = new LicenseManager();

		public bool ValidateKey(string product) {
			return false;
		}
	}
}
