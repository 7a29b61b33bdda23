/*
 * Generic message pairing a model of type T with an update action; the parameterless constructor
 * leaves both at their defaults.
 */
namespace ChartBuilder.XForms.Messages
{
    public class ModelUpdatedMessage<T>
    {
        public ModelUpdatedMessage() { }

        public ModelUpdatedMessage(T model, ModelUpdateAction action)
        {
            this.Model = model;
            this.Action = action;
        }

        public T Model { get; }
        public ModelUpdateAction Action { get; }
    }
}
