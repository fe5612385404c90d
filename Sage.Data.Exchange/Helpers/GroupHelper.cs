namespace Sage.Data.Exchange.Helpers
{
    public static class GroupHelper
    {
        private const string GroupsSegment = "groups/";

        /// <summary>
        /// Returns the bare group id of a group id or group path ("/groups/{id}/..."); a bare id is returned unchanged
        /// </summary>
        public static string GetRawGroupId(string groupId)
        {
            if (groupId == null)
            {
                return null;
            }

            int start = groupId.LastIndexOf(GroupsSegment, System.StringComparison.OrdinalIgnoreCase);
            string raw = start < 0 ? groupId : groupId.Substring(start + GroupsSegment.Length);
            int end = raw.IndexOf('/');
            return (end < 0 ? raw : raw.Substring(0, end)).Trim();
        }
    }
}
