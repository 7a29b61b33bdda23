namespace ChartBuilder.Core
{
    public class ArrangementDetailRequestDTO
    {
        public ArrangementDetailRequestDTO(int arrangementID)
        {
            ArrangementID = arrangementID;
        }

        public int ArrangementID { get; }
    }
}
