/*
 * Holds live-mode timeout settings, which default to a timeout of zero with resets allowed.
 */
namespace ValvoVan
{
	public class SessionSettingsClass
	{
        public uint LiveTimeout = 0;
        public bool LiveTimeoutResetAllowed = true;
	}
}
