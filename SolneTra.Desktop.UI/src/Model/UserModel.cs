/*
 * Extends the user entity with two display strings, the last login text and the role name. The
 * constructor copies the entity's fields in, and ToUserEntity builds a fresh entity from them
 * without the two extra strings.
 */
using SolneTra.Domain.Models;

namespace SolneTra.Desktop.UI.Model
{
    class UserModel : UserEntity
    {
        public string LastLoggedIn { get; set; }

        public string Role { get; set; }

        /// <summary>
        /// The user argument is dereferenced with no null check, so it must not be null.
        /// </summary>
        public UserModel(UserEntity user, string lastLoggedIn, string role)
        {
            this.Id = user.Id;
            this.DisplayName = user.DisplayName;
            this.Email = user.Email;
            this.Password = user.Password;
            this.ColourTheme = user.ColourTheme;
            this.AccountStatus = user.AccountStatus;
            this.RoleId = user.RoleId;
            this.ProfileImage = user.ProfileImage;
            this.PreviousImage1 = user.PreviousImage1;
            this.PreviousImage2 = user.PreviousImage2;
            
            // These two values come from the caller, not from the entity.
            this.LastLoggedIn = lastLoggedIn;
            this.Role = role;
        }

        /// <summary>
        /// Returns a plain UserEntity rather than this instance, so LastLoggedIn and Role are left
        /// out of the result.
        /// </summary>
        public UserEntity ToUserEntity()
        {
            return new UserEntity()
                   {
                       Id = this.Id,
                       DisplayName = this.DisplayName,
                       Email = this.Email,
                       Password = this.Password,
                       ColourTheme = this.ColourTheme,
                       AccountStatus = this.AccountStatus,
                       RoleId = this.RoleId,
                       ProfileImage = this.ProfileImage,
                       PreviousImage1 = this.PreviousImage1,
                       PreviousImage2 = this.PreviousImage2
                   };
        }
    }
}
