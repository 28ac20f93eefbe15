/*
 * Ends the whole process with exit code 0 when the user acknowledges the locked-account screen.
 */
using System;
using Caliburn.Micro;

namespace SolneTra.Desktop.UI.ViewModels.Users
{
    class AccountLockedViewModel:Screen
    {
        public void OK()
        {
            Environment.Exit(0);
        }
    }
}
