/*
 * Helpers for reading and writing rows of the Settings table, each keyed by an upper-cased setting
 * key and a user id, with 0 as the default user id. The readers take a context owned by the
 * caller. They fall back to a default value when the context is null, no row matches or the stored
 * text doesn't parse. The save helper opens its own context and inserts or updates a single row.
 * Synchronous and async readers behave the same.
 */
using SolneTra.Domain.Models;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace SolneTra.Data
{
    internal abstract class SettingBase
    {
        protected string GetStringSetting(SolneTraContext context, string key, int userId = 0, string defaultValue = "")
        {
            if (context != null)
            {
                // The key is upper-cased before comparing, matching how SaveSettingToDatabaseAsync
                // stores keys, so "ClientDisplayType" finds the row saved as "CLIENTDISPLAYTYPE".
                // If several rows match, the first one returned is used.
                var item = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                if (item != null)
                {
                    return item.SettingValue;
                }
            }

            return defaultValue;
        }

        protected async Task<string> GetStringSettingAsync(SolneTraContext context, string key, int userId = 0,
            string defaultValue = "")
        {
            if (context != null)
            {
                var item = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                if (item != null)
                {
                    return item.SettingValue;
                }
            }

            return defaultValue;
        }

        protected int GetIntSetting(SolneTraContext context, string key, int userId = 0, int defaultValue = 0)
        {
            if (context != null)
            {
                var item = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == userId);
                
                int value;

                // A stored value of "12" gives 12; text such as "abc", or a number outside the int
                // range, gives defaultValue.
                if (item != null && int.TryParse(item.SettingValue, out value))
                {
                    return value;
                }
            }

            return defaultValue;
        }

        protected async Task<int> GetIntSettingAsync(SolneTraContext context, string key, int userId = 0,
            int defaultValue = 0)
        {
            if (context != null)
            {
                var item = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                int value;

                if (item != null && int.TryParse(item.SettingValue, out value))
                {
                    return value;
                }
            }

            return defaultValue;
        }

        protected bool GetBoolSetting(SolneTraContext context, string key, int userId = 0,
            bool defaultValue = false)
        {
            if (context != null)
            {
                var item = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                bool value;

                // bool.TryParse accepts "True" or "false" in any letter case; anything else gives
                // defaultValue.
                if (item != null && bool.TryParse(item.SettingValue, out value))
                {
                    return value;
                }
            }

            return defaultValue;
        }

        protected async Task<bool> GetBoolSettingAsync(SolneTraContext context, string key, int userId = 0,
            bool defaultValue = false)
        {
            if (context != null)
            {
                var item = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                bool value;

                if (item != null && bool.TryParse(item.SettingValue, out value))
                {
                    return value;
                }
            }

            return defaultValue;
        }

        protected async Task SaveSettingToDatabaseAsync(string key, string value, int userId = 0)
        {
            using (var context = new SolneTraContext())
            {
                var item = context.Settings.FirstOrDefault(x => x.SettingKey == key.ToUpper() && x.UserId == userId);

                // No row exists yet for this key and user, so one is inserted with the upper-cased
                // key.
                if (item == null)
                {
                    context.Settings.Add(new SettingEntity { SettingKey = key.ToUpper(), SettingValue = value, UserId = userId });
                }
                else
                {
                    item.SettingValue = value;

                    // Only SettingValue is flagged as changed, so the update writes just that
                    // column.
                    context.Entry(item).Property(x => x.SettingValue).IsModified = true;
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
