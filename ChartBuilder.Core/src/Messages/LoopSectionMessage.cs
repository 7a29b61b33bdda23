/*
 * Carries an immutable pair: a section ID and a flag saying whether that section should loop.
 */
namespace ChartBuilder.Core.Messages
{
    public class LoopSectionMessage
    {
        public LoopSectionMessage(int sectionID, bool shouldLoop)
        {
            SectionID = sectionID;
            ShouldLoop = shouldLoop;
        }

        public int SectionID { get; }
        public bool ShouldLoop { get; }
    }
}
