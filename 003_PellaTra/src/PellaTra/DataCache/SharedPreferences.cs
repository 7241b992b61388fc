namespace PellaTra.DataCache
{
    public static class SharedPreferences
    {
        // Survey doubles as the sync flag MainActivity syncs with when the survey returns Ok
        public enum RequestCodes
        {
            TakeSurveyPhoto = 0,
            SelectPhoto = 1,
            Survey = Tasks.DataSyncFlags.Surveys
        }
    }
}
