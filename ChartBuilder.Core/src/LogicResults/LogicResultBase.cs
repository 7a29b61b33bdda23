using System;

namespace ChartBuilder.Core.LogicResults
{
    public class LogicResultBase
    {
        public LogicResultBase()
        {
            this.Type = LogicResultType.Success;
        }

        public LogicResultType Type { get; set; }        

        /// <summary>
        /// Message describe the details of the result. Primarily used in case of unsuccessful result.
        /// </summary>
        public string Message { get; set; }

        public bool IsSuccess
        {
            get
            {
                return this.Type == LogicResultType.Success;
            }
        }

        public void Fail(string message)
        {
            this.Message = message;
            this.Type = LogicResultType.Failed;
        }
    }
}
