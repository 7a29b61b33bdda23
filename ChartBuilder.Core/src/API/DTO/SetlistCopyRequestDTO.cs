using System;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistCopyRequestDTO : SetlistCreateRequestDTO
    {
        public SetlistCopyRequestDTO(int setlistID, string title, DateTime date, bool isPinned, bool projected, bool streamed, int serviceTypeID)
            : base(date, title)
        {
            SetlistID = setlistID;
            IsPinned = isPinned;
            Projected = projected;
            Streamed = streamed;
            ServiceTypeID = serviceTypeID;
        }

        public int SetlistID { get; }
    }
}
