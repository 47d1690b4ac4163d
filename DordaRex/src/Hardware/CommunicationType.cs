/*
 * Transport used by a port; each capitalized alias shares its uppercase member's value.
 */
namespace DordaRex.Hardware
{
    /// <summary>
    /// Тип протокола.
    /// </summary>
    public enum CommunicationType
    {
	TCP,                // 0
	COM,                // 1
	UDP,                // 2
	Tcp = TCP,
	Com = COM,
	Udp = UDP,
    }
}
