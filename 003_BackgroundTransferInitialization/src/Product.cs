/// <summary>
/// Entity of the transfer model named by TransferContext; it declares no members of its own.
/// </summary>
internal class Product
{
}
