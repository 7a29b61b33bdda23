/*
 * The kind of model change a message reports: create, update or delete.
 */
namespace ChartBuilder.XForms.Messages
{
    public enum ModelUpdateAction
    {
        Create,
        Update,
        Delete
    }
}
