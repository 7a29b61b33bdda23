/*
 * Selectable item that shows a service type's title, unselected and without an image, and keeps
 * the service type's ID.
 */
using ChartBuilder.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class ServiceTypeOption : SelectableOption
    {
        public ServiceTypeOption(ServiceType serviceType) : base(serviceType.Title, null, false) => ServiceTypeID = serviceType.ID;

        public int ServiceTypeID { get; }
    }
}
