/*
 * Reports a single annotation change by ID and title, with ChangeType naming the kind of change.
 * AnnotationsViewModelToken is one shared object instance, usable as a message token matched by
 * reference.
 */
namespace ChartBuilder.Core.Messages
{
    public class AnnotationUpdatedMessage
    {
        public static readonly object AnnotationsViewModelToken = new object();

        public enum ChangeType
        {
            Added,
            Selected,
            Renamed,
            Removed,
            SelectedDeleted,
            Edited,
        }

        public AnnotationUpdatedMessage(int id, string title, ChangeType change)
        {
            ID = id;
            Title = title;
            Change = change;
        }

        public int ID { get; }
        public string Title { get; }
        public ChangeType Change { get; }
    }
}
