/// <summary>
/// The transfer model's context, as TransferContext declares it; it declares no members.
/// </summary>
internal interface ITransferContext
{
}
