/*
 * Exposes three read-only SecureString values: the old password, a new one and its confirmation.
 */
using System.Security;
using System.Data.SqlClient;
using SolneTra.Domain.Interfaces;

namespace SolneTra.Desktop.UI.Interfaces
{
    interface IPasswordManager
    {
        SecureString OldPassword { get; }

        SecureString NewPassword { get; }

        SecureString ConfirmNewPassword { get; }
    }
}
