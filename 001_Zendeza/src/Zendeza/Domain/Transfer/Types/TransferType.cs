/*
 * Declares three int-valued transfer modes; a TransferType that is never assigned defaults to
 * CopyToSecurityMoveToWorkingArea, value 0.
 */
using Zendeza.Domain.Transfer;

namespace Zendeza.Domain.Transfer.Types
{
	public enum TransferType: int
	{
		CopyToSecurityMoveToWorkingArea = 0,
		CopyToWorkingAreaMoveToSecurity = 1,
		MoveToWorkingArea = 2,
	}
}
