/*
 * Boolean flag for a user notification, with an expiry.
 */
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain
{
    public class UserNotificationFlag : IIdentity<int>
    {
        public UserNotificationFlag()
        {
            // The default Expiry is the latest DateTime, after any real date.
            Expiry = DateTime.MaxValue;
        }

        public int ID { get; set; }
        public DateTime Expiry { get; set; }
        public bool Value { get; set; }
    }
}
