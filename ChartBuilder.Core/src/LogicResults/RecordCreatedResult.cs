/*
 * Result whose RecordID is another name for its int Payload. Reading or setting either one touches
 * the same value.
 */
namespace ChartBuilder.Core.LogicResults
{
    public class RecordCreatedResult : LogicResult<int>
    {
        public int RecordID
        {
            get
            {
                return Payload;
            }

            set
            {
                Payload = value;
            }
        }
    }
}
