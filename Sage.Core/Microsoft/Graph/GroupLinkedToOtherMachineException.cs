using System;

namespace Sage.Core.Microsoft.Graph
{
    /// <summary>
    /// Thrown when the dataset's group is linked to another install of the program.
    /// </summary>
    public class GroupLinkedToOtherMachineException : Exception
    {
        public GroupLinkedToOtherMachineException(string groupId)
            : base($"Group {groupId} is linked to another machine.")
        {
            GroupId = groupId;
        }

        public string GroupId { get; }
    }
}
