/*
 * Shared base for repositories. It keeps the caller's audit details for derived classes to pass to
 * their contexts, answers permission checks from the user's role, and turns Entity Framework
 * validation failures into the domain's validation exception. Permissions are fetched on the first
 * check and then reused.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using SolneTra.Domain;
using SolneTra.Domain.Exceptions;

namespace SolneTra.Data
{
    internal abstract class RepositoryBase
    {
        internal readonly AuditDetails auditDetails;
        /// <summary>
        /// Permission ids of the user's role; null means none were loaded, which HasPermission
        /// treats as allowing everything.
        /// </summary>
        private List<SolneTraPermission> permissions;
        private bool isLoaded;

        protected RepositoryBase(AuditDetails auditDetails)
        {
            this.auditDetails = auditDetails;
        }

        private void LoadPermissions()
        {
            if (auditDetails != null && auditDetails.UserId > 0)
            {
                using (var context = new SolneTraContext())
                {
                    var userEntity = context.Users.Find(auditDetails.UserId);

                    if (userEntity != null)
                    {
                        if (userEntity.RoleId.HasValue)
                        {
                            permissions = context.RolePermissions.Where(x => x.RoleId == userEntity.RoleId.Value).Select(x => x.PermissionId).ToList();
                        }
                    }
                }

                // Set only when a user id was given, so with no user the lookup runs again on
                // every check; a missing user or one without a role leaves the list null.
                isLoaded = true;
            }
        }

        internal bool HasPermission(SolneTraPermission permission)
        {
            if (!isLoaded)
            {
                LoadPermissions();
            }

            // A role whose permission list is empty denies every permission.
            if (permissions == null || permissions.Contains(permission))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Never returns normally: validation errors from every entity are gathered as
        /// property/message pairs and thrown as one DataValidationException, and any other
        /// exception is thrown again.
        /// </summary>
        internal void ManageException(Exception ex)
        {
            if (ex is DbEntityValidationException)
            {
                var dbEntityValidationException = ex as DbEntityValidationException;

                List<DataValidation> validationList = new List<DataValidation>();

                foreach (var entityValidationResult in dbEntityValidationException.EntityValidationErrors)
                {
                    validationList.AddRange(entityValidationResult.ValidationErrors.Select(x => new DataValidation(x.PropertyName, x.ErrorMessage)));
                }

                throw new DataValidationException(validationList);
            }

            throw ex;
        }
    }
}
