/*
 * Persists a show counter and the next show time in the "incentives" state document. Unset, they
 * read as 0 and DateTime.MinValue, which is earlier than any other time.
 */
using System;
using LiteDB;

namespace FileJugglerCore.State.LiteDb
{
    public class LiteDbIncentivesState : LiteDbState
    {
        public LiteDbIncentivesState(LiteDatabase database) : base(database, "incentives")
        {
        }

        public int FeedbackLicenseShowCount
        {
            get => Get(nameof(FeedbackLicenseShowCount), 0);
            set => Set(nameof(FeedbackLicenseShowCount), value);
        }

        public DateTime NextFeedbackLicensedShow
        {
            get => Get(nameof(NextFeedbackLicensedShow), DateTime.MinValue);
            set => Set(nameof(NextFeedbackLicensedShow), value);
        }
    }
}
