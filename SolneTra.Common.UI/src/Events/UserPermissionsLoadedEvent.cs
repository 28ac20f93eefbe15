namespace SolneTra.Common.UI.Events
{
    /// <summary>
    /// Published once the signed-in user's role and permissions are loaded.
    /// </summary>
    public class UserPermissionsLoadedEvent
    {
        public UserPermissionsLoadedEvent(int roleId, string roleName, string roleDescription)
        {
            RoleId = roleId;
            RoleName = roleName;
            RoleDescription = roleDescription;
        }

        public int RoleId { get; }

        public string RoleName { get; }

        public string RoleDescription { get; }
    }
}
