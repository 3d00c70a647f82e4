/*
 * Holds the settings of one transfer job: the source host, its domain and credentials, the source
 * resource, the transfer type, the two destination resources used for the move and copy steps, and
 * commands to run before and after the transfer. The constructor gives every string an empty or
 * default value and creates fresh Resource objects, so a new job has no null members. IsValid then
 * checks only the destinations that the chosen transfer type needs.
 */
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer.Types;
using System;

namespace Zendeza.Domain.Transfer
{
    public class TransferJob
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public String SourceHost { get; set; }
        public String SourceHostDomain { get; set; }
        public String SourceCredentialUsername { get; set; }
        public String SourceCredentialPassword { get; set; }
        public Resource SourceResource { get; set; }
        public Boolean Enabled { get; set; }
        public TransferType TransferType { get; set; }
        public Resource DestResourceMove { get; set; }
        public Resource DestResourceCopy { get; set; }
        public String PreTransferCommand { get; set; }
        public String PostTransferCommand { get; set; }
        /// <summary>
        /// Position of Zendeza.Cockpit.LocalResource
        /// </summary>
        public String SourceHostLocalResourceDatabaseFolder { get; set; }

        public TransferJob()
        {
            Name = "";
            Description = "";
            SourceHost = "";
            SourceHostDomain = "";
            SourceCredentialUsername = "";
            SourceCredentialPassword = "";
            Enabled = false;
            // The default path keeps the %ProgramFiles% environment variable unexpanded; nothing
            // in this class resolves it.
            SourceHostLocalResourceDatabaseFolder = "%ProgramFiles%\\Zendeza\\Zendeza Cockpit\\Local Resource";

            SourceResource = new Resource();
            TransferType = TransferType.CopyToWorkingAreaMoveToSecurity;
            DestResourceMove = new Resource();
            DestResourceCopy = new Resource();

            PreTransferCommand = "";
            PostTransferCommand = "";
        }
        /// <summary>
        /// A null source always fails. After that, the result depends only on the destinations
        /// required by TransferType.
        /// </summary>
        public Boolean IsValid()
        {
            if (SourceResource == null) return false;

            switch (TransferType)
            {
                // Both combined types need both destinations. For example,
                // CopyToSecurityMoveToWorkingArea with a valid move resource but an invalid copy
                // resource returns false.
                case TransferType.CopyToWorkingAreaMoveToSecurity:
                case TransferType.CopyToSecurityMoveToWorkingArea:
                    if (DestResourceMove == null || DestResourceCopy == null) return false;
                    if (DestResourceMove.IsValid == false || DestResourceCopy.IsValid == false) return false;
                    break;
                case TransferType.MoveToWorkingArea:
                    if (DestResourceMove == null) return false;
                    if (DestResourceMove.IsValid == false) return false;
                    break;
                // Any other transfer type passes once the source is non-null, and no destination
                // is checked.
                default:
                    break;
            }

            return true;
        }
    }

}
