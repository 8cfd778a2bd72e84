// Stands in for Unity Ads (UnityEngine.Advertisements): an ad is always ready; a shown ad reports
// Finished through ShowOptions.resultCallback, or the result a test set for the next ad.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>Test hook: the result the next shown ad reports (used once, then Finished again).</summary>
        public static ShowResult NextResult = ShowResult.Finished;

        internal static void Reset() { NextResult = ShowResult.Finished; }

        public static bool IsReady() { return true; }
        public static bool IsReady(string placementId) { return true; }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = NextResult;
            NextResult = ShowResult.Finished;
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }
    }
}
