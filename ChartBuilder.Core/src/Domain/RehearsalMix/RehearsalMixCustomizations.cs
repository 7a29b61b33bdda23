/*
 * Remembers the last selected part and whether up mix was last chosen; Default gives up mix
 * selected with a fixed starting part ID.
 */
namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class RehearsalMixCustomizations
    {
        public int LastSelectedPartID { get; set; }

        public bool IsUpMixLastSelected { get; set; }

        public static RehearsalMixCustomizations Default()
        {
            return new RehearsalMixCustomizations
            {
                IsUpMixLastSelected = true,
                LastSelectedPartID = 1203
            };
        }
    }
}
