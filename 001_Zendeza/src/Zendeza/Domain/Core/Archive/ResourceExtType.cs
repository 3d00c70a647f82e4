using Zendeza.Domain.Core.Archive;

namespace Zendeza.Domain.Core.Archive
{    
	/// <summary>
	/// Tipi di risorse esterne gestite
	/// </summary>
	public enum ResourceExtType: int
	{
		/// <summary>
		/// Disk is zero, so an unset value reads as Disk, not as "no resource".
		/// </summary>
		Disk        =0,
		Printer     =1
	}
}
