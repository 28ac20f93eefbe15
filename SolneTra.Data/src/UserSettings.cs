/*
 * Per-user preferences and tutorial state, kept in the Settings table through SettingBase.
 * InitialiseAsync must run first: it fixes the user id used by every later call and loads the
 * stored client display type and the two filter ranges. The filter range setters write a change
 * straight to the database, while ClientDisplayType is written only by SaveAsync. Tutorial state
 * is one row per displayed tutorial, keyed by the TUT_ prefix plus the tutorial id, plus one
 * separate skip row.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SolneTra.Domain.Interfaces;
using SolneTra.Domain.Models;

namespace SolneTra.Data
{
    internal class UserSettings : SettingBase, IUserSettings
    {
        /// <summary>
        /// Prefix of per-tutorial keys; "SKIP_TUT" does not start with it, so prefix queries never
        /// touch the skip row.
        /// </summary>
        private const string SettingKeyPrefix = "TUT_";
        private const string SkipTutorialKey = "SKIP_TUT";
        /// <summary>
        /// Zero until InitialiseAsync runs; tutorial methods called before then read and write rows
        /// for user id 0.
        /// </summary>
        private int userId;
        private bool isInitialised;

        public async Task InitialiseAsync(int userId)
        {
            // Set before the loads, and the loads assign the backing fields rather than the
            // properties, so the setters' save-back doesn't fire while stored values are being
            // read.
            isInitialised = true;

            this.userId = userId;

            using (var context = new SolneTraContext())
            {
                ClientDisplayType = await this.GetIntSettingAsync(context, "ClientDisplayType", userId, 0);

                // A user with no stored range, or a non-numeric one, starts with 12.
                filterRangeVATPeriods = await this.GetIntSettingAsync(context, "FilterRangeVATPeriods", userId, 12);
                filterRangePayments = await this.GetIntSettingAsync(context, "FilterRangePayments", userId, 12);
            }
        }

        public int ClientDisplayType { get; set; }

        private int filterRangeVATPeriods = 0;
        public int FilterRangeVATPeriods
        {
            get
            {
                return filterRangeVATPeriods;
            }
            set
            {
                // Saves only when the value really changes and only after InitialiseAsync. Wait
                // blocks the caller until the row is written, and a failure surfaces as an
                // AggregateException.
                if (filterRangeVATPeriods != value)
                {
                    filterRangeVATPeriods = value;

                    if (isInitialised)
                    {
                        this.SaveSettingToDatabaseAsync("FilterRangeVATPeriods", value.ToString(), userId).Wait();
                    }
                }
            }
        }

        private int filterRangePayments = 0;
        public int FilterRangePayments
        {
            get
            {
                return filterRangePayments;
            }
            set
            {
                if (filterRangePayments != value)
                {
                    filterRangePayments = value;

                    if (isInitialised)
                    {
                        this.SaveSettingToDatabaseAsync("FilterRangePayments", value.ToString(), userId).Wait();
                    }
                }
            }
        }

        public async Task<bool> DoTutorialAsync()
        {
            using (var context = new SolneTraContext())
            {
                if (context != null)
                {
                    var item = await context.Settings.FirstOrDefaultAsync(x => x.SettingKey == SkipTutorialKey && x.UserId == userId).ConfigureAwait(false);

                    bool value;

                    // The skip row holds a bool: "True" means no tutorial is wanted, while no row
                    // or unreadable text means the tutorial runs.
                    if (item != null && bool.TryParse(item.SettingValue, out value))
                    {
                        return !value;
                    }
                }
            }

            return true;
        }

        public async Task SaveAsync()
        {
            if (isInitialised)
            {
                await this.SaveSettingToDatabaseAsync("ClientDisplayType", ClientDisplayType.ToString(), userId);
            }
        }

        public async Task<IEnumerable<int>> GetDisplayedTutorialsAsync()
        {
            var rtn = new List<int>();

            using (var context = new SolneTraContext())
            {
                var settings = await context.Settings.Where(x =>
                    x.SettingKey.StartsWith(SettingKeyPrefix) && x.UserId == userId && x.SettingValue == "True").ToListAsync().ConfigureAwait(false);

                foreach (var setting in settings)
                {
                    // A key such as "TUT_7" splits into "TUT" and "7", giving 7; keys with more
                    // parts are skipped, and a non-numeric second part makes int.Parse throw.
                    var keyParts = setting.SettingKey.Split(new[] { "_" },
                                                        System.StringSplitOptions.RemoveEmptyEntries);

                    if (keyParts.Length == 2)
                    {
                        rtn.Add(int.Parse(keyParts[1]));
                    }
                }
            }

            return rtn;
        }

        public async Task SetTutorialAsDisplayedAsync(int id)
        {
            using (var context = new SolneTraContext())
            {
                // Each call inserts a new row without looking for an existing one, so marking the
                // same id twice stores two rows and GetDisplayedTutorialsAsync then lists that id
                // twice.
                var key = SettingKeyPrefix + id.ToString();

                context.Settings.Add(new SettingEntity
                { SettingKey = key, SettingValue = "True", UserId = userId });

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task SetSkipTutorialAsync()
        {
            using (var context = new SolneTraContext())
            {
                context.Settings.Add(new SettingEntity
                { SettingKey = SkipTutorialKey, SettingValue = "True", UserId = userId });

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task ResetTutorialAsync()
        {
            using (var context = new SolneTraContext())
            {
                // Removes every per-tutorial row of this user, then removes the skip row
                // separately because it lacks the prefix; each removal is saved on its own.
                var setting = context.Settings.Where(x => x.SettingKey.StartsWith(SettingKeyPrefix) && x.UserId == userId);

                if (setting.Any())
                {
                    context.Settings.RemoveRange(setting);

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }

                var skipItem =
                    await
                        context.Settings.FirstOrDefaultAsync(
                            x => x.SettingKey == SkipTutorialKey && x.UserId == userId).ConfigureAwait(false);

                if (skipItem != null)
                {
                    context.Settings.Remove(skipItem);

                    await context.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
