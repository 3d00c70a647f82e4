using System.Data.Entity;


namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Non eseguire dispose di questo repository oppure eseguire la chiusura della transazione
    /// </summary>
    public interface IRepositoryTransaction
    {
        /// <summary>
        /// The returned DbContextTransaction is IDisposable, and its holder must commit or roll
        /// back and then dispose it.
        /// </summary>
        DbContextTransaction DatabaseBeginTransaction();
    }
}
