/*
 * Turns a chosen history period into localized text and a start date. PeriodString and
 * PeriodNoHistoryString pick a resource string by Period and the current locale, and DateTime
 * counts the period back from today. The string getters read the locale and the resources on every
 * call, so a locale change shows up the next time they are read.
 */
namespace PBP
{
    using System;
    using System.Text;

    public class PeriodInfo
    {
        /// <summary>
        /// Defaults to one month, which is also the window DateTime falls back to for an unnamed
        /// ePeriod value.
        /// </summary>
        public ePeriod Period { get; set; } = ePeriod.Past_1Month;

        public string PeriodString
        {
            get
            {
                var locale = MagRes.LocaleManager.GetLocale();
                switch (Period)
                {
                    case ePeriod.Past_1Month:
                        // For Spanish, LA_Spanish, Portuguese and Brazilian the resource text is
                        // returned as stored, and all other locales pass "1" into its {0}
                        // placeholder. string.Format ignores an unused argument, so a text without
                        // a placeholder comes back unchanged either way.
                        if (locale == MagRes.eLocale.Spanish ||
                               locale == MagRes.eLocale.LA_Spanish ||
                               locale == MagRes.eLocale.Portuguese ||
                               locale == MagRes.eLocale.Brazilian)
                            return MagRes.ResourceManager.GetString("IDS_PAST_MONTH");
                        else
                            return string.Format(MagRes.ResourceManager.GetString("IDS_PAST_MONTH"), "1");

                    // Three and six months read their own resource keys, and each is filled with
                    // its number for every locale.
                    case ePeriod.Past_3Month:
                        return string.Format(MagRes.ResourceManager.GetString("IDS_PAST_MONTH_P"), "3");
                    case ePeriod.Past_6Month:
                        return string.Format(MagRes.ResourceManager.GetString("IDS_PAST_MONTH_PP"), "6");
                    case ePeriod.Past_1Year:
                        if (locale == MagRes.eLocale.Spanish ||
                               locale == MagRes.eLocale.LA_Spanish ||
                               locale == MagRes.eLocale.Portuguese ||
                               locale == MagRes.eLocale.Brazilian)
                            return MagRes.ResourceManager.GetString("IDS_PAST_YEAR");
                        else
                            return string.Format(MagRes.ResourceManager.GetString("IDS_PAST_YEAR"), "1");
                    // An ePeriod value outside the four named members lands here, for example
                    // (ePeriod)7.
                    default:
                        return MagRes.ResourceManager.GetString("IDS_UNKNOWN");
                }
            }
        }

        public DateTime DateTime
        {
            get
            {
                switch (Period)
                {
                    case ePeriod.Past_1Month:
                        // Starts from midnight today. AddMonths clamps to the last day of the
                        // target month, so the 31st minus one month, landing in a 30-day month,
                        // gives the 30th.
                        return DateTime.Today.AddMonths(-1);
                    case ePeriod.Past_3Month:
                        return DateTime.Today.AddMonths(-3);
                    case ePeriod.Past_6Month:
                        return DateTime.Today.AddMonths(-6);
                    case ePeriod.Past_1Year:
                        return DateTime.Today.AddYears(-1);
                    default:
                        return DateTime.Today.AddMonths(-1);
                }
            }
        }


        /// <summary>
        /// Follows the same locale and period rules as PeriodString, but reads the no-history
        /// resource keys.
        /// </summary>
        public string PeriodNoHistoryString
        {
            get
            {
                var locale = MagRes.LocaleManager.GetLocale();
                switch (Period)
                {
                    case ePeriod.Past_1Month:
                        if (locale == MagRes.eLocale.Spanish ||
                               locale == MagRes.eLocale.LA_Spanish ||
                               locale == MagRes.eLocale.Portuguese ||
                               locale == MagRes.eLocale.Brazilian)
                            return MagRes.ResourceManager.GetString("IDS_NO_HISTORY_MONTH");
                        else
                            return string.Format(MagRes.ResourceManager.GetString("IDS_NO_HISTORY_MONTH"), "1");

                    case ePeriod.Past_3Month:
                        return string.Format(MagRes.ResourceManager.GetString("IDS_NO_HISTORY_MONTH_P"), "3");
                    case ePeriod.Past_6Month:
                        return string.Format(MagRes.ResourceManager.GetString("IDS_NO_HISTORY_MONTH_PP"), "6");
                    case ePeriod.Past_1Year:
                                        if (locale == MagRes.eLocale.Spanish ||
                                               locale == MagRes.eLocale.LA_Spanish ||
                                               locale == MagRes.eLocale.Portuguese ||
                                               locale == MagRes.eLocale.Brazilian)
                                            return MagRes.ResourceManager.GetString("IDS_NO_HISTORY_YEAR");
                                        else
                                            return string.Format(MagRes.ResourceManager.GetString("IDS_NO_HISTORY_YEAR"), "1");
                    default:
                        return MagRes.ResourceManager.GetString("IDS_UNKNOWN");
                }
            }
        }
    }

    /// <summary>
    /// Members run from 0 to 3 in order of length, so Past_1Month is 0 and is the default of an
    /// uninitialised ePeriod.
    /// </summary>
    public enum ePeriod
    {
        Past_1Month = 0,
        Past_3Month,
        Past_6Month,
        Past_1Year
    }
}
